/*
 * Contract for the dialog that edits a VolumeConfig. Lists of volumes, NDMP addresses and
 * usernames are pushed in, and paging, validation and error prompts are driven through these
 * members.
 */
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.DataONTAP;

namespace GaldaLor.RecoveryManager.Config.View.Volume
{
	public interface IVolumeWizard
	{
		IList<IVolume> Volumes { set; }
		IList<IPAddress> NDMPAddresses { set; }
		IList<string> NDMPUsernames { set; }
		DialogResult DialogResult { get; set; }

		void SetupDatabinding(VolumeConfig volumeConfig);
		void SetButtonStates();
		void Back();
		void Next();
		VolumeWizardTabs GetCurrentTab();
		bool ValidateChildren(ValidationConstraints validationConstraints);
		void ShowUserError(int errorCode, string message);
		DialogResult AskToSaveChanges();
	}
}
