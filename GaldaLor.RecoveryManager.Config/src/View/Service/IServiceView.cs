/*
 * Lists what ServicePresenter needs from the service page: binding the settings, opening the
 * settings wizard, showing queue and service status, and message and confirmation dialogs.
 */
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Service
{
	public interface IServiceView
	{
		void SetupDatabinding(ServiceConfiguration config);
		ServiceConfiguration ShowServiceWizard(ServiceConfiguration config);
		void SetQueueStatus(bool? available);
		void SetServiceStatus(ServiceStatusType status);
		void ShowUserMessage(string message, string title);
		void ShowUserError(int errorCode, string message);
		bool AskUserToConfirmDelete();
	}
}
