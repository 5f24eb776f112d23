/*
 * Lets callers hand the window its settings, open About and close it.
 */
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Config
{
    public interface IConfigView
    {
        ServiceConfiguration Config { set; }
        void ShowAboutDialog();
        void Close();
    }
}
