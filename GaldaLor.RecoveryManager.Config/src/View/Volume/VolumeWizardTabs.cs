using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.Config.View.Volume
{
	/// <summary>
	/// Wizard page identifiers compared by reference in Next.
	/// </summary>
	public class VolumeWizardTabs : TypeSafeEnum<string>
	{
		public static readonly VolumeWizardTabs Login = new VolumeWizardTabs("Login");
		public static readonly VolumeWizardTabs Volume = new VolumeWizardTabs("Volume");
		public static readonly VolumeWizardTabs NDMP = new VolumeWizardTabs("NDMP");

		private VolumeWizardTabs(string type)
			: base(type)
		{
		}
	}
}
