/*
 * Holds the two pages and the buttons that both wizards share, and leaves the stepping to a
 * subclass: a button click calls an abstract Presenter hook, and the answer comes back through
 * Back, Next, SetButtonStates and ShowUserError. SetupDatabinding ties the page controls to one
 * VolumeConfig through SyncManager, which Dispose tears down. Closing by any route except Finish
 * goes through PresenterClosingAskUserToCancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Config.Controls;
using GaldaLor.RecoveryManager.Config.Util;
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View
{
    /// <summary>
    /// The Login and NDMP pages and the Back / Next / Cancel buttons that the volume and
    /// protection wizards share; each wizard inserts its own list page between the two. Next on
    /// the last page finishes with DialogResult OK once the presenter has proven the NDMP login.
    /// </summary>
    public abstract class ControllerWizard : Form
    {
        /// <summary>
        /// Holds every binding between the pages and the settings, including the list page's sync.
        /// </summary>
        private readonly ControlPropertySyncManager SyncManager = new ControlPropertySyncManager();

        private IContainer components;
        private ErrorProvider errorProvider;
        /// <summary>
        /// Protected so a subclass can insert its list page; SetButtonStates, Back and Next go by
        /// its index and page count, so an inserted page counts like the others.
        /// </summary>
        protected HiddenTabControl tabControl;
        private TextBox hostTextBox;
        private TextBox vserverTextBox;
        private TextBox usernameTextBox;
        private TextBox passwordTextBox;
        private ComboBox ndmpAddressComboBox;
        private ComboBox ndmpUserComboBox;
        private TextBox ndmpPasswordTextBox;
        private Button backButton;
        private Button nextButton;
        private Button cancelButton;

        /// <summary>
        /// The text is the description shown at the top of the Login page.
        /// </summary>
        protected ControllerWizard(string loginDescription)
        {
            InitializeComponent(loginDescription);
        }

        /// <summary>
        /// Called on a Back click; the page changes only if the subclass ends up calling Back.
        /// </summary>
        protected abstract void PresenterBack();

        /// <summary>
        /// Called on a Next or Finish click, and also on Enter, since the Next button is the
        /// AcceptButton.
        /// </summary>
        protected abstract void PresenterNext();

        /// <summary>
        /// Called on any close except Finish; returning true keeps the wizard open.
        /// </summary>
        protected abstract bool PresenterClosingAskUserToCancel();

        public IList<IPAddress> NDMPAddresses
        {
            set
            {
                // A null list clears the choices; each address is shown in its string form, for
                // example 10.0.0.5.
                FillComboBox(ndmpAddressComboBox, (value ?? new List<IPAddress>()).Select(address => address.ToString()));
            }
        }

        public IList<string> NDMPUsernames
        {
            set
            {
                FillComboBox(ndmpUserComboBox, value ?? new List<string>());
            }
        }

        /// <summary>
        /// Lists what the controller offers; a value it lists stays, otherwise the first entry is
        /// picked. With nothing listed the value can still be typed.
        /// </summary>
        private static void FillComboBox(ComboBox comboBox, IEnumerable<string> values)
        {
            // The current text is saved before Items.Clear, in case clearing drops it, and is
            // written back afterwards.
            var text = comboBox.Text;
            comboBox.Items.Clear();
            foreach (var value in values)
            {
                comboBox.Items.Add(value);
            }
            comboBox.Text = text;
            // Example: text "b" with new items a, b stays "b"; text "x" with items a, b becomes
            // "a"; with no items, "x" stays as typed.
            if (comboBox.Items.Count > 0 && !comboBox.Items.Contains(text))
            {
                comboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Binds the Login and NDMP pages to the settings, together with the list page's own sync.
        /// </summary>
        protected void SetupDatabinding(VolumeConfig volumeConfig, ControlPropertySync listSync)
        {
            // Teardown runs before anything is added, so each call begins by tearing down what an
            // earlier call added.
            SyncManager.Teardown();
            SyncManager.Add(ControlPropertySync.Sync(hostTextBox, c => c.Text, volumeConfig.Connection, o => o.Hostname));
            SyncManager.Add(ControlPropertySync.Sync(vserverTextBox, c => c.Text, volumeConfig.Connection, o => o.VfilerOrVserver));
            SyncManager.Add(ControlPropertySync.Sync(usernameTextBox, c => c.Text, volumeConfig.Connection, o => o.Username));
            SyncManager.Add(ControlPropertySync.Sync(passwordTextBox, c => c.Text, volumeConfig.Connection, o => o.Password));
            SyncManager.Add(ControlPropertySync.Sync(ndmpPasswordTextBox, c => c.Text, volumeConfig.NdmpCredential, o => o.Password));
            SyncManager.Add(listSync);
            SyncManager.Add(ControlPropertySync.Sync(ndmpAddressComboBox, c => c.Text, volumeConfig.NdmpCredential, o => o.Hostname));
            SyncManager.Add(ControlPropertySync.Sync(ndmpUserComboBox, c => c.Text, volumeConfig.NdmpCredential, o => o.Username));
            SyncManager.SyncControls();
        }

        public void SetButtonStates()
        {
            // Example with three pages: on page 0 Back is off and the button reads Next; on page 2
            // Back is on and the button reads Finish.
            backButton.Enabled = tabControl.SelectedIndex > 0;
            nextButton.Text = tabControl.SelectedIndex == tabControl.TabCount - 1 ? "&Finish" : "&Next >";
        }

        public void Back()
        {
            if (tabControl.SelectedIndex > 0)
                tabControl.SelectedIndex--;
        }

        public void Next()
        {
            // On the last page, setting DialogResult to OK closes the modal wizard, and
            // FormClosing then lets it close without asking.
            if (tabControl.SelectedIndex < tabControl.TabCount - 1)
                tabControl.SelectedIndex++;
            else
                DialogResult = DialogResult.OK;
        }

        public virtual void ShowUserError(int errorCode, string message)
        {
            // The caption carries the code, for example "Error 5".
            MessageBox.Show(this, message, string.Format("Error {0}", errorCode));
        }

        public virtual DialogResult AskToSaveChanges()
        {
            // Yes means discard, so No is the answer that keeps the changes.
            return MessageBox.Show(this, "Discard the changes made in this wizard?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Marks a required field that is left empty; ValidateChildren on Next runs this for the
        /// visible page only.
        /// </summary>
        private void requiredField_Validating(object sender, CancelEventArgs e)
        {
            var control = (Control)sender;
            var listView = control as ListViewEx;
            // A ListViewEx counts as empty with no row selected; any other control counts as empty
            // when its text is null, empty or only spaces, so "   " fails.
            bool empty = listView != null ? listView.SelectedIndex < 0
                : string.IsNullOrWhiteSpace(control.Text);
            errorProvider.SetError(control, empty ? "A value is required" : string.Empty);
            // Cancelling keeps focus on the control and makes ValidateChildren return false; a
            // filled field clears its earlier mark.
            e.Cancel = empty;
        }

        private void backButton_Click(object sender, EventArgs e)
        {
            PresenterBack();
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            PresenterNext();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Goes through FormClosing like the title-bar close, so the same question is asked.
            Close();
        }

        /// <summary>
        /// Finish closes with OK and asks nothing; any other close asks before changes are lost.
        /// </summary>
        private void ControllerWizard_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Next sets OK only on the last page, so Finish closes without the question.
            if (DialogResult == DialogResult.OK)
                return;
            e.Cancel = PresenterClosingAskUserToCancel();
            if (e.Cancel)
                DialogResult = DialogResult.None;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Undoes the bindings before the controls are disposed.
                SyncManager.Teardown();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        protected TableLayoutPanel NewPageTable(string description)
        {
            // The second column takes all spare width, so fields stretch; the first row holds the
            // description across both columns.
            var table = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, RowCount = 1, Dock = DockStyle.Top, Padding = new Padding(10) };
            table.ColumnStyles.Add(new ColumnStyle());
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            var label = new Label { AutoSize = true, Margin = new Padding(0, 0, 0, 12), Text = description };
            table.Controls.Add(label, 0, 0);
            table.SetColumnSpan(label, 2);
            return table;
        }

        protected void AddField(TableLayoutPanel table, string caption, Control control, bool required = true)
        {
            // RowCount++ yields the old count as the new row: after NewPageTable the count is 1,
            // so the first field goes in row 1 and the count becomes 2.
            int row = table.RowCount++;
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.Controls.Add(new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = caption }, 0, row);
            control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            // Only required fields get the empty check; the password fields are added with false.
            if (required)
                control.Validating += requiredField_Validating;
            table.Controls.Add(control, 1, row);
        }

        /// <summary>
        /// AutoValidate is disabled, and Cancel and the button panel do not cause validation, so
        /// checks run only through ValidateChildren and Cancel works on a half-filled page.
        /// </summary>
        private void InitializeComponent(string loginDescription)
        {
            components = new Container();
            errorProvider = new ErrorProvider(components);
            tabControl = new HiddenTabControl();
            hostTextBox = new TextBox();
            vserverTextBox = new TextBox();
            usernameTextBox = new TextBox();
            passwordTextBox = new TextBox();
            ndmpAddressComboBox = new ComboBox();
            ndmpUserComboBox = new ComboBox();
            ndmpPasswordTextBox = new TextBox();
            backButton = new Button();
            nextButton = new Button();
            cancelButton = new Button();
            var loginTabPage = new TabPage();
            var ndmpTabPage = new TabPage();
            var loginTable = NewPageTable(loginDescription);
            var ndmpTable = NewPageTable("Select the NDMP address and user, and enter the NDMP password.");
            var buttonPanel = new FlowLayoutPanel();
            tabControl.SuspendLayout();
            buttonPanel.SuspendLayout();
            SuspendLayout();
            // 
            // errorProvider
            // 
            errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            errorProvider.ContainerControl = this;
            // 
            // tabControl
            // 
            tabControl.Controls.Add(loginTabPage);
            tabControl.Controls.Add(ndmpTabPage);
            tabControl.Dock = DockStyle.Fill;
            tabControl.Location = new Point(0, 0);
            tabControl.Name = "tabControl";
            tabControl.SelectedIndex = 0;
            tabControl.Size = new Size(484, 281);
            tabControl.TabIndex = 0;
            // 
            // loginTabPage
            // 
            loginTabPage.BackColor = Color.White;
            loginTabPage.Controls.Add(loginTable);
            loginTabPage.Name = "loginTabPage";
            loginTabPage.Text = "Login";
            hostTextBox.Name = "hostTextBox";
            vserverTextBox.Name = "vserverTextBox";
            usernameTextBox.Name = "usernameTextBox";
            passwordTextBox.Name = "passwordTextBox";
            passwordTextBox.UseSystemPasswordChar = true;
            AddField(loginTable, "Controller:", hostTextBox);
            AddField(loginTable, "vFiler / Vserver:", vserverTextBox, false);
            AddField(loginTable, "Username:", usernameTextBox);
            AddField(loginTable, "Password:", passwordTextBox, false);
            // 
            // ndmpTabPage
            // 
            ndmpTabPage.BackColor = Color.White;
            ndmpTabPage.Controls.Add(ndmpTable);
            ndmpTabPage.Name = "ndmpTabPage";
            ndmpTabPage.Text = "NDMP";
            ndmpAddressComboBox.Name = "ndmpAddressComboBox";
            ndmpUserComboBox.Name = "ndmpUserComboBox";
            ndmpPasswordTextBox.Name = "ndmpPasswordTextBox";
            ndmpPasswordTextBox.UseSystemPasswordChar = true;
            AddField(ndmpTable, "NDMP Address:", ndmpAddressComboBox);
            AddField(ndmpTable, "NDMP Username:", ndmpUserComboBox);
            AddField(ndmpTable, "NDMP Password:", ndmpPasswordTextBox, false);
            // 
            // buttonPanel
            // 
            buttonPanel.CausesValidation = false;
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Controls.Add(nextButton);
            buttonPanel.Controls.Add(backButton);
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonPanel.Name = "buttonPanel";
            buttonPanel.Padding = new Padding(6);
            buttonPanel.Size = new Size(484, 44);
            buttonPanel.TabIndex = 1;
            // 
            // backButton
            // 
            backButton.Name = "backButton";
            backButton.Size = new Size(85, 26);
            backButton.TabIndex = 0;
            backButton.Text = "< &Back";
            backButton.Click += backButton_Click;
            // 
            // nextButton
            // 
            nextButton.Name = "nextButton";
            nextButton.Size = new Size(85, 26);
            nextButton.TabIndex = 1;
            nextButton.Text = "&Next >";
            nextButton.Click += nextButton_Click;
            // 
            // cancelButton
            // 
            cancelButton.CausesValidation = false;
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(85, 26);
            cancelButton.TabIndex = 2;
            cancelButton.Text = "Cancel";
            cancelButton.Click += cancelButton_Click;
            // 
            // ControllerWizard
            // 
            AcceptButton = nextButton;
            AutoValidate = AutoValidate.Disable;
            ClientSize = new Size(484, 325);
            Controls.Add(tabControl);
            Controls.Add(buttonPanel);
            Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            FormClosing += ControllerWizard_FormClosing;
            tabControl.ResumeLayout(false);
            buttonPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
