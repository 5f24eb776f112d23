/*
 * What the protection presenter asks of its page: bind and redraw the list, run the wizard, show
 * errors and confirm deletes.
 */
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Protection
{
    public interface IProtectionView
    {
        void SetupDatabinding(SnapConfigList snapConfigs);
        SnapConfig ShowProtectionWizard(SnapConfig snapConfig);
        void ShowUserError(int errorCode, string message);
        bool AskUserToConfirmDelete();
        void RefreshList();
    }
}
