/*
 * Builds its LogsPresenter after the controls exist and forwards to it the settings, the show and
 * hide calls and both button clicks; the presenter answers through UpdateLogText and
 * AskUserForZipSavePath.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Config.Properties;
using GaldaLor.RecoveryManager.Config.Util;
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Logs {
    /// <summary>
    /// The logs page: the service log as it grows, and buttons that open the logs folder and save
    /// the logs with the host and controller details as a zip file.
    /// </summary>
    public class LogsView : UserControl, ILogsView, IShowView, IHideView, IServiceConfigSetter, IImageGetter {
        protected readonly LogsPresenter Presenter;

        private IContainer components;
        public Label DisplayLabel;
        private TextBox logTextBox;
        private Button openLogsFolderButton;
        private Button saveLogsZipButton;

        public LogsView() {
            InitializeComponent();
            // Created after InitializeComponent, so any call the presenter makes back reaches
            // controls that already exist.
            Presenter = new LogsPresenter(this);
        }

        public Image Image {
            get { return Resources.Logs; }
        }

        /// <summary>
        /// Text is the heading label, so setting it renames the page.
        /// </summary>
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

        public void HideView() {
            Presenter.HideView();
        }

        /// <summary>
        /// The file watcher raises its changes on another thread, so the text is set through
        /// InvokeIfRequired; the view scrolls to the newest lines.
        /// </summary>
        public void UpdateLogText(string text) {
            logTextBox.InvokeIfRequired(() => {
                // The whole text is replaced on each update; moving the caret to the end and
                // scrolling to it keeps the last line in view.
                logTextBox.Text = text;
                logTextBox.SelectionStart = logTextBox.TextLength;
                logTextBox.ScrollToCaret();
            });
        }

        public virtual string AskUserForZipSavePath() {
            using (var dialog = new SaveFileDialog()) {
                dialog.Filter = "Zip files (*.zip)|*.zip";
                dialog.DefaultExt = "zip";
                // The default name carries the local time to the second, so saves made in
                // different seconds suggest different names.
                dialog.FileName = String.Format("RecoveryManagerLogs-{0:yyyyMMdd-HHmmss}.zip", DateTime.Now);
                // Null stands for a cancelled dialog; the dialog is disposed on both paths.
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
            }
        }

        private void openLogsFolderButton_Click(object sender, EventArgs e) {
            Presenter.OpenLogsFolder();
        }

        private void saveLogsZipButton_Click(object sender, EventArgs e) {
            // The using block ends the HourGlass even when SaveLogsZip throws.
            using (new HourGlass(this)) {
                Presenter.SaveLogsZip();
            }
        }

        protected override void Dispose(bool disposing) {
            // components is never assigned here, so only the base disposal of the child controls
            // runs.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            DisplayLabel = new Label();
            logTextBox = new TextBox();
            openLogsFolderButton = new Button();
            saveLogsZipButton = new Button();
            var greyBorderPanel = new Panel();
            var whiteContentPanel = new Panel();
            var buttonPanel = new FlowLayoutPanel();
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
            greyBorderPanel.Margin = new Padding(0);
            greyBorderPanel.Name = "greyBorderPanel";
            greyBorderPanel.Padding = new Padding(2);
            greyBorderPanel.TabIndex = 3;
            // 
            // whiteContentPanel
            // 
            whiteContentPanel.BackColor = Color.White;
            whiteContentPanel.Controls.Add(logTextBox);
            whiteContentPanel.Controls.Add(buttonPanel);
            whiteContentPanel.Dock = DockStyle.Fill;
            whiteContentPanel.Margin = new Padding(0);
            whiteContentPanel.Name = "whiteContentPanel";
            whiteContentPanel.Padding = new Padding(10);
            whiteContentPanel.TabIndex = 0;
            // 
            // logTextBox
            // 
            logTextBox.BackColor = Color.White;
            logTextBox.Dock = DockStyle.Fill;
            logTextBox.Font = new Font(FontFamily.GenericMonospace, 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            logTextBox.Multiline = true;
            logTextBox.Name = "logTextBox";
            logTextBox.ReadOnly = true;
            logTextBox.ScrollBars = ScrollBars.Both;
            logTextBox.TabIndex = 0;
            logTextBox.WordWrap = false;
            // 
            // buttonPanel
            // 
            buttonPanel.AutoSize = true;
            buttonPanel.Controls.Add(openLogsFolderButton);
            buttonPanel.Controls.Add(saveLogsZipButton);
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.Margin = new Padding(0);
            buttonPanel.Name = "buttonPanel";
            buttonPanel.TabIndex = 1;
            // 
            // openLogsFolderButton
            // 
            openLogsFolderButton.AutoSize = true;
            openLogsFolderButton.Name = "openLogsFolderButton";
            openLogsFolderButton.TabIndex = 0;
            openLogsFolderButton.Text = "&Open Logs Folder";
            openLogsFolderButton.UseVisualStyleBackColor = true;
            openLogsFolderButton.Click += openLogsFolderButton_Click;
            // 
            // saveLogsZipButton
            // 
            saveLogsZipButton.AutoSize = true;
            saveLogsZipButton.Name = "saveLogsZipButton";
            saveLogsZipButton.TabIndex = 1;
            saveLogsZipButton.Text = "&Save Logs Zip...";
            saveLogsZipButton.UseVisualStyleBackColor = true;
            saveLogsZipButton.Click += saveLogsZipButton_Click;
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
            DisplayLabel.Text = "Logs";
            // 
            // LogsView
            // 
            AutoScaleDimensions = new SizeF(7f, 16f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Transparent;
            Controls.Add(greyBorderPanel);
            Controls.Add(DisplayLabel);
            Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Margin = new Padding(0);
            Name = "LogsView";
            Padding = new Padding(10);
            Size = new Size(836, 549);
            greyBorderPanel.ResumeLayout(false);
            whiteContentPanel.ResumeLayout(false);
            whiteContentPanel.PerformLayout();
            buttonPanel.ResumeLayout(false);
            buttonPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
