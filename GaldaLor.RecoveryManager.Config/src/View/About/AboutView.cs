/*
 * A fixed-size dialog that fills its four labels once, after the layout is built; OK is both the
 * Accept and the Cancel button, so Enter and Escape both close it with DialogResult OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.Config.View.About {
    /// <summary>
    /// The About dialog: product name, versions and company, read from the assembly attributes.
    /// </summary>
    public class AboutView : Form {
        private IContainer components;
        private Label productLabel;
        private Label versionLabel;
        private Label fileVersionLabel;
        private Label companyLabel;
        private Button okButton;

        public AboutView() {
            // Must run first, because it creates the labels the next lines write to.
            InitializeComponent();
            productLabel.Text = AssemblyUtil.GetAssemblyAttribute<AssemblyProductAttribute>(a => a.Product);
            // Shows the informational version, which is free text and can differ from the numeric
            // file version on the next label.
            versionLabel.Text = String.Format("Version {0}", AssemblyUtil.GetAssemblyAttribute<AssemblyInformationalVersionAttribute>(a => a.InformationalVersion));
            fileVersionLabel.Text = String.Format("File version {0}", AssemblyUtil.GetAssemblyAttribute<AssemblyFileVersionAttribute>(a => a.Version));
            companyLabel.Text = AssemblyUtil.GetAssemblyAttribute<AssemblyCompanyAttribute>(a => a.Company);
        }

        protected override void Dispose(bool disposing) {
            // InitializeComponent never assigns components, so it stays null here; the base Form
            // disposes the child controls.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            productLabel = new Label();
            versionLabel = new Label();
            fileVersionLabel = new Label();
            companyLabel = new Label();
            okButton = new Button();
            SuspendLayout();
            // 
            // productLabel
            // 
            productLabel.AutoSize = true;
            productLabel.Font = new Font("Arial", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            productLabel.Location = new Point(16, 16);
            productLabel.Name = "productLabel";
            productLabel.TabIndex = 0;
            // 
            // versionLabel
            // 
            versionLabel.AutoSize = true;
            versionLabel.Location = new Point(16, 44);
            versionLabel.Name = "versionLabel";
            versionLabel.TabIndex = 1;
            // 
            // fileVersionLabel
            // 
            fileVersionLabel.AutoSize = true;
            fileVersionLabel.Location = new Point(16, 66);
            fileVersionLabel.Name = "fileVersionLabel";
            fileVersionLabel.TabIndex = 2;
            // 
            // companyLabel
            // 
            companyLabel.AutoSize = true;
            companyLabel.Location = new Point(16, 88);
            companyLabel.Name = "companyLabel";
            companyLabel.TabIndex = 3;
            // 
            // okButton
            // 
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(302, 124);
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 25);
            okButton.TabIndex = 4;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            // 
            // AboutView
            // 
            AcceptButton = okButton;
            AutoScaleMode = AutoScaleMode.None;
            CancelButton = okButton;
            ClientSize = new Size(392, 164);
            Controls.Add(productLabel);
            Controls.Add(versionLabel);
            Controls.Add(fileVersionLabel);
            Controls.Add(companyLabel);
            Controls.Add(okButton);
            Font = new Font("Arial", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AboutView";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
