/*
 * Shows the entries of a SnapConfigList that its ProtectionPresenter owns: the presenter hands the
 * list over through SetupDatabinding and calls RefreshList after a change, while each button click
 * passes the selected row index to the presenter. Every refresh rebuilds the rows in list order,
 * with each row's Tag holding its SnapConfig, and every refresh or selection change reruns
 * UpdateButtonStates.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Config.Controls;
using GaldaLor.RecoveryManager.Config.Properties;
using GaldaLor.RecoveryManager.Config.Util;
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Protection
{
    /// <summary>
    /// The protection page: the SnapMirror and SnapVault entries in the order the service tries
    /// them, with buttons to add, edit, delete and reorder them.
    /// </summary>
    public class ProtectionView : UserControl, IProtectionView, IServiceConfigSetter, IImageGetter
    {
        protected readonly ProtectionPresenter Presenter;
        /// <summary>
        /// Null until SetupDatabinding, which must run before RefreshList enumerates it.
        /// </summary>
        private SnapConfigList SnapConfigs;

        private IContainer components;
        public Label DisplayLabel;
        private ListViewEx snapConfigListView;
        private Button addSnapMirrorButton;
        private Button addSnapVaultButton;
        private Button editButton;
        private Button deleteButton;
        private Button moveUpButton;
        private Button moveDownButton;

        public ProtectionView()
        {
            InitializeComponent();
            // Created after InitializeComponent, so the presenter's calls back find the list
            // already built.
            Presenter = new ProtectionPresenter(this);
            // No row is selected yet, so the page starts with Edit, Delete and both moves
            // disabled.
            UpdateButtonStates();
        }

        public Image Image
        {
            get { return Resources.Protection; }
        }

        /// <summary>
        /// Text is the heading label, which is also the navigation label.
        /// </summary>
        public override string Text
        {
            get { return DisplayLabel.Text; }
            set { DisplayLabel.Text = value; }
        }

        public ServiceConfiguration Config
        {
            set { Presenter.Config = value; }
        }

        public void SetupDatabinding(SnapConfigList snapConfigs)
        {
            SnapConfigs = snapConfigs;
            RefreshList();
        }

        public void RefreshList()
        {
            // InvokeIfRequired runs the rebuild on the list's own thread when the call comes from
            // another one.
            snapConfigListView.InvokeIfRequired(() =>
            {
                // BeginUpdate and EndUpdate hold off redrawing while every row is removed and
                // added again.
                snapConfigListView.BeginUpdate();
                // Clearing drops the selection, so the UpdateButtonStates call after the rebuild
                // disables the row buttons until a row is chosen again.
                snapConfigListView.Items.Clear();
                foreach (var snapConfig in SnapConfigs)
                {
                    // The cell order must match the columns: Type, Volume, Destination,
                    // Controller.
                    var item = new ListViewItem(new[] { snapConfig.Type.ToString(), snapConfig.Volume, snapConfig.Destination, snapConfig.Connection.Hostname });
                    item.Tag = snapConfig;
                    snapConfigListView.Items.Add(item);
                }
                snapConfigListView.EndUpdate();
                UpdateButtonStates();
            });
        }

        public virtual SnapConfig ShowProtectionWizard(SnapConfig snapConfig)
        {
            using (var wizard = new ProtectionWizard(snapConfig))
            {
                // Returns the wizard's SnapConfig only when the wizard ended with OK, otherwise
                // null; the wizard is disposed either way.
                return wizard.ShowDialog(this) == DialogResult.OK ? wizard.SnapConfig : null;
            }
        }

        public virtual void ShowUserError(int errorCode, string message)
        {
            MessageBox.Show(this, message, string.Format("Error {0}", errorCode));
        }

        public virtual bool AskUserToConfirmDelete()
        {
            var result = MessageBox.Show(this, "Delete the selected protection entry?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            return result == DialogResult.Yes;
        }

        /// <summary>
        /// Edit and Delete need a selected row; the first row cannot move up nor the last down.
        /// </summary>
        private void UpdateButtonStates()
        {
            int index = snapConfigListView.SelectedIndex;
            editButton.Enabled = index >= 0;
            deleteButton.Enabled = index >= 0;
            moveUpButton.Enabled = index > 0;
            // Example with three rows: index 0 enables Edit, Delete and Move Down; index 2 enables
            // Move Up but not Move Down, since 2 < 2 fails; index -1 disables all four.
            moveDownButton.Enabled = index >= 0 && index < snapConfigListView.Items.Count - 1;
        }

        private void snapConfigListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtonStates();
        }

        private void addSnapMirrorButton_Click(object sender, EventArgs e)
        {
            Presenter.AddSnapMirror();
        }

        private void addSnapVaultButton_Click(object sender, EventArgs e)
        {
            Presenter.AddSnapVault();
        }

        private void editButton_Click(object sender, EventArgs e)
        {
            int index = snapConfigListView.SelectedIndex;
            // The handlers repeat the button-state checks, so a click with no valid selection does
            // nothing.
            if (index < 0)
                return;
            Presenter.Edit(index);
            // Selects the same index again, so the edited entry stays highlighted if the list was
            // rebuilt.
            snapConfigListView.SelectedIndex = index;
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            int index = snapConfigListView.SelectedIndex;
            if (index < 0)
                return;
            Presenter.Delete(index);
        }

        private void moveUpButton_Click(object sender, EventArgs e)
        {
            int index = snapConfigListView.SelectedIndex;
            if (index <= 0)
                return;
            // Selects the index MoveUp returns, so the highlight follows the moved entry.
            snapConfigListView.SelectedIndex = Presenter.MoveUp(index);
        }

        private void moveDownButton_Click(object sender, EventArgs e)
        {
            int index = snapConfigListView.SelectedIndex;
            // The last row cannot move down; this matches the Move Down button state.
            if (index < 0 || index >= snapConfigListView.Items.Count - 1)
                return;
            snapConfigListView.SelectedIndex = Presenter.MoveDown(index);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private static Button NewButton(string name, string text, int tabIndex, EventHandler click)
        {
            // All six buttons share one size and a 6-pixel bottom gap, so they stack evenly in the
            // top-down panel.
            var button = new Button { Name = name, Text = text, TabIndex = tabIndex, Margin = new Padding(0, 0, 0, 6), Size = new Size(125, 28), UseVisualStyleBackColor = true };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// The list fills the white panel left of the button column.
        /// </summary>
        private void InitializeComponent()
        {
            DisplayLabel = new Label();
            snapConfigListView = new ListViewEx();
            addSnapMirrorButton = NewButton("addSnapMirrorButton", "Add Snap&Mirror...", 0, addSnapMirrorButton_Click);
            addSnapVaultButton = NewButton("addSnapVaultButton", "Add Snap&Vault...", 1, addSnapVaultButton_Click);
            editButton = NewButton("editButton", "&Edit...", 2, editButton_Click);
            deleteButton = NewButton("deleteButton", "&Delete", 3, deleteButton_Click);
            moveUpButton = NewButton("moveUpButton", "Move &Up", 4, moveUpButton_Click);
            moveDownButton = NewButton("moveDownButton", "Move D&own", 5, moveDownButton_Click);
            var greyBorderPanel = new Panel();
            var whiteContentPanel = new Panel();
            var buttonPanel = new FlowControlEx();
            greyBorderPanel.SuspendLayout();
            whiteContentPanel.SuspendLayout();
            buttonPanel.SuspendLayout();
            SuspendLayout();
            // 
            // greyBorderPanel
            // 
            greyBorderPanel.BackColor = Color.FromArgb(192, 200, 207);
            greyBorderPanel.Controls.Add(whiteContentPanel);
            greyBorderPanel.Dock = DockStyle.Fill;
            greyBorderPanel.Location = new Point(10, 32);
            greyBorderPanel.Margin = new Padding(0);
            greyBorderPanel.Name = "greyBorderPanel";
            greyBorderPanel.Padding = new Padding(2);
            greyBorderPanel.Size = new Size(535, 472);
            greyBorderPanel.TabIndex = 1;
            // 
            // whiteContentPanel
            // 
            whiteContentPanel.BackColor = Color.White;
            whiteContentPanel.Controls.Add(snapConfigListView);
            whiteContentPanel.Controls.Add(buttonPanel);
            whiteContentPanel.Dock = DockStyle.Fill;
            whiteContentPanel.Location = new Point(2, 2);
            whiteContentPanel.Margin = new Padding(0);
            whiteContentPanel.Name = "whiteContentPanel";
            whiteContentPanel.Padding = new Padding(10);
            whiteContentPanel.Size = new Size(531, 468);
            whiteContentPanel.TabIndex = 0;
            // 
            // snapConfigListView
            // 
            snapConfigListView.Columns.Add("Type", 75);
            snapConfigListView.Columns.Add("Volume", 80);
            snapConfigListView.Columns.Add("Destination", 105);
            snapConfigListView.Columns.Add("Controller", 80);
            snapConfigListView.Dock = DockStyle.Fill;
            snapConfigListView.FullRowSelect = true;
            snapConfigListView.HideSelection = false;
            snapConfigListView.Location = new Point(10, 10);
            snapConfigListView.MultiSelect = false;
            snapConfigListView.Name = "snapConfigListView";
            snapConfigListView.Size = new Size(376, 448);
            snapConfigListView.TabIndex = 0;
            snapConfigListView.View = System.Windows.Forms.View.Details;
            snapConfigListView.SelectedIndexChanged += snapConfigListView_SelectedIndexChanged;
            // 
            // buttonPanel
            // 
            buttonPanel.Controls.Add(addSnapMirrorButton);
            buttonPanel.Controls.Add(addSnapVaultButton);
            buttonPanel.Controls.Add(editButton);
            buttonPanel.Controls.Add(deleteButton);
            buttonPanel.Controls.Add(moveUpButton);
            buttonPanel.Controls.Add(moveDownButton);
            buttonPanel.Dock = DockStyle.Right;
            buttonPanel.FlowDirection = FlowDirection.TopDown;
            buttonPanel.GradientColorStart = Color.White;
            buttonPanel.GradientColorEnd = Color.White;
            buttonPanel.Location = new Point(386, 10);
            buttonPanel.Margin = new Padding(0);
            buttonPanel.Name = "buttonPanel";
            buttonPanel.Padding = new Padding(10, 0, 0, 0);
            buttonPanel.Size = new Size(135, 448);
            buttonPanel.TabIndex = 1;
            // 
            // DisplayLabel
            // 
            DisplayLabel.AutoSize = true;
            DisplayLabel.Dock = DockStyle.Top;
            DisplayLabel.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            DisplayLabel.Location = new Point(10, 10);
            DisplayLabel.Margin = new Padding(0);
            DisplayLabel.Name = "DisplayLabel";
            DisplayLabel.Padding = new Padding(0, 0, 0, 6);
            DisplayLabel.Size = new Size(70, 22);
            DisplayLabel.TabIndex = 0;
            DisplayLabel.Text = "Protection";
            // 
            // ProtectionView
            // 
            AutoScaleDimensions = new SizeF(7f, 16f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Transparent;
            Controls.Add(greyBorderPanel);
            Controls.Add(DisplayLabel);
            Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Margin = new Padding(0);
            Name = "ProtectionView";
            Padding = new Padding(10);
            Size = new Size(555, 514);
            greyBorderPanel.ResumeLayout(false);
            whiteContentPanel.ResumeLayout(false);
            buttonPanel.ResumeLayout(false);
            buttonPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
