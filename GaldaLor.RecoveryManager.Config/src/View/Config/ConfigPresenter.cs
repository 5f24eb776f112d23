/*
 * Gives the config view the shared ServiceConfiguration and, on Close, saves that configuration
 * before closing the view.
 */
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Config
{
    public class ConfigPresenter
    {
        private ServiceConfiguration Config { get; set; }
        private readonly IConfigView View;

        public ConfigPresenter(IConfigView view, ServiceConfiguration config)
        {
            this.View = view;
            this.View.Config = config;
            this.Config = config;
        }

        public void Close()
        {
            // Saving comes first, so edits made in the view are persisted before it closes.
            Config.Save();
            View.Close();
        }

        public void ShowAboutDialog()
        {
            View.ShowAboutDialog();
        }
    }
}
