/*
 * Drives the service settings wizard: the view edits Config, one copy of the configuration, and a
 * second copy serves only to detect changes on close. Next advances only once the visible controls
 * validate.
 */
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Service
{
	public class ServiceWizardPresenter
	{
		public ServiceConfiguration Config { get; private set; }
		private readonly ServiceConfiguration ConfigOriginal;
		private readonly IServiceWizard View;

		public ServiceWizardPresenter(IServiceWizard view, ServiceConfiguration config)
		{
			View = view;
			ConfigOriginal = config.Clone();
			Config = config.Clone();

			View.SetButtonStates();
			View.SetupDatabinding(Config);
		}

		public void Back()
		{
			View.Back();
			View.SetButtonStates();
		}

		public void Next()
		{
			var valid = View.ValidateChildren(ValidationConstraints.Visible);

			if (!valid)
				return;

			View.Next();
			View.SetButtonStates();
		}

		public bool ClosingAskUserToCancel()
		{
			if (Config.Equals(ConfigOriginal))
				return false;

			var dialogResult = View.AskToSaveChanges();
			View.DialogResult = dialogResult;

			// True only when the user answers No; the answer is also stored on the view.
			return dialogResult == DialogResult.No;
		}
	}
}
