/*
 * Shows a three-page wizard (Login, Protection and NDMP) in which the user picks one listed
 * SnapMirror or SnapVault relationship for recovery. The Protection page is inserted into the
 * inherited tab control. A ControlPropertySync ties the list's selection to the edited SnapConfig
 * in both directions. Back, Next and the closing prompt are handed to ProtectionWizardPresenter,
 * which holds the edited copy.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Config.Controls;
using GaldaLor.RecoveryManager.Config.Util;
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Protection
{
    /// <summary>
    /// The SnapMirror or SnapVault wizard: the Protection page between the shared Login and NDMP
    /// pages.
    /// </summary>
    public class ProtectionWizard : ControllerWizard, IProtectionWizard
    {
        /// <summary>
        /// Maps tabControl.SelectedIndex to a page, so its order must match the tab control, where
        /// the Protection page is inserted at index 1.
        /// </summary>
        private static readonly ProtectionWizardTabs[] Tabs = { ProtectionWizardTabs.Login, ProtectionWizardTabs.Protection, ProtectionWizardTabs.NDMP };

        protected readonly ProtectionWizardPresenter Presenter;
        private ControlPropertySync SnapConfigSync;

        private ListViewEx snapConfigListView;

        public ProtectionWizard(SnapConfig snapConfig)
            : base("Enter the login of the controller that holds the destination volume.")
        {
            // The controls are built before the presenter is handed this view.
            InitializeComponent();
            Text = string.Format("{0} Wizard", snapConfig.Type);
            Presenter = new ProtectionWizardPresenter(this, snapConfig);
        }

        /// <summary>
        /// The edited copy; the caller's entry is untouched.
        /// </summary>
        public SnapConfig SnapConfig
        {
            get { return Presenter.SnapConfig; }
        }

        public IList<SnapConfig> SnapConfigs
        {
            set
            {
                snapConfigListView.Items.Clear();
                // A null list leaves the view empty. SetupDatabinding must have run first, because
                // SnapConfigSync is created there.
                foreach (var snapConfig in value ?? new List<SnapConfig>())
                {
                    // Tag keeps the listed SnapConfig, and both setters in SetupDatabinding read
                    // it back from there.
                    snapConfigListView.Items.Add(new ListViewItem(new[] { snapConfig.Destination, snapConfig.Volume, snapConfig.VfilerOrVserver }) { Tag = snapConfig });
                }
                SnapConfigSync.SyncControl();
            }
        }

        public void SetupDatabinding(SnapConfig snapConfig)
        {
            // The protection list holds what the controller offers; picking an entry writes it to
            // the settings, and a stored value selects its entry once listed.
            SnapConfigSync = ControlPropertySync.Sync(snapConfigListView, c => c.SelectedIndex, snapConfig, o => o.Volume);
            SnapConfigSync.ControlSetter = () =>
            {
                foreach (ListViewItem item in snapConfigListView.Items)
                {
                    var listed = (SnapConfig)item.Tag;
                    // An entry with a null vFiler or Vserver matches a stored empty string, which
                    // is the value INotifyPropertySetter writes for null.
                    item.Selected = listed.Destination == snapConfig.Destination && listed.Volume == snapConfig.Volume && (listed.VfilerOrVserver ?? string.Empty) == snapConfig.VfilerOrVserver;
                }
            };
            SnapConfigSync.INotifyPropertySetter = () =>
            {
                var listed = snapConfigListView.SelectedObject as SnapConfig;
                // With nothing selected, such as after the list is cleared, the stored settings
                // keep their values.
                if (listed == null)
                    return;
                snapConfig.Destination = listed.Destination;
                snapConfig.Volume = listed.Volume;
                snapConfig.VfilerOrVserver = listed.VfilerOrVserver ?? string.Empty;
            };
            SetupDatabinding(snapConfig, SnapConfigSync);
        }

        public ProtectionWizardTabs GetCurrentTab()
        {
            return Tabs[tabControl.SelectedIndex];
        }

        protected override void PresenterBack()
        {
            Presenter.Back();
        }

        protected override void PresenterNext()
        {
            Presenter.Next();
        }

        protected override bool PresenterClosingAskUserToCancel()
        {
            return Presenter.ClosingAskUserToCancel();
        }

        private void InitializeComponent()
        {
            snapConfigListView = new ListViewEx();
            var protectionTabPage = new TabPage();
            var protectionTable = NewPageTable("Select the relationship whose destination volume is used for recovery.");
            tabControl.SuspendLayout();
            SuspendLayout();
            // 
            // protectionTabPage
            // 
            protectionTabPage.BackColor = Color.White;
            protectionTabPage.Controls.Add(protectionTable);
            protectionTabPage.Name = "protectionTabPage";
            protectionTabPage.Text = "Protection";
            snapConfigListView.Columns.Add("Destination", 150);
            snapConfigListView.Columns.Add("Volume", 110);
            snapConfigListView.Columns.Add("vFiler / Vserver", 110);
            snapConfigListView.FullRowSelect = true;
            snapConfigListView.HideSelection = false;
            snapConfigListView.MultiSelect = false;
            snapConfigListView.Name = "snapConfigListView";
            snapConfigListView.Size = new Size(440, 180);
            snapConfigListView.View = System.Windows.Forms.View.Details;
            AddField(protectionTable, "Relationship:", snapConfigListView);
            snapConfigListView.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            tabControl.TabPages.Insert(1, protectionTabPage);
            // 
            // ProtectionWizard
            // 
            Name = "ProtectionWizard";
            tabControl.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
