/*
 * Starts the configuration tool as a single Windows Forms instance: it sets up log4net-backed
 * logging and logs any unhandled exception. While holding the instance lock, it loads the service
 * configuration from its default file and runs the configuration window on it. A TimeoutException
 * from taking the lock means another copy is running, which is logged and shown to the user.
 */
using System;
using System.Windows.Forms;
using GaldaLor.RecoveryManager.Config.View.Config;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Log;
using GaldaLor.RecoveryManager.Util;
using LoggingExtensions.Logging;
using LoggingExtensions.log4net;

namespace GaldaLor.RecoveryManager.Config
{
	public static class Program
	{
		const string MUTEX_GUID = "be4d5ba8-44e2-4271-9a5e-71b01d5903b6";

		[STAThread]
		public static void Main()
		{
			LoggingExtensions.Logging.Log.InitializeWith<Log4NetLog>();

			// Only logs; it does not keep the process alive.
			AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

			try
			{
				using (new SingleInstance(1000, MUTEX_GUID))
				{
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);

					var serviceConfiguration = new ServiceConfiguration(ServiceConfiguration.DEFAULT_FILENAME);
					var configView = new ConfigView(serviceConfiguration);

					typeof (Program).FullName.Log().Info("Config started");
					Application.Run(configView);
				}
			}
			catch(TimeoutException)
			{
				typeof (Program).FullName.Log().Error("NRM-CS Configuration is already running");
				MessageBox.Show("NRM-CS Configuration is already running", "Error 1030");
			}

		}

		private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
		{
			typeof(Program).FullName.Log().Fatal("Uncaught exception");
			typeof(Program).FullName.Log().Fatal(e.ExceptionObject.ToString());
		}
	}
}
