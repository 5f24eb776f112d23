/*
 * Builds a dashboard control with two tables: one reports the configuration state (recovery queue
 * detection, Windows service status, primary volume validation and each secondary snapshot
 * config's validation), the other shows controller details for every configured connection.
 * LoadSummary starts one background task per table; each task shows a wait row, builds its row
 * controls off the UI thread, then swaps them into the table through InvokeIfRequired. A presenter
 * created in the constructor receives the configuration and ShowView calls. The view forwards
 * tab-switch event subscriptions to the presenter, and clicks on rows call the presenter's switch
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Config.Controls;
using GaldaLor.RecoveryManager.Config.Properties;
using GaldaLor.RecoveryManager.Config.Util;
using GaldaLor.RecoveryManager.Config.View.Service;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Data.Config.Validators;
using GaldaLor.RecoveryManager.DataONTAP;
using GaldaLor.RecoveryManager.Service;

namespace GaldaLor.RecoveryManager.Config.View.Summary {
    public class SummaryView : UserControl, ISummaryView, IShowView, IServiceConfigSetter, IImageGetter {
        private readonly SummaryPresenter Presenter;

        /// <summary>
        /// Hold the most recent load per table; a new load is skipped while the previous one has
        /// not completed, so a request made during a running load is dropped rather than queued.
        /// </summary>
        private Task ConfigSummaryTask;
        private Task ControllerSummaryTask;

        private IContainer components;
        private Panel whiteContentPanel;
        public Label DisplayLabel;
        private TableLayoutPanel configSummaryTable;
        private TableLayoutPanel controllerSummaryTable;

        public SummaryView() {
            InitializeComponent();
            // The presenter is created after InitializeComponent, so both tables already exist by
            // the time the presenter holds this view.
            Presenter = new SummaryPresenter(this);
        }

        // IImageGetter

        public Image Image {
            get { return Resources.Home; }
        }

        /// <summary>
        /// Maps the control's Text onto DisplayLabel, so setting Text changes the heading shown
        /// above the bordered content.
        /// </summary>
        public override string Text {
            get { return DisplayLabel.Text; }
            set { DisplayLabel.Text = value;  }
        }

        /// <summary>
        /// Write-only: the configuration is passed to the presenter, which decides when a load
        /// happens.
        /// </summary>
        public ServiceConfiguration Config {
            set { Presenter.Config = value; }
        }

        /// <summary>
        /// Returns null in three cases: the connection fails validation, no controller is returned,
        /// or any exception is thrown. Callers treat null as an error row. It runs inside the
        /// controller task, so slow connection work does not block the UI thread.
        /// </summary>
        private ControllerInfo GetConfigInfo(ControllerConnection connection) {
            try {
                var validator = new ControllerConnectionValidator();
                ValidationResult validConnection = validator.Validate(connection);
                if (!validConnection.IsValid) {
                    return null;
                }

                IController controller = ControllerUtil.GetController(connection);

                if (controller != null) {
                    return controller.ControllerInfo;
                }
            } catch (Exception) {
                // do nothing
            }
            return null;
        }

        /// <summary>
        /// Both loads start independently and this returns at once; each one is skipped on its own
        /// if its previous task is still running.
        /// </summary>
        public void LoadSummary(ServiceConfiguration config) {
            LoadConfigSummary(config);
            LoadControllerSummary(config);
        }

        private void LoadConfigSummary(ServiceConfiguration config) {
            if (ConfigSummaryTask != null && !ConfigSummaryTask.IsCompleted) {
                return;
            }

            // The whole body runs as a task; only changes to the table go through
            // InvokeIfRequired, while the row controls are created inside the task.
            ConfigSummaryTask = Task.Factory.StartNew(() => {
                var waitLabel = new IconLabel { Text = "Loading Configuration Summary", Image = Resources.Wait };
                // Old rows are disposed and replaced by the wait label, which stays until the
                // finished rows are swapped in at the end.
                configSummaryTable.InvokeIfRequired(() => {
                    DisposeControls(configSummaryTable);
                    configSummaryTable.Controls.Add(waitLabel);
                });

                var controls = new List<Control>();

                // recovery queue status
                var storageCenterQueue = new StorageCenterQueue(config);
                bool queueDetected = storageCenterQueue.DetectRecoveryQueue();
                var recoveryQueueStatus = new IconLabel();
                recoveryQueueStatus.Text = queueDetected
                    ? "Recovery Queue: Detected"
                    : "Recovery Queue: Not Detected";
                recoveryQueueStatus.Image = queueDetected ? Resources.Check : Resources.Error;
                recoveryQueueStatus.Click += (sender, args) => Presenter.OnSwitchToServiceTab();
                controls.Add(recoveryQueueStatus);

                // service status
                ServiceStatusType serviceStatus;
                // Any exception, including the one raised when no service with this name is
                // installed, maps to NotDetected. The using block disposes the controller after
                // one status read.
                try {
                    using (var controller = new ServiceController(RecoveryService.SERVICE_NAME)) {
                        serviceStatus = controller.Status == ServiceControllerStatus.Running
                            ? ServiceStatusType.Running
                            : ServiceStatusType.NotRunning;
                    }
                } catch (Exception) {
                    serviceStatus = ServiceStatusType.NotDetected;
                }
                var serviceStatusLabel = new IconLabel();
                if (serviceStatus == ServiceStatusType.Running) {
                    serviceStatusLabel.Text = "Recovery Service: Running";
                    serviceStatusLabel.Image = Resources.Check;
                } else if (serviceStatus == ServiceStatusType.NotRunning) {
                    serviceStatusLabel.Text = "Recovery Service: Not Running";
                    serviceStatusLabel.Image = Resources.Error;
                } else {
                    serviceStatusLabel.Text = "Recovery Service: Not Detected";
                    serviceStatusLabel.Image = Resources.Error;
                }
                serviceStatusLabel.Click += (sender, args) => Presenter.OnSwitchToServiceTab();
                controls.Add(serviceStatusLabel);

                // primary volume
                if (string.IsNullOrEmpty(config.VolumeConfig.Volume)) {
                    var primaryLabel = new IconLabel { 
                        Text = "Primary Storage not configured", 
                        Image = Resources.Warning
                    };
                    primaryLabel.Click += (sender, args) => Presenter.OnSwitchToVolumeTab();
                    controls.Add(primaryLabel);
                } else {
                    var primaryValidator = new VolumeConfigValidator();
                    ValidationResult primaryValidationResult = primaryValidator.Validate(config.VolumeConfig);
                    var primaryStatusIcon = new IconLabel {
                        Text = string.Format("Primary Storage: {0}", config.VolumeConfig.Volume),
                        Image = primaryValidationResult.IsValid ? Resources.Check : Resources.Error,
                    };
                    // Only invalid results get a tooltip, carrying the validation result's text.
                    if (!primaryValidationResult.IsValid) {
                        primaryStatusIcon.ToolTipText = primaryValidationResult.ToString();
                    }
                    primaryStatusIcon.Click += (sender, args) => Presenter.OnSwitchToVolumeTab();
                    controls.Add(primaryStatusIcon);
                }


                // snapshot protection
                var snapValidator = new SnapConfigValidator();
                // Adds one row per snapshot config, in list order; an empty list adds none. With
                // two snapshot configs the table holds five rows: queue, service, primary, then
                // the two secondary rows.
                foreach (SnapConfig snapConfig in config.SnapConfigs) {
                    string title = string.Format("Secondary Storage {0}: {1}", snapConfig.Type, snapConfig.Volume);

                    ValidationResult protectionValidationResult = snapValidator.Validate(snapConfig);
                    var protectionIcon = new IconLabel {
                         Text = title, 
                         Image = protectionValidationResult.IsValid ? Resources.Check : Resources.Error,
                    };
                    if (!protectionValidationResult.IsValid) {
                        protectionIcon.ToolTipText = protectionValidationResult.ToString();
                    }
                    protectionIcon.Click += (sender, args) => Presenter.OnSwitchToProtectionTab();
                    controls.Add(protectionIcon);
                }

                // The first invoke disposes the wait label and the second adds every built row at
                // once.
                configSummaryTable.InvokeIfRequired(() => DisposeControls(configSummaryTable));
                configSummaryTable.InvokeIfRequired(() => configSummaryTable.Controls.AddRange(controls.ToArray()));
            });
        }

        /// <summary>
        /// Disposes the rows of a summary table, which also takes each out of the table, so every
        /// load releases the old rows' handles.
        /// </summary>
        private static void DisposeControls(Control table) {
            // Iterates backwards because each Dispose removes the control from the collection and
            // shifts later indices. With three rows, a forward loop would dispose index 0, then
            // index 1 (which by then is the original third row), and would leave the original
            // second row in place.
            for (int i = table.Controls.Count - 1; i >= 0; i--) {
                table.Controls[i].Dispose();
            }
        }

        private void LoadControllerSummary(ServiceConfiguration config) {
            if (ControllerSummaryTask != null && !ControllerSummaryTask.IsCompleted) {
                return;
            }

            ControllerSummaryTask = Task.Factory.StartNew(() => {
                var waitLabel = new IconLabel { Text = "Loading Controller Summary", Image = Resources.Wait };
                controllerSummaryTable.InvokeIfRequired(() => {
                    DisposeControls(controllerSummaryTable);
                    controllerSummaryTable.Controls.Add(waitLabel);
                });

                var controls = new List<Control>();

                // The primary row appears only when a volume is set; its controller info is
                // fetched through GetConfigInfo.
                if (!string.IsNullOrEmpty(config.VolumeConfig.Volume)) {
                    string title = string.Format("Primary Storage: {0}", config.VolumeConfig.Volume);
                    ControllerInfo controllerInfo = GetConfigInfo(config.VolumeConfig.Connection);
                    if (controllerInfo != null) {
                        // A reachable controller gets a SummaryInfoView that displays the fetched
                        // ControllerInfo; an unreachable one gets a plain error row with the same
                        // title.
                        var controllerLabel = new SummaryInfoView { Text = title };
                        controls.Add(controllerLabel);
                        controllerLabel.ControllerInfo = controllerInfo;

                    } else {
                        var iconLabel = new IconLabel { Text = title, Image = Resources.Error };
                        controls.Add(iconLabel);
                    }
                }

                // Each snapshot config gets a row whether or not its controller answers, so the
                // row count equals the number of configured volumes.
                foreach (SnapConfig snapConfig in config.SnapConfigs) {
                    string title = string.Format("Secondary Storage {0}: {1}", snapConfig.Type, snapConfig.Volume);

                    ControllerInfo controllerInfo = GetConfigInfo(snapConfig.Connection);
                    if (controllerInfo != null) {
                        var controllerLabel = new SummaryInfoView { Text = title };
                        controls.Add(controllerLabel);
                        controllerLabel.ControllerInfo = controllerInfo;
                    } else {
                        var iconLabel = new IconLabel { Text = title, Image = Resources.Error };
                        controls.Add(iconLabel);
                    }
                }

                controllerSummaryTable.InvokeIfRequired(() => DisposeControls(controllerSummaryTable));

                // The list is empty only when no primary volume is set and there are no snapshot
                // configs, because error rows also count.
                if (controls.Count == 0) {
                    var noControllersLabel = new IconLabel { Text = "No Controllers Configured", Image = Resources.Warning };
                    controllerSummaryTable.InvokeIfRequired(() => controllerSummaryTable.Controls.Add(noControllersLabel));
                } else {
                    controllerSummaryTable.InvokeIfRequired(() => controllerSummaryTable.Controls.AddRange(controls.ToArray()));
                }                
            });

        }


        /// <summary>
        /// Delegates to the presenter, which decides what to load when the view is shown.
        /// </summary>
        public void ShowView() {
            Presenter.ShowView();
        }

        /// <summary>
        /// These three events are forwarded, so subscribers attach directly to the presenter's
        /// events; the view itself never raises them.
        /// </summary>
        public event EventHandler SwitchToVolumeTab {
            add { Presenter.SwitchToVolumeTab += value; }
            remove { Presenter.SwitchToVolumeTab -= value; }
        }

        public event EventHandler SwitchToServiceTab {
            add { Presenter.SwitchToServiceTab += value; }
            remove { Presenter.SwitchToServiceTab -= value; }
        }

        public event EventHandler SwitchToProtectionTab {
            add { Presenter.SwitchToProtectionTab += value; }
            remove { Presenter.SwitchToProtectionTab -= value; }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the nesting: the grey panel's 2-pixel padding draws a border around the white
        /// panel, which holds a horizontal split container with a fixed-size top panel at 141
        /// pixels for the configuration group and a bottom panel for the controller group. Layout
        /// is suspended during construction and resumed at the end. WinForms docks controls added
        /// later first, so DisplayLabel takes the top strip before the grey panel fills the rest.
        /// </summary>
        private void InitializeComponent() {
            whiteContentPanel = new Panel();
            configSummaryTable = new TableLayoutPanel();
            controllerSummaryTable = new TableLayoutPanel();
            DisplayLabel = new Label();
            var greyBorderPanel = new Panel();
            var splitContainerEx1 = new SplitContainerEx();
            var groupBox1 = new GroupBox();
            var groupBox2 = new GroupBox();
            greyBorderPanel.SuspendLayout();
            whiteContentPanel.SuspendLayout();
            ((ISupportInitialize)splitContainerEx1).BeginInit();
            splitContainerEx1.Panel1.SuspendLayout();
            splitContainerEx1.Panel2.SuspendLayout();
            splitContainerEx1.SuspendLayout();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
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
            greyBorderPanel.Size = new Size(816, 507);
            greyBorderPanel.TabIndex = 3;
            // 
            // whiteContentPanel
            // 
            whiteContentPanel.BackColor = Color.White;
            whiteContentPanel.Controls.Add(splitContainerEx1);
            whiteContentPanel.Dock = DockStyle.Fill;
            whiteContentPanel.Location = new Point(2, 2);
            whiteContentPanel.Margin = new Padding(0);
            whiteContentPanel.Name = "whiteContentPanel";
            whiteContentPanel.Padding = new Padding(10);
            whiteContentPanel.Size = new Size(812, 503);
            whiteContentPanel.TabIndex = 0;
            // 
            // splitContainerEx1
            // 
            splitContainerEx1.Dock = DockStyle.Fill;
            splitContainerEx1.FixedPanel = FixedPanel.Panel1;
            splitContainerEx1.Location = new Point(10, 10);
            splitContainerEx1.Margin = new Padding(0);
            splitContainerEx1.Name = "splitContainerEx1";
            splitContainerEx1.Orientation = Orientation.Horizontal;
            splitContainerEx1.Panel1.Controls.Add(groupBox1);
            splitContainerEx1.Panel2.Controls.Add(groupBox2);
            splitContainerEx1.Size = new Size(792, 483);
            splitContainerEx1.SplitterDistance = 141;
            splitContainerEx1.TabIndex = 2;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(configSummaryTable);
            groupBox1.Dock = DockStyle.Fill;
            groupBox1.Location = new Point(0, 0);
            groupBox1.Margin = new Padding(0);
            groupBox1.Name = "groupBox1";
            groupBox1.Padding = new Padding(10);
            groupBox1.Size = new Size(792, 141);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "Configuration Summary";
            // 
            // configSummaryTable
            // 
            configSummaryTable.AutoScroll = true;
            configSummaryTable.ColumnCount = 1;
            configSummaryTable.ColumnStyles.Add(new ColumnStyle());
            configSummaryTable.Dock = DockStyle.Fill;
            configSummaryTable.Location = new Point(10, 25);
            configSummaryTable.Margin = new Padding(0);
            configSummaryTable.Name = "configSummaryTable";
            configSummaryTable.RowCount = 1;
            configSummaryTable.RowStyles.Add(new RowStyle());
            configSummaryTable.Size = new Size(772, 106);
            configSummaryTable.TabIndex = 2;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(controllerSummaryTable);
            groupBox2.Dock = DockStyle.Fill;
            groupBox2.Location = new Point(0, 0);
            groupBox2.Margin = new Padding(0);
            groupBox2.Name = "groupBox2";
            groupBox2.Padding = new Padding(10);
            groupBox2.Size = new Size(792, 338);
            groupBox2.TabIndex = 2;
            groupBox2.TabStop = false;
            groupBox2.Text = "Controller Summary";
            // 
            // controllerSummaryTable
            // 
            controllerSummaryTable.AutoScroll = true;
            controllerSummaryTable.ColumnCount = 1;
            controllerSummaryTable.ColumnStyles.Add(new ColumnStyle());
            controllerSummaryTable.Dock = DockStyle.Fill;
            controllerSummaryTable.Location = new Point(10, 25);
            controllerSummaryTable.Margin = new Padding(0);
            controllerSummaryTable.Name = "controllerSummaryTable";
            controllerSummaryTable.RowCount = 1;
            controllerSummaryTable.RowStyles.Add(new RowStyle());
            controllerSummaryTable.Size = new Size(772, 303);
            controllerSummaryTable.TabIndex = 1;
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
            DisplayLabel.TabIndex = 2;
            DisplayLabel.Text = "Dashboard";
            // 
            // SummaryView
            // 
            AutoScaleDimensions = new SizeF(7f, 16f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Transparent;
            Controls.Add(greyBorderPanel);
            Controls.Add(DisplayLabel);
            Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Margin = new Padding(0);
            Name = "SummaryView";
            Padding = new Padding(10);
            Size = new Size(836, 549);
            greyBorderPanel.ResumeLayout(false);
            whiteContentPanel.ResumeLayout(false);
            splitContainerEx1.Panel1.ResumeLayout(false);
            splitContainerEx1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)splitContainerEx1).EndInit();
            splitContainerEx1.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
