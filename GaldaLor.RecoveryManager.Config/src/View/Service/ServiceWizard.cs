/*
 * Shows a three-page dialog in which the user edits the service settings as text, kept in step
 * with the presenter's copy through one ControlPropertySync per field. Time spans are entered as
 * minutes and counts as whole numbers, and text that does not parse leaves the setting unchanged.
 * Each field's Validating handler reports either the parse failure or the first validator message
 * for its setting. Finish closes with OK only when the shown fields pass. Back, Next and the
 * closing prompt go through ServiceWizardPresenter.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Config.Controls;
using GaldaLor.RecoveryManager.Config.Util;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Data.Config.Validators;

namespace GaldaLor.RecoveryManager.Config.View.Service {
    /// <summary>
    /// Edits a copy of the service settings over three pages: poll timeout, NDMP settings and the
    /// StorageCenter URL. Each field is checked on Next and Finish with the rules of
    /// ServiceConfigurationValidator.
    /// </summary>
    public class ServiceWizard : Form, IServiceWizard {
        protected readonly ServiceWizardPresenter Presenter;
        private readonly ControlPropertySyncManager Syncs = new ControlPropertySyncManager();

        private IContainer components;
        private ErrorProvider errorProvider;
        private HiddenTabControl tabControl;
        private TextBox pollTimeTextBox;
        private TextBox queueRetryTextBox;
        private TextBox workerThreadTextBox;
        private TextBox ndmpTimeoutTextBox;
        private TextBox ndmpRetryTextBox;
        private TextBox storageCenterUrlTextBox;
        private Button backButton;
        private Button nextButton;
        private Button finishButton;
        private Button cancelButton;

        /// <summary>
        /// The controls are built before the presenter is handed this form.
        /// </summary>
        public ServiceWizard(ServiceConfiguration config) {
            InitializeComponent();
            Presenter = new ServiceWizardPresenter(this, config);
        }

        /// <summary>
        /// The edited copy of the settings.
        /// </summary>
        public ServiceConfiguration Config {
            get { return Presenter.Config; }
        }

        public void SetupDatabinding(ServiceConfiguration config) {
            // Tears down the syncs from any earlier call before binding to the given
            // configuration.
            Syncs.Teardown();
            Syncs.Add(BindMinutes(pollTimeTextBox, config, c => c.ServicePollTime, v => config.ServicePollTime = v));
            Syncs.Add(BindMinutes(queueRetryTextBox, config, c => c.QueueRetryTimeSpan, v => config.QueueRetryTimeSpan = v));
            Syncs.Add(BindNumber(workerThreadTextBox, config, c => c.WorkerThreadCount, v => config.WorkerThreadCount = v));
            Syncs.Add(BindMinutes(ndmpTimeoutTextBox, config, c => c.NdmpTimeout, v => config.NdmpTimeout = v));
            Syncs.Add(BindNumber(ndmpRetryTextBox, config, c => c.NdmpRetryCount, v => config.NdmpRetryCount = v));
            // The URL is plain text, so it is bound with no custom setters.
            Syncs.Add(ControlPropertySync.Sync(storageCenterUrlTextBox, t => t.Text, config, c => c.StorageCenterUrl));
            Syncs.SyncControls();
        }

        /// <summary>
        /// Time spans are edited in minutes; text that is not a number leaves the setting as it
        /// was and is reported when the page is validated.
        /// </summary>
        private static ControlPropertySync BindMinutes(TextBox textBox, ServiceConfiguration config, System.Linq.Expressions.Expression<Func<ServiceConfiguration, TimeSpan>> property, Action<TimeSpan> set) {
            var sync = ControlPropertySync.Sync(textBox, t => t.Text, config, property);
            // Shows the stored span in minutes, so 5 minutes shows "5" and 90 seconds shows "1.5".
            sync.ControlSetter = () => textBox.Text = property.Compile()(config).TotalMinutes.ToString();
            sync.INotifyPropertySetter = () => {
                TimeSpan span;
                if (TryParseMinutes(textBox.Text, out span)) {
                    set(span);
                }
            };
            return sync;
        }

        /// <summary>
        /// A number of minutes that a TimeSpan can hold.
        /// </summary>
        private static bool TryParseMinutes(string text, out TimeSpan span) {
            double minutes;
            span = TimeSpan.Zero;
            // Double.TryParse also accepts the text NaN, which is turned away here. An infinity,
            // or a value too large for a TimeSpan, makes FromMinutes throw; that is caught below,
            // so span stays zero.
            if (!Double.TryParse(text, out minutes) || Double.IsNaN(minutes)) {
                return false;
            }
            try {
                span = TimeSpan.FromMinutes(minutes);
                return true;
            } catch (OverflowException) {
                return false;
            }
        }

        private static ControlPropertySync BindNumber(TextBox textBox, ServiceConfiguration config, System.Linq.Expressions.Expression<Func<ServiceConfiguration, int>> property, Action<int> set) {
            var sync = ControlPropertySync.Sync(textBox, t => t.Text, config, property);
            sync.ControlSetter = () => textBox.Text = property.Compile()(config).ToString();
            sync.INotifyPropertySetter = () => {
                int number;
                // Text outside the Int32 range, such as 3000000000, fails to parse and leaves the
                // count unchanged.
                if (Int32.TryParse(textBox.Text, out number)) {
                    set(number);
                }
            };
            return sync;
        }

        /// <summary>
        /// The Tag of each field names the setting; the field shows the validator's first error
        /// for that setting.
        /// </summary>
        private void field_Validating(object sender, CancelEventArgs e) {
            var textBox = (TextBox)sender;
            var property = (string)textBox.Tag;
            string error = null;

            int whole;
            TimeSpan span;
            // Worker threads and NDMP retries must parse as whole numbers and the other fields as
            // minutes; the parse result for the URL field is not used.
            bool isNumber = textBox == workerThreadTextBox || textBox == ndmpRetryTextBox
                ? Int32.TryParse(textBox.Text, out whole)
                : TryParseMinutes(textBox.Text, out span);
            if (textBox != storageCenterUrlTextBox && !isNumber) {
                error = String.Format("{0} must be a number", property);
            } else {
                // Validates the whole edited Config and keeps the first message that starts with
                // the field's Tag, so a validator message must begin with the property name for
                // its field to show it.
                ValidationResult result = new ServiceConfigurationValidator().Validate(Config);
                error = result.Errors.Select(err => err.ErrorMessage).FirstOrDefault(message => message.StartsWith(property));
            }

            // An empty string clears the field's error icon.
            errorProvider.SetError(textBox, error ?? String.Empty);
            // Cancelling makes ValidateChildren in finishButton_Click return false, which keeps
            // the dialog open.
            e.Cancel = error != null;
        }

        public void SetButtonStates() {
            // With three pages, last is 2. Page 0 enables only Next, page 1 enables Back and Next,
            // and page 2 enables Back and Finish, where Enter then presses Finish.
            var last = tabControl.TabCount - 1;
            backButton.Enabled = tabControl.SelectedIndex > 0;
            nextButton.Enabled = tabControl.SelectedIndex < last;
            finishButton.Enabled = tabControl.SelectedIndex == last;
            AcceptButton = tabControl.SelectedIndex == last ? finishButton : nextButton;
        }

        public void Back() {
            // There is no bounds check here; SetButtonStates disables Back on the first page and
            // Next on the last.
            tabControl.SelectedIndex--;
        }

        public void Next() {
            tabControl.SelectedIndex++;
        }

        public virtual DialogResult AskToSaveChanges() {
            return MessageBox.Show(this, "The settings have changed. Close without saving them?", "Service Settings", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        }

        private void backButton_Click(object sender, EventArgs e) {
            Presenter.Back();
        }

        private void nextButton_Click(object sender, EventArgs e) {
            Presenter.Next();
        }

        private void finishButton_Click(object sender, EventArgs e) {
            // With the Visible constraint, only the fields on the shown page are checked.
            if (ValidateChildren(ValidationConstraints.Visible)) {
                DialogResult = DialogResult.OK;
            }
        }

        private void ServiceWizard_FormClosing(object sender, FormClosingEventArgs e) {
            // A validated Finish closes without asking.
            if (DialogResult == DialogResult.OK) {
                return;
            }
            e.Cancel = Presenter.ClosingAskUserToCancel();
            if (e.Cancel) {
                // Clears the result that the Cancel button set, so the form stays open with no
                // result.
                DialogResult = DialogResult.None;
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                Syncs.Teardown();
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AutoValidate is disabled, so fields are checked only through ValidateChildren. Back,
        /// Cancel and the button panel are set not to cause validation.
        /// </summary>
        private void InitializeComponent() {
            components = new Container();
            errorProvider = new ErrorProvider(components);
            tabControl = new HiddenTabControl();
            pollTimeTextBox = new TextBox();
            queueRetryTextBox = new TextBox();
            workerThreadTextBox = new TextBox();
            ndmpTimeoutTextBox = new TextBox();
            ndmpRetryTextBox = new TextBox();
            storageCenterUrlTextBox = new TextBox();
            backButton = new Button();
            nextButton = new Button();
            finishButton = new Button();
            cancelButton = new Button();
            var pollTimeoutPage = new TabPage();
            var ndmpSettingsPage = new TabPage();
            var storageCenterUrlPage = new TabPage();
            var buttonPanel = new FlowLayoutPanel();
            ((ISupportInitialize)errorProvider).BeginInit();
            tabControl.SuspendLayout();
            pollTimeoutPage.SuspendLayout();
            ndmpSettingsPage.SuspendLayout();
            storageCenterUrlPage.SuspendLayout();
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
            tabControl.Controls.Add(pollTimeoutPage);
            tabControl.Controls.Add(ndmpSettingsPage);
            tabControl.Controls.Add(storageCenterUrlPage);
            tabControl.Dock = DockStyle.Fill;
            tabControl.Name = "tabControl";
            tabControl.TabIndex = 0;
            // 
            // pollTimeoutPage
            // 
            AddHeading(pollTimeoutPage, "How often the service polls the recovery queue, how long a failed item waits before it is tried again, and how many items are recovered at once.");
            AddField(pollTimeoutPage, 0, "Poll time (minutes):", pollTimeTextBox, "ServicePollTime");
            AddField(pollTimeoutPage, 1, "Queue retry time (minutes):", queueRetryTextBox, "QueueRetryTimeSpan");
            AddField(pollTimeoutPage, 2, "Worker threads:", workerThreadTextBox, "WorkerThreadCount");
            pollTimeoutPage.Name = ServiceWizardTabs.PollTimeout.Value;
            pollTimeoutPage.Text = "Poll Timeout";
            // 
            // ndmpSettingsPage
            // 
            AddHeading(ndmpSettingsPage, "How long an NDMP copy may take and how often a failed copy is tried again.");
            AddField(ndmpSettingsPage, 0, "NDMP timeout (minutes):", ndmpTimeoutTextBox, "NdmpTimeout");
            AddField(ndmpSettingsPage, 1, "NDMP retry count:", ndmpRetryTextBox, "NdmpRetryCount");
            ndmpSettingsPage.Name = ServiceWizardTabs.NdmpSettings.Value;
            ndmpSettingsPage.Text = "NDMP Settings";
            // 
            // storageCenterUrlPage
            // 
            AddHeading(storageCenterUrlPage, "The address of the StorageCenter that holds the recovery queue, for example http://localhost.");
            AddField(storageCenterUrlPage, 0, "StorageCenter URL:", storageCenterUrlTextBox, "StorageCenterUrl");
            storageCenterUrlPage.Name = ServiceWizardTabs.StorageCenterURL.Value;
            storageCenterUrlPage.Text = "StorageCenter URL";
            // 
            // buttonPanel
            // 
            buttonPanel.AutoSize = true;
            buttonPanel.CausesValidation = false;
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Controls.Add(finishButton);
            buttonPanel.Controls.Add(nextButton);
            buttonPanel.Controls.Add(backButton);
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonPanel.Name = "buttonPanel";
            buttonPanel.Padding = new Padding(6);
            buttonPanel.TabIndex = 1;
            // 
            // backButton
            // 
            backButton.CausesValidation = false;
            backButton.Name = "backButton";
            backButton.TabIndex = 0;
            backButton.Text = "< &Back";
            backButton.Click += backButton_Click;
            // 
            // nextButton
            // 
            nextButton.Name = "nextButton";
            nextButton.TabIndex = 1;
            nextButton.Text = "&Next >";
            nextButton.Click += nextButton_Click;
            // 
            // finishButton
            // 
            finishButton.Name = "finishButton";
            finishButton.TabIndex = 2;
            finishButton.Text = "&Finish";
            finishButton.Click += finishButton_Click;
            // 
            // cancelButton
            // 
            cancelButton.CausesValidation = false;
            cancelButton.Name = "cancelButton";
            cancelButton.TabIndex = 3;
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            // 
            // ServiceWizard
            // 
            AutoScaleMode = AutoScaleMode.None;
            AutoValidate = AutoValidate.Disable;
            CancelButton = cancelButton;
            ClientSize = new Size(480, 260);
            Controls.Add(tabControl);
            Controls.Add(buttonPanel);
            Font = new Font("Arial", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ServiceWizard";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Service Settings";
            FormClosing += ServiceWizard_FormClosing;
            ((ISupportInitialize)errorProvider).EndInit();
            tabControl.ResumeLayout(false);
            pollTimeoutPage.ResumeLayout(false);
            pollTimeoutPage.PerformLayout();
            ndmpSettingsPage.ResumeLayout(false);
            ndmpSettingsPage.PerformLayout();
            storageCenterUrlPage.ResumeLayout(false);
            storageCenterUrlPage.PerformLayout();
            buttonPanel.ResumeLayout(false);
            buttonPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        private static void AddHeading(TabPage page, string text) {
            page.Controls.Add(new Label { Text = text, Location = new Point(12, 12), Size = new Size(440, 48) });
            page.Padding = new Padding(3);
            page.UseVisualStyleBackColor = true;
        }

        private void AddField(TabPage page, int row, string label, TextBox textBox, string property) {
            // Rows are 32 pixels apart below the heading, so row 0 starts at 66 and row 2 at 130,
            // with the label 3 pixels lower to line up with the text.
            int top = 66 + row * 32;
            page.Controls.Add(new Label { Text = label, Location = new Point(12, top + 3), Size = new Size(180, 20) });
            textBox.Location = new Point(196, top);
            textBox.Size = new Size(240, 21);
            textBox.Name = property;
            // field_Validating reads the Tag as the prefix of the validator message and as the
            // name in the not-a-number error.
            textBox.Tag = property;
            // The tab order on a page follows the row.
            textBox.TabIndex = row;
            textBox.Validating += field_Validating;
            page.Controls.Add(textBox);
        }
    }
}
