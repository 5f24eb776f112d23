/*
 * Contract for the primary storage page: show settings, run the edit wizard and confirm deletion.
 */
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Volume
{
	public interface IVolumeView
	{
		void SetupDatabinding(VolumeConfig volumeConfig);
		VolumeConfig ShowVolumeWizard(VolumeConfig volumeConfig);
		bool AskUserToConfirmDelete();
	}
}
