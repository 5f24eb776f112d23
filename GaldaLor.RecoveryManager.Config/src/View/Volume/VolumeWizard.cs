/*
 * Adds a Volume page to the shared controller wizard, between its Login and NDMP pages, where the
 * user picks the primary volume from a list. A VolumeWizardPresenter drives the paging and fills
 * Volumes. This class maps tab positions to VolumeWizardTabs and binds the list selection to the
 * VolumeConfig's Volume and VfilerOrVserver pair. SetupDatabinding must run before Volumes is set,
 * since that setter resyncs the selection through VolumeSync.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Config.Controls;
using GaldaLor.RecoveryManager.Config.Util;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.DataONTAP;

namespace GaldaLor.RecoveryManager.Config.View.Volume
{
	/// <summary>
	/// The primary storage wizard: the Volume page between the shared Login and NDMP pages.
	/// </summary>
	public class VolumeWizard : ControllerWizard, IVolumeWizard
	{
		/// <summary>
		/// Indexed by tab position, so this order must match the tab order; the Volume page is
		/// inserted at index 1.
		/// </summary>
		private static readonly VolumeWizardTabs[] Tabs = { VolumeWizardTabs.Login, VolumeWizardTabs.Volume, VolumeWizardTabs.NDMP };

		protected readonly VolumeWizardPresenter Presenter;
		private ControlPropertySync VolumeSync;

		private ListViewEx volumeListView;

		public VolumeWizard(VolumeConfig volumeConfig)
			: base("Enter the login of the controller that holds the primary volume.")
		{
			InitializeComponent();
			Presenter = new VolumeWizardPresenter(this, volumeConfig);
		}

		/// <summary>
		/// The edited copy; the caller's settings are untouched until it copies these values.
		/// </summary>
		public VolumeConfig VolumeConfig
		{
			get { return Presenter.VolumeConfig; }
		}

		public IList<IVolume> Volumes
		{
			set
			{
				volumeListView.Items.Clear();
				// A null list just empties the view.
				foreach (var volume in value ?? new List<IVolume>())
				{
					volumeListView.Items.Add(new ListViewItem(new[] { volume.Name, volume.VfilerOrVserver }) { Tag = volume });
				}
				// Reselects the stored volume among the new items.
				VolumeSync.SyncControl();
			}
		}

		public void SetupDatabinding(VolumeConfig volumeConfig)
		{
			// The volume list holds what the controller offers; picking an entry writes it to the
			// settings, and a stored value selects its entry once listed.
			VolumeSync = ControlPropertySync.Sync(volumeListView, c => c.SelectedIndex, volumeConfig, o => o.Volume);
			VolumeSync.ControlSetter = () =>
			{
				foreach (ListViewItem item in volumeListView.Items)
				{
					var volume = (IVolume)item.Tag;
					// A null VfilerOrVserver on a volume matches an empty stored value. Name and
					// vFiler/Vserver must both match, so a same-named volume on another vserver
					// stays unselected.
					item.Selected = volume.Name == volumeConfig.Volume && (volume.VfilerOrVserver ?? string.Empty) == volumeConfig.VfilerOrVserver;
				}
			};
			VolumeSync.INotifyPropertySetter = () =>
			{
				var volume = volumeListView.SelectedObject as IVolume;
				// With nothing selected the settings are left unchanged.
				if (volume == null)
					return;
				volumeConfig.Volume = volume.Name;
				volumeConfig.VfilerOrVserver = volume.VfilerOrVserver ?? string.Empty;
			};
			SetupDatabinding(volumeConfig, VolumeSync);
		}

		public VolumeWizardTabs GetCurrentTab()
		{
			// Throws if the tab index falls outside the three entries of Tabs.
			return Tabs[tabControl.SelectedIndex];
		}

		protected override void PresenterBack()
		{
			Presenter.Back();
		}

		protected override void PresenterNext()
		{
			Presenter.Next();
		}

		protected override bool PresenterClosingAskUserToCancel()
		{
			return Presenter.ClosingAskUserToCancel();
		}

		private void InitializeComponent()
		{
			volumeListView = new ListViewEx();
			var volumeTabPage = new TabPage();
			var volumeTable = NewPageTable("Select the primary volume.");
			tabControl.SuspendLayout();
			SuspendLayout();
			// 
			// volumeTabPage
			// 
			volumeTabPage.BackColor = Color.White;
			volumeTabPage.Controls.Add(volumeTable);
			volumeTabPage.Name = "volumeTabPage";
			volumeTabPage.Text = "Volume";
			volumeListView.Columns.Add("Volume", 180);
			volumeListView.Columns.Add("vFiler / Vserver", 180);
			volumeListView.FullRowSelect = true;
			volumeListView.HideSelection = false;
			volumeListView.MultiSelect = false;
			volumeListView.Name = "volumeListView";
			volumeListView.Size = new Size(440, 180);
			volumeListView.View = System.Windows.Forms.View.Details;
			AddField(volumeTable, "Volume:", volumeListView);
			volumeListView.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
			tabControl.TabPages.Insert(1, volumeTabPage);
			// 
			// VolumeWizard
			// 
			Name = "VolumeWizard";
			Text = "Primary Storage Wizard";
			tabControl.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
