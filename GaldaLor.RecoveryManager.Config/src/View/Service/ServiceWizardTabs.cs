/*
 * Fixed set of service wizard tab identifiers, each a typed instance wrapping its name.
 */
using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.Config.View.Service
{
	public class ServiceWizardTabs : TypeSafeEnum<string>
	{
		/// <summary>
		/// Private, so only the three instances below exist.
		/// </summary>
		private ServiceWizardTabs(string type) : base(type)
		{
		}

		public static readonly ServiceWizardTabs PollTimeout = new ServiceWizardTabs("PollTimeout");
		public static readonly ServiceWizardTabs NdmpSettings = new ServiceWizardTabs("NdmpSettings");
		public static readonly ServiceWizardTabs StorageCenterURL = new ServiceWizardTabs("StorageCenterURL");
	}
}
