/*
 * Runs one polling pass over the recovery queue. It reads every work item and keeps those not yet
 * recovered whose lock is "none" or whose retry time has passed. The remaining items are processed
 * in parallel, up to Config.WorkerThreadCount at a time. Because several machines can share the
 * queue, each item goes through a lease protocol: re-read it, claim it by writing this machine's
 * name and a new retry time, then re-read to confirm the claim. After recovering through the
 * controller, it re-reads again to confirm the lock is still held before writing the outcome. The
 * retry time acts as the lease expiry after which another machine may take over.
 */
using System;
using System.Text;
using System.Collections.Generic;
using GaldaLor.RecoveryManager.Data.Service;
using GaldaLor.RecoveryManager.Data.Config;
using System.Linq;
using GaldaLor.RecoveryManager.Log;
using GaldaLor.RecoveryManager.DataONTAP;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace GaldaLor.RecoveryManager.Service
{
    public class RecoveryManager : IRecoveryManager
    {
        /// <summary>
        /// Shared by all parallel workers in ProcessWorkItems; every read and write for an item
        /// goes through it.
        /// </summary>
        private readonly IStorageCenterQueue Queue;
        private readonly ServiceConfiguration Config;

        public RecoveryManager(ServiceConfiguration config)
        {
            this.Config = config;
            this.Queue = new StorageCenterQueue(Config);
        }

        /// <summary>
        /// Allows a different queue implementation to be supplied.
        /// </summary>
        public RecoveryManager(ServiceConfiguration config, IStorageCenterQueue queue)
        {
            this.Config = config;
            this.Queue = queue;
        }

        public void ProcessWorkItems()
        {
            this.Log().Info("Getting work items from queue");
            var workItems = this.Queue.GetWorkItems();
            if (workItems == null)
            {
                this.Log().Error("Recovery queue inaccessible, got 0 work items");
                return;
            }
            
            var now = DateTime.UtcNow;
            // "0" in Blob.Recovered marks an unrecovered item. RetryTimestamp is a decimal string
            // of DateTime ticks, so the test compares raw ticks against UtcNow ticks. For example,
            // an item locked by "hostA" with retry ticks below now is included. Only the exact
            // text "none" counts as unlocked here. A non-numeric timestamp makes Int64.Parse throw
            // and aborts the pass.
            workItems = workItems
                .Where(item => item.Blob.Recovered.Equals("0") &&
                    (object.Equals("none", item.LockServerId) || new DateTime(Int64.Parse(item.RetryTimestamp)).Ticks < now.Ticks)
                )
                .ToList();

            if(workItems.Count == 0)
            {
                this.Log().Info("no unfinished work items, sleeping until next iteration");
                return;
            }

            this.Log().Info("Processing {0} work items", workItems.Count);

            var watch = new System.Diagnostics.Stopwatch();
            watch.Start();

            //we cannot have more than one recover going on for the same file
            var results = new ConcurrentBag<RecoveryResult>();
            // Blocks until every item finishes. Results go into a ConcurrentBag because workers
            // add to it concurrently. MaxDegreeOfParallelism -1 means no limit, and 0 is rejected
            // with ArgumentOutOfRangeException.
            Parallel.For(0, workItems.Count, new System.Threading.Tasks.ParallelOptions() { MaxDegreeOfParallelism = Config.WorkerThreadCount }, (i) =>
             {
                 // i is zero-based, so i + 1 gives a 1-based position in the log.
                 this.Log().Info("Processing work item {0} of {1}", i + 1, workItems.Count);

                 var workItem = workItems[i];

                 var watchItem = new System.Diagnostics.Stopwatch();
                 watchItem.Start();
                 var result = ProcessWorkItem(workItem);
                 results.Add(result);
                 watchItem.Stop();

                 this.Log().Info("Finished processing work item {0}; elapsed time: {1}", i + 1, watchItem.Elapsed);
             });

            watch.Stop();
            // Success and failure are taken from each RecoveryResult, so an item skipped because
            // another machine holds it counts as a failure.
            var successCount = results
                .Where(result => result.IsSuccessful)
                .Count();
            var failureCount = results
                .Where(result => !result.IsSuccessful)
                .Count();

            this.Log().Debug("Finished processing {0} work items; {1} successful; {2} failed; elapsed time: {3}; sleeping until next iteration", workItems.Count, successCount, failureCount, watch.Elapsed);
        }

        private RecoveryResult ProcessWorkItem(RecoveryQueueWorkItem workItem)
        {
            this.Log().Debug("processing work item {0}", workItem.Id);
            // Re-reads the item from the queue, because the snapshot taken in ProcessWorkItems may
            // be stale by the time this worker runs.
            var diskItem = Queue.GetWorkItem(workItem.Id);
            if (diskItem == null)
            {
                var msg = String.Format("Unable to get item {0} from queue", workItem.Id);
                this.Log().Warn(msg);
                return new RecoveryResult(false, new RecoveryError(msg));
            }
            if (diskItem.Blob.Recovered != "0")
            {
                this.Log().Info("work item {0} already recovered", diskItem.Id);
                
                return new RecoveryResult(true);
            }

            var retryTimestamp = new DateTime(Int64.Parse(diskItem.RetryTimestamp));
            var now = DateTime.UtcNow;
            // New lease expiry. For example, with a QueueRetryTimeSpan of 10 minutes, another
            // machine may take the item over 10 minutes after this claim.
            var newRetryTimestamp = now.Add(Config.QueueRetryTimeSpan);

            // Unlocked item: claim it by writing this machine's name and the new expiry. Null or
            // empty is accepted here as well as "none".
            if (String.IsNullOrEmpty(diskItem.LockServerId) || object.Equals("none", diskItem.LockServerId))
            {
                diskItem.LockServerId = System.Environment.MachineName;
                diskItem.RetryTimestamp = newRetryTimestamp.Ticks.ToString();
                var saveResult = Queue.SaveWorkItem(diskItem);
                if (!saveResult)
                {
                    this.Log().Warn("Unable to save work item {0}", workItem.Id);
                    return new RecoveryResult(false);
                }
            }
            else if (retryTimestamp < now)
            {                
                // The lease has expired, so take the item over and record when the lock was taken.
                diskItem.LockServerId = System.Environment.MachineName;
                diskItem.LockTimestamp = now.Ticks.ToString();
                diskItem.RetryTimestamp = newRetryTimestamp.Ticks.ToString();
                var saveResult = Queue.SaveWorkItem(diskItem);
                if (!saveResult)
                {
                    this.Log().Warn("Unable to save work item {0}", workItem.Id);
                    return new RecoveryResult(false);
                }
            }
            else
            {
                // A live lease held by any machine, including this one, is reported as a failure
                // without an error.
                this.Log().Debug("Work item {0} recovery in progress by {1}", diskItem.Id, diskItem.LockServerId);
                return new RecoveryResult(false);
            }

            //make sure we are the only lock on this
            diskItem = Queue.GetWorkItem(workItem.Id);
            if (diskItem == null)
            {
                var msg = String.Format("Unable to get work item {0} from queue", workItem.Id);
                this.Log().Warn(msg);
                return new RecoveryResult(false, new RecoveryError(msg));
            }
            // If another machine wrote its claim after this one, the re-read shows its name and
            // this worker backs off, since the last write to the file wins.
            if (!object.Equals(diskItem.LockServerId, System.Environment.MachineName))
            {
                var msg = String.Format("Work item {0} already locked by another system", workItem.Id);
                this.Log().Warn(msg);
                return new RecoveryResult(false, new RecoveryError(msg));
            }
            if (diskItem.Blob.Recovered != "0")
            {
                this.Log().Info("Work item {0} already recovered", diskItem.Id);
                return new RecoveryResult(true);
            }

            IRecoverable controller = null;
            try
            {
                // A controller that does not implement IRecoverable becomes null through the cast
                // and is treated as a failure.
                controller = ControllerUtil.GetController(Config.VolumeConfig.Connection) as IRecoverable;
                if (controller == null)
                {
                    this.Log().Error("Controller is null");
                    return new RecoveryResult(false);
                }
            }
            catch (Exception)
            {
                // The exception itself is not logged, only this message.
                this.Log().Error("Unable to connect to controller");
                return new RecoveryResult(false);
            }

            //now recover and save
            var recoverResult = controller.RecoverFile(Config, diskItem);
            //before we save, check to make sure we havent been locked by someone else in the meanwhile
            diskItem = Queue.GetWorkItem(workItem.Id);
            // Recovery can outlast the lease, so ownership and state are checked again before the
            // outcome is written.
            if (diskItem == null)
            {
                var msg = String.Format("Unable to get work item {0} from queue", workItem.Id);
                this.Log().Warn(msg);
                return new RecoveryResult(false, new RecoveryError(msg));
            }
            if (!object.Equals(diskItem.LockServerId, System.Environment.MachineName))
            {
                var msg = String.Format("Work item {0} already locked by another system", workItem.Id);
                this.Log().Warn(msg);
                return new RecoveryResult(false, new RecoveryError(msg));
            }
            //if recovered then we timed out - can happen, just move along
            if (diskItem.Blob.Recovered != "0")
            {
                this.Log().Info("Work item {0} already recovered", diskItem.Id);
                return new RecoveryResult(true);
            }
            
            // Maps the controller's outcome onto the stored item; on failure, Reason holds every
            // error message joined as "message; ".
            if (recoverResult.IsSuccessful)
            {
                this.Log().Debug("Work item {0} recovery SUCCESS", diskItem.Id);
                diskItem.Blob.Recovered = DataBlob.RESTORE_SUCCESS;
                diskItem.Blob.Reason = "Success";
            }
            else
            {
                this.Log().Debug("Work item {0} recovery FAILURE", diskItem.Id);
                diskItem.Blob.Recovered = DataBlob.RESTORE_FAILURE;
                var sb = new StringBuilder();
                foreach (var err in recoverResult.Errors)
                {
                    sb.AppendFormat("{0}; ", err.Message);
                }
                diskItem.Blob.Reason = sb.ToString();            
            }
            this.Log().Info("work item {0} processed with code: {1} reason: {2}", diskItem.Id, diskItem.Blob.Recovered, diskItem.Blob.Reason);
            // Writes the outcome, which also keeps this machine's lock in place so the item is not
            // picked up again.
            var result = Queue.SaveWorkItem(diskItem);
            if (!result)
            {
                this.Log().Warn("Unable to save work item {0}", workItem.Id);
                return new RecoveryResult(false);
            }

            // Returns the controller's result, so success counting reflects the recovery itself
            // and not the save.
            return recoverResult;
        }
    }
}
