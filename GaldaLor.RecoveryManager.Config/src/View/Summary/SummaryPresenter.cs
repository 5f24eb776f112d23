/*
 * Passes the configuration set through its write-only Config to the summary view on ShowView, and
 * raises events asking listeners to switch to the volume, service or protection tab.
 */
using System;
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Summary
{
	public class SummaryPresenter : IServiceConfigSetter
	{
		private readonly ISummaryView View;
		private ServiceConfiguration _config;

		public SummaryPresenter(ISummaryView view)
		{
			View = view;
		}

		public ServiceConfiguration Config
		{
			private get { return _config; }
			set { _config = value; }
		}

		public void ShowView()
		{
			View.LoadSummary(Config);
		}

		/// <summary>
		/// Each event starts with an empty delegate, so raising it needs no null check.
		/// </summary>
		public event EventHandler SwitchToVolumeTab = delegate { };
		public virtual void OnSwitchToVolumeTab()
		{
			SwitchToVolumeTab(this, EventArgs.Empty);
		}

		public event EventHandler SwitchToServiceTab = delegate { };
		public virtual void OnSwitchToServiceTab()
		{
			SwitchToServiceTab(this, EventArgs.Empty);
		}

		public event EventHandler SwitchToProtectionTab = delegate { };
		public virtual void OnSwitchToProtectionTab()
		{
			SwitchToProtectionTab(this, EventArgs.Empty);
		}
	}
}
