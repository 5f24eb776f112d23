/*
 * Edits or deletes the single volume entry of the service configuration, saving the whole
 * configuration after each change. Setting Config binds the view to its VolumeConfig, so it must
 * be set before Edit or Delete.
 */
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Volume
{
	public class VolumePresenter : IServiceConfigSetter
	{
		private readonly IVolumeView View;
		private ServiceConfiguration _config;

		public VolumePresenter(IVolumeView view)
		{
			View = view;
		}

		public void Edit()
		{
			// A null result means the wizard was not accepted; otherwise its values are copied
			// field by field into the existing VolumeConfig objects the view is bound to.
			var volume = View.ShowVolumeWizard(Config.VolumeConfig);
			if(null == volume)
				return;

			Config.VolumeConfig.Volume = volume.Volume;
			Config.VolumeConfig.VfilerOrVserver = volume.VfilerOrVserver;
			Config.VolumeConfig.Connection.Hostname = volume.Connection.Hostname;
			Config.VolumeConfig.Connection.VfilerOrVserver = volume.Connection.VfilerOrVserver;
			Config.VolumeConfig.Connection.Username = volume.Connection.Username;
			Config.VolumeConfig.Connection.Password = volume.Connection.Password;
			Config.VolumeConfig.NdmpCredential.Hostname = volume.NdmpCredential.Hostname;
			Config.VolumeConfig.NdmpCredential.Username = volume.NdmpCredential.Username;
			Config.VolumeConfig.NdmpCredential.Password = volume.NdmpCredential.Password;

			Config.Save();
		}

		public void Delete()
		{
			var delete = View.AskUserToConfirmDelete();
			if (!delete)
				return;

			Config.VolumeConfig.Clear();
			Config.Save();
		}

		public ServiceConfiguration Config
		{
			private get { return _config; }
			set
			{
				_config = value;
				View.SetupDatabinding(Config.VolumeConfig);
			}
		}
	}
}
