/*
 * What a presenter drives in the protection wizard: fill the choice lists, bind one SnapConfig,
 * step pages, name the visible page, validate it, and read or set DialogResult to finish or stay
 * open.
 */
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Protection
{
    public interface IProtectionWizard
    {
        IList<SnapConfig> SnapConfigs { set; }
        IList<IPAddress> NDMPAddresses { set; }
        IList<string> NDMPUsernames { set; }
        DialogResult DialogResult { get; set; }

        void SetupDatabinding(SnapConfig snapConfig);
        void SetButtonStates();
        void Back();
        void Next();
        ProtectionWizardTabs GetCurrentTab();
        bool ValidateChildren(ValidationConstraints validationConstraints);
        void ShowUserError(int errorCode, string message);
        DialogResult AskToSaveChanges();
    }
}
