/*
 * Shows one titled block listing a ControllerInfo's fields as "Name: value" lines, with the title
 * held in the Text property. Setting ControllerInfo rebuilds the whole text at once, and the
 * control sizes itself to fit.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Config.Controls;
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Summary {
    /// <summary>
    /// One controller of the dashboard's controller summary: its title and the fields of its
    /// ControllerInfo, one per line.
    /// </summary>
    public class SummaryInfoView : UserControl {
        private IContainer components;
        private Label titleLabel;
        private Label infoLabel;
        /// <summary>
        /// Returned by the getter; the label text is built from it only when it is assigned.
        /// </summary>
        private ControllerInfo _controllerInfo;

        public SummaryInfoView() {
            InitializeComponent();
        }

        public override string Text {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }

        public ControllerInfo ControllerInfo {
            get { return _controllerInfo; }
            set {
                _controllerInfo = value;
                var text = new StringBuilder();
                // A null value leaves the builder empty, so the label is cleared instead of
                // keeping the previous controller's fields.
                if (value != null) {
                    AppendField(text, "System Name", value.SystemName);
                    AppendField(text, "IP Address", value.IpAddress);
                    AppendField(text, "Type", value.Type);
                    AppendField(text, "Version", value.Version);
                    AppendField(text, "System Model", value.SystemModel);
                    AppendField(text, "System ID", value.SystemId);
                    AppendField(text, "Serial Number", value.SerialNumber);
                    AppendField(text, "Board Type", value.BoardType);
                    // Three values share one line; for example A, B and 443 give "Connection: A
                    // B:443".
                    AppendField(text, "Connection", String.Format("{0} {1}:{2}", value.ConnectionType, value.Protocol, value.Port));
                }
                // TrimEnd drops the line break added after the last field, so the auto-sized label
                // gets no blank bottom row.
                infoLabel.Text = text.ToString().TrimEnd();
            }
        }

        protected override void OnParentChanged(EventArgs e) {
            base.OnParentChanged(e);
            // Called after the base handler, so Parent already holds the new container when this
            // control is passed on.
            IconLabel.AddRowStyle(this);
        }

        private static void AppendField(StringBuilder text, string name, string value) {
            // Every field ends with a line break, giving one field per line; a null value prints
            // as nothing after the colon.
            text.AppendFormat("{0}: {1}", name, value).AppendLine();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            titleLabel = new Label();
            infoLabel = new Label();
            SuspendLayout();
            // 
            // titleLabel
            // 
            titleLabel.AutoSize = true;
            titleLabel.Font = new Font("Arial", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            titleLabel.Location = new Point(3, 3);
            titleLabel.Margin = new Padding(0);
            titleLabel.Name = "titleLabel";
            titleLabel.TabIndex = 0;
            // 
            // infoLabel
            // 
            infoLabel.AutoSize = true;
            infoLabel.Location = new Point(13, 23);
            infoLabel.Margin = new Padding(0, 0, 0, 6);
            infoLabel.Name = "infoLabel";
            infoLabel.TabIndex = 1;
            // 
            // SummaryInfoView
            // 
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.Transparent;
            Controls.Add(titleLabel);
            Controls.Add(infoLabel);
            Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Margin = new Padding(0);
            Name = "SummaryInfoView";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
