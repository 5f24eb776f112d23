/*
 * Recovers a file onto a primary storage volume by trying, in turn, an existing-file check, a
 * snapshot of the volume itself, and then each configured snap configuration, while subclasses
 * supply the storage-specific steps. RecoverFile drives this sequence and copies the NDMP retry
 * count and timeout from the configuration into instance state just before the snap-configuration
 * attempts, where subclasses can call NdmpCopy. NdmpCopy starts an NDMP copy into a temporary
 * directory named per machine and thread, polls it once a second until it stops being active or
 * times out, and retries up to the configured count. On success it renames the copied file into
 * place; failures it detects come back as an unsuccessful RecoveryResult with a message.
 */
using System;
using System.Net;
using System.Linq;
using System.Diagnostics;
using GaldaLor.RecoveryManager.Data.Service;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Util;
using GaldaLor.RecoveryManager.Log;
using System.Management.Automation;
using DataONTAP.Proxy;
using DataONTAP.PowerShell.SDK.Cmdlets;
using DataONTAP.PowerShell.SDK.Cmdlets.Ndmp;
using DataONTAP.PowerShell.SDK.Cmdlets.Ndmp.Message.Connect;
using System.Threading;

namespace GaldaLor.RecoveryManager.DataONTAP
{
    /// <summary>
    /// Subclasses implement the volume checks, file operations and the two recovery attempts, and
    /// RecoverFile calls them in a fixed order.
    /// </summary>
    public abstract class ControllerBase
    {
        /// <summary>
        /// Every call goes through the single shared proxy instance rather than a per-controller
        /// one.
        /// </summary>
        protected Proxy ontapProxy { get { return ProxySingleton.Instance; } }
        /// <summary>
        /// Holds 0 until RecoverFile assigns it, so an NdmpCopy run before that point makes exactly
        /// one attempt.
        /// </summary>
        private int NdmpRetryCount { get; set; }
        /// <summary>
        /// Holds a zero TimeSpan until RecoverFile assigns it; with zero the polling loop never
        /// runs and only the state seen at start is judged.
        /// </summary>
        private TimeSpan NdmpTimeout { get; set; }

        protected abstract bool IsVolumeOnline(VolumeConfig volumeConfig);
        protected abstract RecoveryResult RecoverFileFromSnapshot(VolumeConfig volumeConfig, RecoveryQueueWorkItem item);
        protected abstract RecoveryResult RecoverFileFromSnapConfig(VolumeConfig volumeConfig, SnapConfig snapConfig, RecoveryQueueWorkItem item);
        protected abstract bool FileExists(string path, string vserver);
        protected abstract void RenameFile(string sourceFilename, string destFilename, string vserver);

        protected static string GetVolumeFullPath(string volume, string sourcepath)
        {
            // Joins "vol", the volume name and the source path in that order to form the path on
            // the primary volume.
            return PathUtil.PathCombine("vol", volume, sourcepath);
        }

        protected static string GetSnapshotFullPath(string volume, string snapshot, string sourcepath)
        {
            // Same layout as the volume path, with ".snapshot" and the snapshot name inserted
            // between the volume and the source path.
            return PathUtil.PathCombine("vol", volume, ".snapshot", snapshot, sourcepath);
        }

        public RecoveryResult RecoverFile(ServiceConfiguration config, RecoveryQueueWorkItem item)
        {
            // An offline volume fails at once, before any existence check or copy is tried.
            if (!IsVolumeOnline(config.VolumeConfig))
            {
                string msg = string.Format("Primary Storage Volume {0} on Vserver {1} is offline",
                    config.VolumeConfig.Volume,
                    config.VolumeConfig.VfilerOrVserver);
                this.Log().Error(msg);
                return new RecoveryResult(false, new RecoveryError(msg));
            }
            string destPath = GetVolumeFullPath(config.VolumeConfig.Volume, item.DestFilePath);
            // first check if the file already exists...could be a parallel recovery in progress or bad caller
            if (FileExists(destPath, config.VolumeConfig.VfilerOrVserver))
            {
                // A file already at the destination counts as recovered, so nothing is overwritten
                // and no copy starts.
                return new RecoveryResult(true);    // return success
            }
            // try to recover from snapshot of primary volume
            RecoveryResult final = RecoverFileFromSnapshot(config.VolumeConfig, item);
            if (final.IsSuccessful)
            {
                // A successful snapshot recovery skips the snap configurations and leaves the NDMP
                // settings untouched.
                return final;
            }
            NdmpRetryCount = config.NdmpRetryCount;
            NdmpTimeout = config.NdmpTimeout;
            // try to recover from snapconfigs
            foreach (SnapConfig snapConfig in config.SnapConfigs)
            {
                RecoveryResult result = RecoverFileFromSnapConfig(config.VolumeConfig, snapConfig, item);
                // final begins as the failed snapshot result and absorbs each snap-configuration
                // result; with no snap configurations, the snapshot failure is returned as is.
                final.Combine(result);
                if (final.IsSuccessful)
                {
                    break;
                }
            }
            return final;
        }

        protected RecoveryResult NdmpCopy(
            ControllerConnection ndmpSourceCredentials,
            string ndmpSourcePath,
            ControllerConnection ndmpDestCredentials,
            string ndmpDestDirectory,
            string renameSourcePath,
            string renameDestPath,
            string destVserver)
        {
            // Credentials are built outside the try block, so any exception here reaches the
            // caller instead of becoming a RecoveryResult.
            PSCredential sourceCreds = ControllerUtil.BuildCredentials(ndmpSourceCredentials.Username, ndmpSourceCredentials.Password);
            PSCredential destCreds = ControllerUtil.BuildCredentials(ndmpDestCredentials.Username, ndmpDestCredentials.Password);
            // A host name that cannot be resolved ends the copy before NDMP starts.
            IPAddress sourceIp = HostUtil.GetIPAddress(ndmpSourceCredentials.Hostname);
            if (sourceIp == null)
            {
                string msg = string.Format("Could not get ip address for {0}",ndmpSourceCredentials.Hostname);
                this.Log().Error(msg);
                return new RecoveryResult(false, new RecoveryError(msg));
            }
            IPAddress destIp = HostUtil.GetIPAddress(ndmpDestCredentials.Hostname);
            if (destIp == null)
            {
                string msg = string.Format("Could not get ip address for {0}", ndmpDestCredentials.Hostname);
                this.Log().Error(msg);
                return new RecoveryResult(false, new RecoveryError(msg));
            }

            string renameSourceFilename = PathUtil.GetFilename(renameSourcePath);
            // For example, machine "HOST" on managed thread 12 gives "HOST-12", which keeps
            // concurrent copies in separate temporary directories.
            string machineThread = string.Format("{0}-{1}", System.Environment.MachineName, Thread.CurrentThread.ManagedThreadId);
            string tempPath = PathUtil.PathCombine(ndmpDestDirectory, "NRM-CS-temp", machineThread);
            string renameCurrentPath = PathUtil.GetDirectory(renameSourcePath);
            // For renameSourcePath "dir/file.txt" this gives dir, then NRM-CS-temp, then HOST-12,
            // then file.txt, the place the copied file is expected to land before the rename.
            renameCurrentPath = PathUtil.PathCombine(renameCurrentPath, "NRM-CS-temp", machineThread, renameSourceFilename);
            int retryCount = 0;
            try
            {
                // The loop ends only through a return; continue begins a new NDMP copy with a
                // fresh timer.
                while (true)
                {
                    this.Log().Debug("NDMP transfer starting");
                    Stopwatch timer = new Stopwatch();
                    timer.Start();
                    // The using block disposes each attempt's copy object, including when continue
                    // jumps to the next try.
                    using (var ndmpCopy = ontapProxy.NaNdmpCopy
                        .Start_Level(sourceIp, ndmpSourcePath, destIp, tempPath, sourceCreds, destCreds,
                        NdmpMessageAuthType.CramMd5, NdmpMessageAuthType.CramMd5)
                        .FirstOrDefault())
                    {
                        if (ndmpCopy == null)
                        {
                            this.Log().Error("NDMP copy object is null");
                            return new RecoveryResult(false, new RecoveryError("NDMP copy object is null"));
                        }
                        this.Log().Debug("NDMP transfer started; elapsed time {0}", timer.Elapsed);
                        // Refresh after each one-second sleep updates State; polling stops when
                        // the copy leaves Active or the timeout passes.
                        while (ndmpCopy.State == NdmpCopyState.Active && timer.Elapsed < NdmpTimeout)
                        {
                            this.Log().Debug("NDMP state: {0}; elapsed time: {1}; RestoreState: {2}; RestoreBytesProcessed: {3}", 
                                ndmpCopy.State, timer.Elapsed, ndmpCopy.RestoreState, ndmpCopy.RestoreBytesProcessed);
                            System.Threading.Thread.Sleep(1000);
                            ndmpCopy.Refresh();
                        }
                        timer.Stop();
                        this.Log().Debug("NDMP transfer finished; state: {0}; elapsed time: {1}; RestoreState: {2}; RestoreBytesProcessed: {3}", 
                            ndmpCopy.State, timer.Elapsed, ndmpCopy.RestoreState, ndmpCopy.RestoreBytesProcessed);
                        // Idle after polling is treated as a finished copy, so the file is moved
                        // out of the temporary directory.
                        if (ndmpCopy.State == NdmpCopyState.Idle)
                        {
                            this.Log().Debug("NDMP copy successful");
                            // successful...rename
                            RenameFile(renameCurrentPath, renameDestPath, destVserver);
                            return new RecoveryResult(true);
                        }
                        else
                        {
                            // not successful; check for timeout and retry
                            if (timer.Elapsed >= NdmpTimeout)
                            {
                                this.Log().Warn("NDMP copy timed out");
                            }
                            // With NdmpRetryCount 2, retryCount goes 0→1→2, giving at most three
                            // attempts in all.
                            if (retryCount < NdmpRetryCount)
                            {
                                retryCount++;
                                this.Log().Info("NDMP copy retrying {0} of {1} times", retryCount, NdmpRetryCount);
                                continue;
                            }
                            string msg = string.Format("NDMP copy failed; NdmpCopyState: {0}; RestoreHaltReason: {1}", ndmpCopy.State, ndmpCopy.RestoreHaltReason.ToString());
                            this.Log().Error(msg);
                            return new RecoveryResult(false, new RecoveryError(msg));
                        }
                    }
                }
            }
            catch (ProxyCmdletException e)
            {
                string msg = string.Format("ProxyCmdletException occured during NDMP transfer: {0}", e);
                this.Log().Error(msg);
                this.Log().Error("Verbose messages:");
                // The proxy's verbose output is logged line by line after the exception text.
                foreach (var verboseMsg in e.Verbose)
                {
                    this.Log().Error(verboseMsg.Message);
                }
                return new RecoveryResult(false, new RecoveryError(msg, e));
            }
            catch (Exception e)
            {
                // Also catches failures from RenameFile and the proxy, turning them into an
                // unsuccessful result.
                string msg = string.Format("Exception occured during NDMP transfer: {0}", e);
                this.Log().Error(msg);
                return new RecoveryResult(false, new RecoveryError(msg, e));
            }
        }
    }
}
