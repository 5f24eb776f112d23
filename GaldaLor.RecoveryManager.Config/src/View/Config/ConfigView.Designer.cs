namespace GaldaLor.RecoveryManager.Config.View.Config
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using GaldaLor.RecoveryManager.Config.Controls;
    using GaldaLor.RecoveryManager.Config.View.About;
    using GaldaLor.RecoveryManager.Config.View.Protection;

    partial class ConfigView
    {
        private IContainer components;
        private SplitContainerEx splitContainer;
        private Logs.LogsView logsView1;
        private Service.ServiceView serviceView1;
        private Summary.SummaryView summaryView1;
        private Volume.VolumeView volumeView1;
        private ProtectionView protectionView1;
        private Panel greyBorderPanel;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem exitToolStripMenuItem;
        private TableLayoutPanel navListTable;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigView));
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.splitContainer = new SplitContainerEx();
            this.greyBorderPanel = new Panel();
            this.navListTable = new TableLayoutPanel();
            this.summaryView1 = new Summary.SummaryView();
            this.serviceView1 = new Service.ServiceView();
            this.volumeView1 = new Volume.VolumeView();
            this.protectionView1 = new ProtectionView();
            this.logsView1 = new Logs.LogsView();
            this.toolStripSeparator1 = new ToolStripSeparator();
            var helpToolStripMenuItem = new ToolStripMenuItem();
            var aboutToolStripMenuItem = new ToolStripMenuItem();
            var menuStrip = new MenuStrip();
            var fileToolStripMenuItem = new ToolStripMenuItem();
            var contentPanel = new Panel();
            menuStrip.SuspendLayout();
            contentPanel.SuspendLayout();
            ((ISupportInitialize) (this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.greyBorderPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // helpToolStripMenuItem
            // 
            helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {aboutToolStripMenuItem});
            helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            helpToolStripMenuItem.Size = new Size(45, 20);
            helpToolStripMenuItem.Text = "&Help";
            // 
            // aboutToolStripMenuItem
            // 
            aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            aboutToolStripMenuItem.Size = new Size(114, 22);
            aboutToolStripMenuItem.Text = "&About...";
            aboutToolStripMenuItem.Click += this.aboutToolStripMenuItem_Click;
            // 
            // menuStrip
            // 
            menuStrip.BackColor = Color.FromArgb(230, 232, 234);
            menuStrip.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (0)));
            menuStrip.Items.AddRange(new ToolStripItem[] {
            fileToolStripMenuItem,
            helpToolStripMenuItem});
            menuStrip.Location = new Point(0, 0);
            menuStrip.Name = "menuStrip";
            menuStrip.Size = new Size(784, 24);
            menuStrip.TabIndex = 0;
            // 
            // contentPanel
            // 
            contentPanel.BackColor = Color.Transparent;
            contentPanel.Controls.Add(this.splitContainer);
            contentPanel.Dock = DockStyle.Fill;
            contentPanel.Location = new Point(0, 24);
            contentPanel.Margin = new Padding(0);
            contentPanel.Name = "contentPanel";
            contentPanel.Padding = new Padding(12);
            contentPanel.Size = new Size(784, 538);
            contentPanel.TabIndex = 1;
            // 
            // fileToolStripMenuItem
            // 
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.exitToolStripMenuItem});
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new Size(39, 20);
            fileToolStripMenuItem.Text = "&File";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new Size(93, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += this.exitToolStripMenuItem_Click;
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = DockStyle.Fill;
            this.splitContainer.FixedPanel = FixedPanel.Panel1;
            this.splitContainer.Location = new Point(12, 12);
            this.splitContainer.Margin = new Padding(0);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.BackColor = Color.White;
            this.splitContainer.Panel1.Controls.Add(this.greyBorderPanel);
            this.splitContainer.Panel1.Padding = new Padding(10);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.BackColor = Color.White;
            this.splitContainer.Panel2.Controls.Add(this.summaryView1);
            this.splitContainer.Panel2.Controls.Add(this.serviceView1);
            this.splitContainer.Panel2.Controls.Add(this.volumeView1);
            this.splitContainer.Panel2.Controls.Add(this.protectionView1);
            this.splitContainer.Panel2.Controls.Add(this.logsView1);
            this.splitContainer.Size = new Size(760, 514);
            this.splitContainer.SplitterDistance = 200;
            this.splitContainer.SplitterWidth = 5;
            this.splitContainer.TabIndex = 0;
            // 
            // greyBorderPanel
            // 
            this.greyBorderPanel.BackColor = Color.FromArgb(192, 200, 207);
            this.greyBorderPanel.Controls.Add(this.navListTable);
            this.greyBorderPanel.Dock = DockStyle.Fill;
            this.greyBorderPanel.Location = new Point(10, 10);
            this.greyBorderPanel.Margin = new Padding(0);
            this.greyBorderPanel.Name = "greyBorderPanel";
            this.greyBorderPanel.Padding = new Padding(2);
            this.greyBorderPanel.Size = new Size(180, 494);
            this.greyBorderPanel.TabIndex = 1;
            // 
            // navListTable
            // 
            this.navListTable.AutoScroll = true;
            this.navListTable.BackColor = Color.White;
            this.navListTable.ColumnCount = 1;
            this.navListTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.navListTable.Dock = DockStyle.Fill;
            this.navListTable.Location = new Point(2, 2);
            this.navListTable.Name = "navListTable";
            this.navListTable.RowCount = 1;
            this.navListTable.RowStyles.Add(new RowStyle());
            this.navListTable.Size = new Size(176, 490);
            this.navListTable.TabIndex = 1;
            // 
            // summaryView1
            // 
            this.summaryView1.BackColor = Color.Transparent;
            this.summaryView1.Dock = DockStyle.Fill;
            this.summaryView1.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (0)));
            this.summaryView1.Location = new Point(0, 0);
            this.summaryView1.Margin = new Padding(0);
            this.summaryView1.Name = "summaryView1";
            this.summaryView1.Padding = new Padding(10);
            this.summaryView1.Size = new Size(555, 514);
            this.summaryView1.TabIndex = 2;
            this.summaryView1.SwitchToVolumeTab += this.summaryView1_SwitchToVolumeTab;
            this.summaryView1.SwitchToServiceTab += this.summaryView1_SwitchToServiceTab;
            this.summaryView1.SwitchToProtectionTab += this.summaryView1_SwitchToProtectionTab;
            // 
            // serviceView1
            // 
            this.serviceView1.BackColor = Color.Transparent;
            this.serviceView1.Dock = DockStyle.Fill;
            this.serviceView1.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (0)));
            this.serviceView1.Location = new Point(0, 0);
            this.serviceView1.Margin = new Padding(0);
            this.serviceView1.Name = "serviceView1";
            this.serviceView1.Padding = new Padding(10);
            this.serviceView1.Size = new Size(555, 514);
            this.serviceView1.TabIndex = 0;
            // 
            // volumeView1
            // 
            this.volumeView1.BackColor = Color.Transparent;
            this.volumeView1.Dock = DockStyle.Fill;
            this.volumeView1.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (0)));
            this.volumeView1.Location = new Point(0, 0);
            this.volumeView1.Margin = new Padding(0);
            this.volumeView1.Name = "volumeView1";
            this.volumeView1.Padding = new Padding(10, 10, 10, 10);
            this.volumeView1.Size = new Size(555, 514);
            this.volumeView1.TabIndex = 3;
            // 
            // protectionView1
            // 
            this.protectionView1.BackColor = Color.Transparent;
            this.protectionView1.Dock = DockStyle.Fill;
            this.protectionView1.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (0)));
            this.protectionView1.Location = new Point(0, 0);
            this.protectionView1.Margin = new Padding(0);
            this.protectionView1.Name = "protectionView1";
            this.protectionView1.Padding = new Padding(10, 10, 10, 10);
            this.protectionView1.Size = new Size(555, 514);
            this.protectionView1.TabIndex = 4;
            // 
            // logsView1
            // 
            this.logsView1.BackColor = Color.Transparent;
            this.logsView1.Dock = DockStyle.Fill;
            this.logsView1.Font = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (0)));
            this.logsView1.Location = new Point(0, 0);
            this.logsView1.Margin = new Padding(0);
            this.logsView1.Name = "logsView1";
            this.logsView1.Padding = new Padding(10);
            this.logsView1.Size = new Size(555, 514);
            this.logsView1.TabIndex = 1;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(137, 6);
            // 
            // ConfigView
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(0, 103, 197);
            this.ClientSize = new Size(784, 562);
            this.Controls.Add(contentPanel);
            this.Controls.Add(menuStrip);
            this.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (0)));
            this.Icon = ((Icon) (resources.GetObject("$this.Icon")));
            this.MainMenuStrip = menuStrip;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MinimumSize = new Size(800, 600);
            this.Name = "ConfigView";
            this.Text = "GaldaLor Recovery Manager for Citrix ShareFile - Configuration";
            this.Load += this.ConfigView_Load;
            menuStrip.ResumeLayout(false);
            menuStrip.PerformLayout();
            contentPanel.ResumeLayout(false);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((ISupportInitialize) (this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.greyBorderPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
