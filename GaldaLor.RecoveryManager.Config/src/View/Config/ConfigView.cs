/*
 * Builds the configuration window: a left navigation list of icon labels, one per view docked in
 * the right panel, where clicking a label deselects the previous one, lets the previous view hide,
 * then brings the tagged view to front and lets it show. Assigning Config forwards the
 * configuration to each child view that accepts it. Menu clicks are forwarded to the presenter.
 * Load and the summary view's switch events simulate clicks on labels by fixed index.
 */
namespace GaldaLor.RecoveryManager.Config.View.Config
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using GaldaLor.RecoveryManager.Config.Controls;
    using GaldaLor.RecoveryManager.Config.View.About;
    using GaldaLor.RecoveryManager.Data;
    using GaldaLor.RecoveryManager.Data.Config;

    public partial class ConfigView : Form, IConfigView, IServiceConfigSetter
    {
        private readonly ConfigPresenter Presenter;

        private ServiceConfiguration _config;

        public ServiceConfiguration Config
        {
            private get { return this._config; }
            set
            {
                this._config = value;

                // Only right-panel views implementing IServiceConfigSetter receive the value;
                // other views are skipped.
                foreach (var setter in this.splitContainer.Panel2.Controls.OfType<IServiceConfigSetter>())
                {
                    setter.Config = value;
                }
            }
        }

        public ConfigView(ServiceConfiguration config)
        {
            // InitializeComponent must run first because it creates the views that
            // SetupNavigationList turns into labels; the presenter is created last, when all child
            // views exist.
            this.InitializeComponent();
            this.SetupNavigationList();
            this.Presenter = new ConfigPresenter(this, config);
        }

        private void SetupNavigationList()
        {
            // Labels are added in the right panel's control order at this point, which is summary,
            // service, volume, protection, logs. That gives label indexes 0 to 4 used by Load and
            // the switch handlers.
            foreach (var control in this.splitContainer.Panel2.Controls)
            {
                var c = control as Control;
                if (c == null)
                {
                    continue;
                }

                var getter = control as IImageGetter;

                // Tag holds the view so the click handler can reach it. Image stays null when the
                // view does not implement IImageGetter.
                var label = new IconLabel
                            {
                                Text = c.Text,
                                Tag = c,
                                Image = getter != null
                                            ? getter.Image
                                            : null,

                                BackColor = this.navListTable.BackColor,
                                UseHoverBackColor = true,
                                HoverBackColor = Color.FromArgb(238, 238, 238),
                                UseSelectedBackColor = true,
                                SelectedBackColor = Color.FromArgb(217, 232, 251),

                                Padding = new Padding(5)
                            };

                label.Click += this.IconLabelOnClick;

                this.navListTable.Controls.Add(label);
            }
        }

        private IconLabel lastClicked;

        private void IconLabelOnClick(object sender, EventArgs eventArgs)
        {
            var label = sender as IconLabel;
            if (label == null)
            {
                return;
            }

            // Clicking the already selected label leaves it selected.
            if (this.lastClicked != null && this.lastClicked != label)
            {
                this.lastClicked.IsSelected = false;
            }

            // This also runs when the same label is clicked again, so that view gets HideView and
            // then ShowView.
            if (this.lastClicked != null)
            {
                var hide = this.lastClicked.Tag as IHideView;
                if (hide != null)
                {
                    hide.HideView();
                }
            }

            // The cast relies on SetupNavigationList having tagged every label with a Control.
            var ctrl = (Control)label.Tag;
            ctrl.BringToFront();

            var show = label.Tag as IShowView;
            if (show != null)
            {
                show.ShowView();
            }

            this.lastClicked = label;
        }

        public void ShowAboutDialog()
        {
            using (var about = new AboutView())
            {
                about.ShowDialog();
            }
        }

        void IConfigView.Close()
        {
            this.Close();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Presenter.Close();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Presenter.ShowAboutDialog();
        }

        private void ConfigView_Load(object sender, EventArgs e)
        {
            // Selects the summary label at startup; lastClicked is still null, so no view is
            // hidden.
            this.InvokeOnClick(this.navListTable.Controls[0], EventArgs.Empty);
        }

        private void summaryView1_SwitchToServiceTab(object sender, EventArgs e)
        {
            // Index 1 is the service label.
            this.InvokeOnClick(this.navListTable.Controls[1], EventArgs.Empty);
        }

        private void summaryView1_SwitchToVolumeTab(object sender, EventArgs e)
        {
            // Index 2 is the volume label.
            this.InvokeOnClick(this.navListTable.Controls[2], EventArgs.Empty);
        }

        private void summaryView1_SwitchToProtectionTab(object sender, EventArgs e)
        {
            // Index 3 is the protection label.
            this.InvokeOnClick(this.navListTable.Controls[3], EventArgs.Empty);
        }
    }
}
