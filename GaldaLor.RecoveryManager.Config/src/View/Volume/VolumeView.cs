/*
 * Shows the saved primary volume settings as read-only labels and passes its Edit and Delete
 * clicks to a VolumePresenter, which calls back through IVolumeView. SetupDatabinding links each
 * label to a property of the VolumeConfig or of its Connection and NdmpCredential objects. Editing
 * happens in a modal VolumeWizard whose result goes back to the presenter, or null when cancelled.
 * The links are removed before each rebind and on dispose.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Config.Controls;
using GaldaLor.RecoveryManager.Config.Properties;
using GaldaLor.RecoveryManager.Config.Util;
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Volume
{
	/// <summary>
	/// The primary storage page: the volume settings and the Edit and Delete buttons.
	/// </summary>
	public class VolumeView : UserControl, IVolumeView, IServiceConfigSetter, IImageGetter
	{
		protected readonly VolumePresenter Presenter;
		/// <summary>
		/// Holds the label-to-setting links of the bound VolumeConfig so they can all be removed
		/// together.
		/// </summary>
		private readonly ControlPropertySyncManager SyncManager = new ControlPropertySyncManager();

		private IContainer components;
		public Label DisplayLabel;
		private Label volumeValueLabel;
		private Label vserverValueLabel;
		private Label hostValueLabel;
		private Label userValueLabel;
		private Label ndmpHostValueLabel;
		private Label ndmpUserValueLabel;
		private Button editButton;
		private Button deleteButton;

		public VolumeView()
		{
			InitializeComponent();
			// Created after InitializeComponent, so the presenter gets a view whose controls
			// already exist.
			Presenter = new VolumePresenter(this);
		}

		public Image Image
		{
			get { return Resources.Volume; }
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
			// Write-only; the presenter owns the configuration and decides what gets bound.
			set { Presenter.Config = value; }
		}

		public void SetupDatabinding(VolumeConfig volumeConfig)
		{
			// Drops the links to any previously bound VolumeConfig before the new ones are added.
			SyncManager.Teardown();
			SyncManager.Add(ControlPropertySync.Sync(volumeValueLabel, c => c.Text, volumeConfig, o => o.Volume));
			SyncManager.Add(ControlPropertySync.Sync(vserverValueLabel, c => c.Text, volumeConfig, o => o.VfilerOrVserver));
			// The host and user rows read the nested Connection object, and the NDMP rows read
			// NdmpCredential, not VolumeConfig itself.
			SyncManager.Add(ControlPropertySync.Sync(hostValueLabel, c => c.Text, volumeConfig.Connection, o => o.Hostname));
			SyncManager.Add(ControlPropertySync.Sync(userValueLabel, c => c.Text, volumeConfig.Connection, o => o.Username));
			SyncManager.Add(ControlPropertySync.Sync(ndmpHostValueLabel, c => c.Text, volumeConfig.NdmpCredential, o => o.Hostname));
			SyncManager.Add(ControlPropertySync.Sync(ndmpUserValueLabel, c => c.Text, volumeConfig.NdmpCredential, o => o.Username));
			// Pushes the current setting values into the labels once, so they show at once.
			SyncManager.SyncControls();
		}

		public virtual VolumeConfig ShowVolumeWizard(VolumeConfig volumeConfig)
		{
			// The using block disposes the dialog after ShowDialog returns, and its VolumeConfig
			// is read inside the block, before disposal.
			using (var wizard = new VolumeWizard(volumeConfig))
			{
				// Any result other than OK, such as closing the dialog, yields null.
				return wizard.ShowDialog(this) == DialogResult.OK ? wizard.VolumeConfig : null;
			}
		}

		public virtual bool AskUserToConfirmDelete()
		{
			// Shown with this control as owner, so the box is modal to the page's form.
			var result = MessageBox.Show(this, "Delete the primary storage settings?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			return result == DialogResult.Yes;
		}

		private void editButton_Click(object sender, EventArgs e)
		{
			Presenter.Edit();
		}

		private void deleteButton_Click(object sender, EventArgs e)
		{
			Presenter.Delete();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The label links are removed along with the components.
				SyncManager.Teardown();
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private static Label NewCaptionLabel(string text)
		{
			// The right margin of 10 separates caption from value, and the bottom margin of 8
			// spaces the rows.
			return new Label { AutoSize = true, Margin = new Padding(0, 0, 10, 8), Text = text };
		}

		private static Label NewValueLabel(string name)
		{
			return new Label { AutoSize = true, Margin = new Padding(0, 0, 0, 8), Name = name };
		}

		/// <summary>
		/// The settings table fills the white panel above the button bar; each row is a caption
		/// and the value label bound to the settings.
		/// </summary>
		private void InitializeComponent()
		{
			DisplayLabel = new Label();
			volumeValueLabel = NewValueLabel("volumeValueLabel");
			vserverValueLabel = NewValueLabel("vserverValueLabel");
			hostValueLabel = NewValueLabel("hostValueLabel");
			userValueLabel = NewValueLabel("userValueLabel");
			ndmpHostValueLabel = NewValueLabel("ndmpHostValueLabel");
			ndmpUserValueLabel = NewValueLabel("ndmpUserValueLabel");
			editButton = new Button();
			deleteButton = new Button();
			var greyBorderPanel = new Panel();
			var whiteContentPanel = new Panel();
			var settingsTable = new TableLayoutPanel();
			var buttonPanel = new FlowControlEx();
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
			whiteContentPanel.Controls.Add(settingsTable);
			whiteContentPanel.Controls.Add(buttonPanel);
			whiteContentPanel.Dock = DockStyle.Fill;
			whiteContentPanel.Location = new Point(2, 2);
			whiteContentPanel.Margin = new Padding(0);
			whiteContentPanel.Name = "whiteContentPanel";
			whiteContentPanel.Padding = new Padding(10);
			whiteContentPanel.Size = new Size(531, 468);
			whiteContentPanel.TabIndex = 0;
			// 
			// settingsTable
			// 
			settingsTable.AutoScroll = true;
			settingsTable.ColumnCount = 2;
			settingsTable.ColumnStyles.Add(new ColumnStyle());
			settingsTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			settingsTable.Controls.Add(NewCaptionLabel("Volume:"), 0, 0);
			settingsTable.Controls.Add(volumeValueLabel, 1, 0);
			settingsTable.Controls.Add(NewCaptionLabel("vFiler / Vserver:"), 0, 1);
			settingsTable.Controls.Add(vserverValueLabel, 1, 1);
			settingsTable.Controls.Add(NewCaptionLabel("Controller:"), 0, 2);
			settingsTable.Controls.Add(hostValueLabel, 1, 2);
			settingsTable.Controls.Add(NewCaptionLabel("Controller Username:"), 0, 3);
			settingsTable.Controls.Add(userValueLabel, 1, 3);
			settingsTable.Controls.Add(NewCaptionLabel("NDMP Host:"), 0, 4);
			settingsTable.Controls.Add(ndmpHostValueLabel, 1, 4);
			settingsTable.Controls.Add(NewCaptionLabel("NDMP Username:"), 0, 5);
			settingsTable.Controls.Add(ndmpUserValueLabel, 1, 5);
			settingsTable.Dock = DockStyle.Fill;
			settingsTable.Location = new Point(10, 10);
			settingsTable.Margin = new Padding(0);
			settingsTable.Name = "settingsTable";
			settingsTable.RowCount = 7;
			for (int i = 0; i < 6; i++)
			{
				settingsTable.RowStyles.Add(new RowStyle());
			}
			settingsTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			settingsTable.Size = new Size(511, 411);
			settingsTable.TabIndex = 0;
			// 
			// buttonPanel
			// 
			buttonPanel.Controls.Add(editButton);
			buttonPanel.Controls.Add(deleteButton);
			buttonPanel.Dock = DockStyle.Bottom;
			buttonPanel.GradientColorStart = Color.White;
			buttonPanel.GradientColorEnd = Color.White;
			buttonPanel.Location = new Point(10, 421);
			buttonPanel.Margin = new Padding(0);
			buttonPanel.Name = "buttonPanel";
			buttonPanel.Size = new Size(511, 37);
			buttonPanel.TabIndex = 1;
			// 
			// editButton
			// 
			editButton.Name = "editButton";
			editButton.Size = new Size(90, 28);
			editButton.TabIndex = 0;
			editButton.Text = "&Edit...";
			editButton.UseVisualStyleBackColor = true;
			editButton.Click += editButton_Click;
			// 
			// deleteButton
			// 
			deleteButton.Name = "deleteButton";
			deleteButton.Size = new Size(90, 28);
			deleteButton.TabIndex = 1;
			deleteButton.Text = "&Delete";
			deleteButton.UseVisualStyleBackColor = true;
			deleteButton.Click += deleteButton_Click;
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
			DisplayLabel.Size = new Size(104, 22);
			DisplayLabel.TabIndex = 0;
			DisplayLabel.Text = "Primary Storage";
			// 
			// VolumeView
			// 
			AutoScaleDimensions = new SizeF(7f, 16f);
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = Color.Transparent;
			Controls.Add(greyBorderPanel);
			Controls.Add(DisplayLabel);
			Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
			Margin = new Padding(0);
			Name = "VolumeView";
			Padding = new Padding(10);
			Size = new Size(555, 514);
			greyBorderPanel.ResumeLayout(false);
			whiteContentPanel.ResumeLayout(false);
			settingsTable.ResumeLayout(false);
			settingsTable.PerformLayout();
			buttonPanel.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
