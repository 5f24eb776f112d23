/*
 * Lists what the wizard presenter drives on the form: page moves, button states, field validation,
 * the dialog result and the save-changes prompt.
 */
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Service
{
	public interface IServiceWizard
	{
		DialogResult DialogResult { get; set; }
		void SetButtonStates();
		void SetupDatabinding(ServiceConfiguration config);
		bool ValidateChildren(ValidationConstraints validationConstraints);
		void Back();
		void Next();
		DialogResult AskToSaveChanges();
	}
}
