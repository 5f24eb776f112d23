/*
 * Shows the recovery service settings as read-only labels, and the state of the recovery queue and
 * of the service as icon labels. The Edit, Create Queue and Delete Queue buttons are forwarded to
 * ServicePresenter. Each call to SetupDatabinding tears down the previous label syncs and binds
 * the labels to the given configuration, which the presenter can replace through Config. Label and
 * status updates run through InvokeIfRequired. The dialogs the presenter asks for are shown with
 * this control as owner.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq.Expressions;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Config.Controls;
using GaldaLor.RecoveryManager.Config.Properties;
using GaldaLor.RecoveryManager.Config.Util;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Log;

namespace GaldaLor.RecoveryManager.Config.View.Service {
    /// <summary>
    /// The service page: the service settings, the recovery queue and service status, and the
    /// buttons that edit the settings and create or delete the queue.
    /// </summary>
    public class ServiceView : UserControl, IServiceView, IShowView, IServiceConfigSetter, IImageGetter {
        protected readonly ServicePresenter Presenter;
        /// <summary>
        /// Holds the current label syncs so that a rebind or Dispose can tear them all down
        /// together.
        /// </summary>
        private readonly ControlPropertySyncManager Syncs = new ControlPropertySyncManager();

        private IContainer components;
        public Label DisplayLabel;
        private Label pollTimeValue;
        private Label queueRetryValue;
        private Label workerThreadValue;
        private Label ndmpTimeoutValue;
        private Label ndmpRetryValue;
        private Label storageCenterUrlValue;
        private IconLabel queueStatusLabel;
        private IconLabel serviceStatusLabel;
        private Button editButton;
        private Button createQueueButton;
        private Button deleteQueueButton;

        public ServiceView() {
            InitializeComponent();
            Presenter = new ServicePresenter(this);
        }

        public Image Image {
            get { return Resources.Service; }
        }

        public override string Text {
            get { return DisplayLabel.Text; }
            set { DisplayLabel.Text = value; }
        }

        public ServiceConfiguration Config {
            set { Presenter.Config = value; }
        }

        public void ShowView() {
            Presenter.ShowView();
        }

        public void SetupDatabinding(ServiceConfiguration config) {
            // Tears down the syncs of an earlier call so that only the given configuration drives
            // the labels.
            Syncs.Teardown();
            Syncs.Add(Bind(pollTimeValue, config, c => c.ServicePollTime, () => Minutes(config.ServicePollTime)));
            Syncs.Add(Bind(queueRetryValue, config, c => c.QueueRetryTimeSpan, () => Minutes(config.QueueRetryTimeSpan)));
            Syncs.Add(Bind(workerThreadValue, config, c => c.WorkerThreadCount, () => config.WorkerThreadCount.ToString()));
            Syncs.Add(Bind(ndmpTimeoutValue, config, c => c.NdmpTimeout, () => Minutes(config.NdmpTimeout)));
            Syncs.Add(Bind(ndmpRetryValue, config, c => c.NdmpRetryCount, () => config.NdmpRetryCount.ToString()));
            Syncs.Add(Bind(storageCenterUrlValue, config, c => c.StorageCenterUrl, () => config.StorageCenterUrl));
            // Fills every label once from the current values.
            Syncs.SyncControls();
        }

        /// <summary>
        /// The labels only show the settings, so nothing is written back to the configuration.
        /// </summary>
        private static ControlPropertySync Bind<T>(Label label, ServiceConfiguration config, Expression<Func<ServiceConfiguration, T>> property, Func<string> text) {
            var sync = ControlPropertySync.Sync(label, l => l.Text, config, property);
            // The label text comes from the formatting delegate rather than from the raw property
            // value.
            sync.ControlSetter = () => label.InvokeIfRequired(() => label.Text = text());
            sync.INotifyPropertySetter = () => { };
            return sync;
        }

        private static string Minutes(TimeSpan timeSpan) {
            // TotalMinutes is a double, so 90 seconds shows as "1.5 minutes" and two hours as "120
            // minutes".
            return String.Format("{0} minutes", timeSpan.TotalMinutes);
        }

        public virtual ServiceConfiguration ShowServiceWizard(ServiceConfiguration config) {
            using (var wizard = new ServiceWizard(config)) {
                // Returns the wizard's edited copy on OK and null on any other result; Config is
                // read before the using block disposes the wizard.
                return wizard.ShowDialog(this) == DialogResult.OK ? wizard.Config : null;
            }
        }

        public void SetQueueStatus(bool? available) {
            queueStatusLabel.InvokeIfRequired(() => {
                // Null shows Detecting with the wait icon; true and false show the check icon or
                // the error icon.
                if (available == null) {
                    queueStatusLabel.Text = "Detecting";
                    queueStatusLabel.Image = Resources.Wait;
                } else if (available.Value) {
                    queueStatusLabel.Text = "Detected";
                    queueStatusLabel.Image = Resources.Check;
                } else {
                    queueStatusLabel.Text = "Not Detected";
                    queueStatusLabel.Image = Resources.Error;
                }
            });
        }

        public void SetServiceStatus(ServiceStatusType status) {
            serviceStatusLabel.InvokeIfRequired(() => {
                if (status == ServiceStatusType.Detecting) {
                    serviceStatusLabel.Text = "Detecting";
                    serviceStatusLabel.Image = Resources.Wait;
                } else if (status == ServiceStatusType.Running) {
                    serviceStatusLabel.Text = "Running";
                    serviceStatusLabel.Image = Resources.Check;
                } else if (status == ServiceStatusType.NotRunning) {
                    serviceStatusLabel.Text = "Not Running";
                    serviceStatusLabel.Image = Resources.Error;
                } else {
                    serviceStatusLabel.Text = "Not Detected";
                    serviceStatusLabel.Image = Resources.Error;
                }
            });
        }

        public virtual void ShowUserMessage(string message, string title) {
            MessageBox.Show(this, message, title);
        }

        public virtual void ShowUserError(int errorCode, string message) {
            // The code goes to the log with the message and into the dialog title, so code 5 gives
            // the title "Error 5".
            this.Log().Error("Error {0}: {1}", errorCode, message);
            MessageBox.Show(this, message, String.Format("Error {0}", errorCode));
        }

        public virtual bool AskUserToConfirmDelete() {
            return MessageBox.Show(this, "Delete the recovery queue?", "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        private void editButton_Click(object sender, EventArgs e) {
            Presenter.Edit();
        }

        private void createQueueButton_Click(object sender, EventArgs e) {
            // The hourglass is held only while CreateQueue runs, and it is disposed even if
            // CreateQueue throws.
            using (new HourGlass(this)) {
                Presenter.CreateQueue();
            }
        }

        private void deleteQueueButton_Click(object sender, EventArgs e) {
            Presenter.DeleteQueue();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Tears down the label syncs before the control goes away.
                Syncs.Teardown();
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a two-column table of eight fixed 26-pixel rows, with the name on the left and
        /// the value on the right, plus a ninth row that takes the remaining height, above a
        /// bottom-docked button panel.
        /// </summary>
        private void InitializeComponent() {
            DisplayLabel = new Label();
            pollTimeValue = new Label();
            queueRetryValue = new Label();
            workerThreadValue = new Label();
            ndmpTimeoutValue = new Label();
            ndmpRetryValue = new Label();
            storageCenterUrlValue = new Label();
            queueStatusLabel = new IconLabel();
            serviceStatusLabel = new IconLabel();
            editButton = new Button();
            createQueueButton = new Button();
            deleteQueueButton = new Button();
            var greyBorderPanel = new Panel();
            var whiteContentPanel = new Panel();
            var settingsTable = new TableLayoutPanel();
            var buttonPanel = new FlowLayoutPanel();
            greyBorderPanel.SuspendLayout();
            whiteContentPanel.SuspendLayout();
            settingsTable.SuspendLayout();
            buttonPanel.SuspendLayout();
            SuspendLayout();
            // 
            // greyBorderPanel
            // 
            greyBorderPanel.BackColor = Color.FromArgb(192, 200, 207);
            greyBorderPanel.Controls.Add(whiteContentPanel);
            greyBorderPanel.Dock = DockStyle.Fill;
            greyBorderPanel.Margin = new Padding(0);
            greyBorderPanel.Name = "greyBorderPanel";
            greyBorderPanel.Padding = new Padding(2);
            greyBorderPanel.TabIndex = 3;
            // 
            // whiteContentPanel
            // 
            whiteContentPanel.BackColor = Color.White;
            whiteContentPanel.Controls.Add(settingsTable);
            whiteContentPanel.Controls.Add(buttonPanel);
            whiteContentPanel.Dock = DockStyle.Fill;
            whiteContentPanel.Margin = new Padding(0);
            whiteContentPanel.Name = "whiteContentPanel";
            whiteContentPanel.Padding = new Padding(10);
            whiteContentPanel.TabIndex = 0;
            // 
            // settingsTable
            // 
            settingsTable.ColumnCount = 2;
            settingsTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170F));
            settingsTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            settingsTable.Controls.Add(NameLabel("Poll time:"), 0, 0);
            settingsTable.Controls.Add(pollTimeValue, 1, 0);
            settingsTable.Controls.Add(NameLabel("Queue retry time:"), 0, 1);
            settingsTable.Controls.Add(queueRetryValue, 1, 1);
            settingsTable.Controls.Add(NameLabel("Worker threads:"), 0, 2);
            settingsTable.Controls.Add(workerThreadValue, 1, 2);
            settingsTable.Controls.Add(NameLabel("NDMP timeout:"), 0, 3);
            settingsTable.Controls.Add(ndmpTimeoutValue, 1, 3);
            settingsTable.Controls.Add(NameLabel("NDMP retry count:"), 0, 4);
            settingsTable.Controls.Add(ndmpRetryValue, 1, 4);
            settingsTable.Controls.Add(NameLabel("StorageCenter URL:"), 0, 5);
            settingsTable.Controls.Add(storageCenterUrlValue, 1, 5);
            settingsTable.Controls.Add(NameLabel("Recovery queue:"), 0, 6);
            settingsTable.Controls.Add(queueStatusLabel, 1, 6);
            settingsTable.Controls.Add(NameLabel("Recovery service:"), 0, 7);
            settingsTable.Controls.Add(serviceStatusLabel, 1, 7);
            settingsTable.Dock = DockStyle.Fill;
            settingsTable.Margin = new Padding(0);
            settingsTable.Name = "settingsTable";
            settingsTable.RowCount = 9;
            for (int i = 0; i < 8; i++) {
                settingsTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
            }
            settingsTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            settingsTable.TabIndex = 0;
            // 
            // value labels
            // 
            foreach (var valueLabel in new[] { pollTimeValue, queueRetryValue, workerThreadValue, ndmpTimeoutValue, ndmpRetryValue, storageCenterUrlValue }) {
                valueLabel.AutoSize = true;
                valueLabel.Anchor = AnchorStyles.Left;
                valueLabel.Margin = new Padding(3);
            }
            pollTimeValue.Name = "pollTimeValue";
            queueRetryValue.Name = "queueRetryValue";
            workerThreadValue.Name = "workerThreadValue";
            ndmpTimeoutValue.Name = "ndmpTimeoutValue";
            ndmpRetryValue.Name = "ndmpRetryValue";
            storageCenterUrlValue.Name = "storageCenterUrlValue";
            // 
            // queueStatusLabel
            // 
            queueStatusLabel.Cursor = Cursors.Default;
            queueStatusLabel.Name = "queueStatusLabel";
            queueStatusLabel.Padding = new Padding(0, 5, 0, 0);
            // 
            // serviceStatusLabel
            // 
            serviceStatusLabel.Cursor = Cursors.Default;
            serviceStatusLabel.Name = "serviceStatusLabel";
            serviceStatusLabel.Padding = new Padding(0, 5, 0, 0);
            // 
            // buttonPanel
            // 
            buttonPanel.AutoSize = true;
            buttonPanel.Controls.Add(editButton);
            buttonPanel.Controls.Add(createQueueButton);
            buttonPanel.Controls.Add(deleteQueueButton);
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.Margin = new Padding(0);
            buttonPanel.Name = "buttonPanel";
            buttonPanel.TabIndex = 1;
            // 
            // editButton
            // 
            editButton.AutoSize = true;
            editButton.Name = "editButton";
            editButton.TabIndex = 0;
            editButton.Text = "&Edit...";
            editButton.UseVisualStyleBackColor = true;
            editButton.Click += editButton_Click;
            // 
            // createQueueButton
            // 
            createQueueButton.AutoSize = true;
            createQueueButton.Name = "createQueueButton";
            createQueueButton.TabIndex = 1;
            createQueueButton.Text = "&Create Queue";
            createQueueButton.UseVisualStyleBackColor = true;
            createQueueButton.Click += createQueueButton_Click;
            // 
            // deleteQueueButton
            // 
            deleteQueueButton.AutoSize = true;
            deleteQueueButton.Name = "deleteQueueButton";
            deleteQueueButton.TabIndex = 2;
            deleteQueueButton.Text = "&Delete Queue";
            deleteQueueButton.UseVisualStyleBackColor = true;
            deleteQueueButton.Click += deleteQueueButton_Click;
            // 
            // DisplayLabel
            // 
            DisplayLabel.AutoSize = true;
            DisplayLabel.Dock = DockStyle.Top;
            DisplayLabel.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            DisplayLabel.Margin = new Padding(0);
            DisplayLabel.Name = "DisplayLabel";
            DisplayLabel.Padding = new Padding(0, 0, 0, 6);
            DisplayLabel.TabIndex = 2;
            DisplayLabel.Text = "Service";
            // 
            // ServiceView
            // 
            AutoScaleDimensions = new SizeF(7f, 16f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Transparent;
            Controls.Add(greyBorderPanel);
            Controls.Add(DisplayLabel);
            Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Margin = new Padding(0);
            Name = "ServiceView";
            Padding = new Padding(10);
            Size = new Size(836, 549);
            greyBorderPanel.ResumeLayout(false);
            whiteContentPanel.ResumeLayout(false);
            whiteContentPanel.PerformLayout();
            settingsTable.ResumeLayout(false);
            settingsTable.PerformLayout();
            buttonPanel.ResumeLayout(false);
            buttonPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Name labels are created here and never stored, since nothing updates them.
        /// </summary>
        private static Label NameLabel(string text) {
            return new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3) };
        }
    }
}
