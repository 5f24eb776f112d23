/*
 * Process entry point. It wires logging to log4net, registers a logger for unhandled exceptions,
 * and takes a single-instance guard keyed by MUTEX_GUID. It then builds one RecoveryService from
 * the default configuration file name. When started by the service control manager it hands over
 * to ServiceBase.Run. From an interactive session it instead drives OnStart and OnStop itself,
 * waiting on a key press in between.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Reflection;
using System.Security.Principal;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Log;
using LoggingExtensions.log4net;
using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.Service
{
    public static class Program
    {
        private const string MUTEX_GUID = @"b53a6cd1-6d92-4a77-b11e-808bfe13ab09";

        /// <summary>
        /// The main entry point
        /// </summary>
        public static void Main()
        {
            // Runs before anything else so that every later Log() call, including those in the
            // exception handler, has a backend.
            LoggingExtensions.Logging.Log.InitializeWith<Log4NetLog>();
            // The handler only logs; it does not stop the process from terminating.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            try
            {
                //single instance check
                using (var singleInstance = new SingleInstance(1000, MUTEX_GUID))
                {
                    // The filename constructor is the one that sets up the configuration file
                    // watcher, and configuration is loaded when the service starts.
                    var recoveryService = new RecoveryService(GaldaLor.RecoveryManager.Data.Config.ServiceConfiguration.DEFAULT_FILENAME);
                    var servicesToRun = new ServiceBase[] { recoveryService };

                    // True when launched from a console or desktop session rather than by the
                    // service control manager.
                    if (Environment.UserInteractive)
                    {
                        RunInteractive(servicesToRun);
                    }
                    else
                    {
                        ServiceBase.Run(servicesToRun);
                    }
                }
            }
            catch (System.TimeoutException)
            {
                // Any TimeoutException from inside the try block, including one raised while the
                // services run, ends up here and is only logged as "already running".
                typeof(Program).FullName.Log().Error("NRM-CS Recovery Service is already running");
            }
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            typeof(Program).FullName.Log().Fatal("Uncaught exception");
            typeof(Program).FullName.Log().Fatal(e.ExceptionObject.ToString());
        }

        /// <summary>
        /// This method starts the service in console debug mode in which the service doesnt
        /// really register with the services manager
        /// </summary>
        /// <param name="servicesToRun"></param>
        public static void RunInteractive(ServiceBase[] servicesToRun)
        {
            typeof(Program).FullName.Log().Info("Services running in interactive mode.");
            // OnStart is protected, so it is found with NonPublic. Invoking it on a service
            // instance still dispatches to that service's override.
            MethodInfo onStartMethod = typeof(ServiceBase).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic);

            foreach (ServiceBase service in servicesToRun)
            {
                typeof(Program).FullName.Log().Info("Starting {0}...", service.ServiceName);
                // Passes an empty argument array, matching OnStart(string[]).
                onStartMethod.Invoke(service, new object[] { new string[] { } });
                typeof(Program).FullName.Log().Info("Started");
            }

            typeof(Program).Log().Info("Press any key to stop the services and end the process...");
            // Blocks the main thread; the services keep working on their own threads until a key
            // is pressed.
            Console.ReadKey();

            // Same reflection approach as OnStart, used to reach the protected OnStop.
            MethodInfo onStopMethod = typeof(ServiceBase).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (ServiceBase service in servicesToRun)
            {
                typeof(Program).FullName.Log().Info("Stopping {0}...", service.ServiceName);
                // OnStop takes no parameters, so null is passed as the argument list.
                onStopMethod.Invoke(service, null);
                typeof(Program).FullName.Log().Info("Stopped");
            }

            typeof(Program).FullName.Log().Info("All services stopped.");
            Thread.Sleep(2000);
        }
    }
}
