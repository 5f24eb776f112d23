/*
 * Drives a protection wizard with login, volume protection and NDMP tabs. Two clones of the given
 * SnapConfig are kept: one bound to the view for editing and one left as a baseline. Next
 * validates the visible controls, connects through GetController, runs the current tab's check or
 * load step, and advances only if that step succeeds. ClosingAskUserToCancel compares the two
 * clones to decide whether to prompt.
 */
using System;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.DataONTAP;
using GaldaLor.RecoveryManager.DataONTAP.Exceptions;
using GaldaLor.RecoveryManager.Log;

namespace GaldaLor.RecoveryManager.Config.View.Protection
{
    public class ProtectionWizardPresenter
    {
        public SnapConfig SnapConfig { get; private set; }
        /// <summary>
        /// Baseline clone that is never bound to the view, so edits made through databinding do not
        /// reach it.
        /// </summary>
        private readonly SnapConfig SnapConfigOriginal;
        private readonly IProtectionWizard View;

        public ProtectionWizardPresenter(IProtectionWizard view, SnapConfig snapConfig)
        {
            View = view;
            SnapConfigOriginal = snapConfig.Clone();
            SnapConfig = snapConfig.Clone();

            View.SetButtonStates();
            View.SetupDatabinding(SnapConfig);
        }

        public void Back()
        {
            View.Back();
            View.SetButtonStates();
        }

        public void Next()
        {
            var isValid = View.ValidateChildren(ValidationConstraints.Visible);
            if (!isValid) return;

            // GetController has already reported any failure, so a null here just keeps the wizard
            // on the current tab.
            var controller = GetController();
            if (controller == null) return;

            if (View.GetCurrentTab() == ProtectionWizardTabs.Login)
            {
                // The configured type picks which list is fetched; a null or empty list shows the
                // matching error and stays on the login tab.
                var snapConfigs = (SnapConfig.Type == SnapConfigType.SnapMirror) ? controller.GetSnapMirrors() : controller.GetSnapVaults();
                if (snapConfigs == null || snapConfigs.Count == 0)
                {
                    if (SnapConfig.Type == SnapConfigType.SnapMirror)
                        View.ShowUserError(1010, "No SnapMirrors found");
                    else
                        View.ShowUserError(1011, "No SnapVaults found");
                    return;
                }

                View.SnapConfigs = snapConfigs;
            }
            else if (View.GetCurrentTab() == ProtectionWizardTabs.Protection)
            {
                // Loaded only after this tab is filled in, since both lookups use its volume and
                // vfiler or vserver.
                var ipAddresses = controller.GetNDMPAddresses(SnapConfig.Volume, SnapConfig.VfilerOrVserver);
                var usernames = controller.GetNDMPUsernames(SnapConfig.Volume, SnapConfig.VfilerOrVserver);
                View.NDMPAddresses = ipAddresses;
                View.NDMPUsernames = usernames;
            }
            else if (View.GetCurrentTab() == ProtectionWizardTabs.NDMP)
            {
                // Leaving the NDMP tab requires a successful connection with the entered
                // credential.
                var isSuccess = NDMPUtil.ValidateConnection(SnapConfig.NdmpCredential);
                if (!isSuccess)
                {
                    View.ShowUserError(1012, "NDMP connection failed, enable NDMP, verify credentials and try again");
                    return;
                }
            }

            View.Next();
            View.SetButtonStates();
        }

        /// <summary>
        /// Returns a connected controller, or null after reporting the problem. Auth, connection
        /// and timeout errors log a warning and show their own code and message. Any other
        /// exception logs its full text and shows code 1000, and a null controller shows code 1004.
        /// </summary>
        private IController GetController()
        {
            IController controller;

            try
            {
                controller = ControllerUtil.GetController(SnapConfig.Connection);
            }
            catch (AuthException e)
            {
                this.Log().Warn(e.Message);
                View.ShowUserError(e.ErrorCode, e.Message);
                return null;
            }
            catch (ConnectionException e)
            {
                this.Log().Warn(e.Message);
                View.ShowUserError(e.ErrorCode, e.Message);
                return null;
            }
            catch (ConnectionTimeoutException e)
            {
                this.Log().Warn(e.Message);
                View.ShowUserError(e.ErrorCode, e.Message);
                return null;
            }
            catch (Exception e)
            {
                this.Log().Error(e.ToString());
                View.ShowUserError(1000, "An unexpected error occured, try again");
                return null;
            }

            if (controller == null)
            {
                View.ShowUserError(1004, "Error connecting to controller.");
                return null;
            }

            return controller;
        }

        public bool ClosingAskUserToCancel()
        {
            // With no changes there is no prompt and the result is false. Otherwise the answer is
            // stored in the view's DialogResult, and true is returned only for No.
            if (SnapConfig.Equals(SnapConfigOriginal)) return false;

            var choice = View.AskToSaveChanges();
            View.DialogResult = choice;
            return choice == DialogResult.No;
        }
    }
}
