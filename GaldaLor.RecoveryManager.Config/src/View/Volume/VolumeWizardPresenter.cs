/*
 * Drives the volume wizard on a working copy of a VolumeConfig, keeping a second copy to detect
 * changes on close. Each Next validates the visible controls, connects to the storage controller
 * from the entered connection, and loads what the following tab needs before advancing. Any
 * failure shows an error and leaves the wizard on the current tab.
 */
using System;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.DataONTAP;
using GaldaLor.RecoveryManager.DataONTAP.Exceptions;
using GaldaLor.RecoveryManager.Log;

namespace GaldaLor.RecoveryManager.Config.View.Volume
{
	public class VolumeWizardPresenter
	{
		public VolumeConfig VolumeConfig { get; private set; }
		private readonly VolumeConfig VolumeConfigOriginal;
		private readonly IVolumeWizard View;

		public VolumeWizardPresenter(IVolumeWizard view, VolumeConfig volumeConfig)
		{
			View = view;
			VolumeConfigOriginal = volumeConfig.Clone();
			VolumeConfig = volumeConfig.Clone();

			View.SetButtonStates();
			View.SetupDatabinding(VolumeConfig);
		}

		public void Back()
		{
			View.Back();
			View.SetButtonStates();
		}

		public void Next()
		{
			var valid = View.ValidateChildren(ValidationConstraints.Visible);
			if(!valid)
				return;

			//If connection fails do not continue
			var controller = GetController();
			if (null == controller)
				return;

			// Login fills the volume list; Volume loads NDMP addresses and usernames for the
			// chosen volume and vfiler or vserver; NDMP checks the NDMP connection.
			if(View.GetCurrentTab() == VolumeWizardTabs.Login)
			{
				View.Volumes = controller.GetVolumes();
			}
			else if (View.GetCurrentTab() == VolumeWizardTabs.Volume)
			{
				var ndmpAddresses = controller.GetNDMPAddresses(VolumeConfig.Volume, VolumeConfig.VfilerOrVserver);
				var ndmpUsernames = controller.GetNDMPUsernames(VolumeConfig.Volume, VolumeConfig.VfilerOrVserver);
				
				View.NDMPAddresses = ndmpAddresses;
				View.NDMPUsernames = ndmpUsernames;
			}
			else if (View.GetCurrentTab() == VolumeWizardTabs.NDMP)
			{
				var ndmpConnectionOk = NDMPUtil.ValidateConnection(VolumeConfig.NdmpCredential);
				if (!ndmpConnectionOk)
				{
					View.ShowUserError(1012, "NDMP connection failed, verify credentials and try again.");
					return;
				}
			}

			View.Next();
			View.SetButtonStates();
		}

		private IController GetController()
		{
			IController controller;

			// Known connection errors show their own code and message; anything else is logged in
			// full and shown as error 1000.
			try
			{
				controller = ControllerUtil.GetController(VolumeConfig.Connection);
			}
			catch (AuthException e)
			{
				this.Log().Warn(e.Message);
				View.ShowUserError(e.ErrorCode, e.Message);
				return null;
			}
			catch (ConnectionException e)
			{
				this.Log().Warn(e.Message);
				View.ShowUserError(e.ErrorCode, e.Message);
				return null;
			}
			catch (ConnectionTimeoutException e)
			{
				this.Log().Warn(e.Message);
				View.ShowUserError(e.ErrorCode, e.Message);
				return null;
			}
			catch (Exception e)
			{
				this.Log().Error(e.ToString());
				View.ShowUserError(1000, "An unexpected error occured, try again");
				return null;
			}

			// A null controller without an exception is reported as error 1004.
			if (null == controller)
			{
				View.ShowUserError(1004, "Error connecting to controller.");
				return null;
			}

			return controller;
		}

		public bool ClosingAskUserToCancel()
		{
			if (VolumeConfig.Equals(VolumeConfigOriginal))
				return false;

			var dialogResult = View.AskToSaveChanges();
			View.DialogResult = dialogResult;

			// Returns false with no prompt when nothing changed; otherwise true only when the user
			// answers No.
			return dialogResult == DialogResult.No;
		}
	}
}
