/*
 * Connects the service settings view to a ServiceConfiguration. Setting Config binds it to the
 * view, and Edit, CreateQueue and DeleteQueue all read it, so it must be set first. Each of those
 * actions ends by calling ShowView, which refreshes the recovery queue status and the Windows
 * service status on background tasks.
 */
using System;
using System.Threading.Tasks;
using System.ServiceProcess;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Service;
using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.Config.View.Service
{
    public class ServicePresenter : IServiceConfigSetter
    {
        private readonly IServiceView View;
        /// <summary>
        /// Hold the latest detection tasks so ShowView can skip starting a check while one is still
        /// running.
        /// </summary>
        private Task QueueDetectTask, ServiceDetectTask;

        private ServiceConfiguration _config;

        public ServicePresenter(IServiceView view)
        {
            View = view;
        }

        public ServiceConfiguration Config
        {
            private get { return _config; }
            set
            {
                _config = value;
                View.SetupDatabinding(Config);
            }
        }

        public void Edit()
        {
            var config = View.ShowServiceWizard(Config);
            if (config == null) return;

            // Fields are copied onto the existing Config rather than replacing it, so the setter's
            // databinding does not run again. The result is saved before the view refreshes.
            Config.ServicePollTime = config.ServicePollTime;
            Config.StorageCenterUrl = config.StorageCenterUrl;
            Config.QueueRetryTimeSpan = config.QueueRetryTimeSpan;
            Config.WorkerThreadCount = config.WorkerThreadCount;

            Config.NdmpTimeout = config.NdmpTimeout;
            Config.NdmpRetryCount = config.NdmpRetryCount;
            Config.Save();

            ShowView();
        }

        public void CreateQueue()
        {
            // A new queue object is built from the current Config on each call, so settings saved
            // by Edit apply to the next call.
            var queue = new StorageCenterQueue(Config);
            var isSuccess = queue.CreateRecoveryQueue();
            if (isSuccess)
            {
                View.ShowUserMessage("Recovery queue created successfully.", "Success");    
            }
            else
            {
                View.ShowUserError(1005, "Unable to create recovery queue");   
            }

            ShowView();
        }

        public void DeleteQueue()
        {
            // Nothing is deleted unless the user confirms.
            var isYes = View.AskUserToConfirmDelete();
            if (!isYes) return;

            var queue = new StorageCenterQueue(Config);
            var isSuccess = queue.DeleteRecoveryQueue();

            if (isSuccess)
            {
                View.ShowUserMessage("Recovery queue deleted successfully.", "Success");    
            }
            else
            {
                View.ShowUserError(1006, "Unable to delete recovery queue");   
            }

            ShowView();
        }

        public void ShowView()
        {
            if (QueueDetectTask != null && !QueueDetectTask.IsCompleted) return;
            QueueDetectTask = Task.Factory.StartNew(() =>
                             {
                                 // The status is cleared to null while detection runs, then set to
                                 // the detected result.
                                 View.SetQueueStatus(null);

                                 var queue = new StorageCenterQueue(Config);
                                 var available = queue.DetectRecoveryQueue();
                                 View.SetQueueStatus(available);
                             });

            if (ServiceDetectTask != null && !ServiceDetectTask.IsCompleted) return;
            ServiceDetectTask = Task.Factory.StartNew(() =>
                                {
                                    // Detecting is shown first, then replaced with Running,
                                    // NotRunning or NotDetected.
                                    View.SetServiceStatus(ServiceStatusType.Detecting);
                                    try
                                    {
                                        // The Windows service is looked up by the name it runs as; any
                                        // failure, such as the service not being installed, is
                                        // reported as NotDetected.
                                        using (var service = new ServiceController(RecoveryService.SERVICE_NAME))
                                        {
                                            if (service.Status == ServiceControllerStatus.Running)
                                                View.SetServiceStatus(ServiceStatusType.Running);
                                            else
                                                View.SetServiceStatus(ServiceStatusType.NotRunning);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        View.SetServiceStatus(ServiceStatusType.NotDetected);
                                    }
                                });
        }
    }
}
