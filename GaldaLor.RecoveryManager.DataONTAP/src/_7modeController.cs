/*
 * Implements recovery, snapshot, volume and replication queries for one Data ONTAP 7-Mode
 * controller by sending API calls through ontapProxy. Restores come in through
 * RecoverFileFromSnapshot, which restores a file in place from the newest snapshot that holds it,
 * and through RecoverFileFromSnapConfig, which finds the file in a SnapMirror or SnapVault
 * destination and copies it back over NDMP. Destination-side work runs on a second
 * _7modeController built from the replication connection. Each restore step is written to the
 * controller's EMS log as well as the local log. Failures are turned into false, null or a failed
 * RecoveryResult rather than thrown, except where noted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using DataONTAP.Proxy;
using GaldaLor.Ontapi.Filer;
using GaldaLor.RecoveryManager.Log;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Data.Service;
using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.DataONTAP
{
    public sealed class _7modeController : ControllerBase, IRecoverable, IController, ISnapshot
    {
        /// <summary>
        /// Connection to the 7-Mode controller; every proxy call in this class is sent through it.
        /// </summary>
        private readonly NaController _controller;
        /// <summary>
        /// Builds ControllerInfo once, on first read of the ControllerInfo property, so
        /// constructing the controller makes no API calls.
        /// </summary>
        private readonly Lazy<ControllerInfo> _lazyControllerInfo;
        /// <summary>
        /// Static, so snapshot file restores are serialized across every _7modeController instance
        /// in the process, not only per controller.
        /// </summary>
        private static readonly object SyncSnapRestore = new object();

        internal _7modeController(NaController controller)
        {
            _controller = controller;
            _lazyControllerInfo = new Lazy<ControllerInfo>(GetControllerInfo);
        }

        /// <summary>
        /// Fills the connection fields first, so a controller whose system-info query fails still
        /// yields address, port, protocol, version and connection type, with the system fields left
        /// unset.
        /// </summary>
        private ControllerInfo GetControllerInfo()
        {
            var controllerInfo = new ControllerInfo
                {
                    IpAddress = _controller.Address.ToString(),
                    Port = _controller.Port,
                    Protocol = _controller.Protocol.ToString(),
                    Version = _controller.Version,
                    ConnectionType = _controller.GetConnectionType().ToString()
                };

            global::DataONTAP.Types.System.SystemInfo systemInfo = null;
            try
            {
                // Only the first returned record is used; an empty result leaves systemInfo null
                // and skips the copy below.
                systemInfo = ontapProxy.NaSystemInfo.Get(_controller).FirstOrDefault();
            }
            catch (Exception)
            {
                this.Log().Warn("Error getting configuration info");
            }
            if (systemInfo != null)
            {
                controllerInfo.SystemName = systemInfo.SystemName;
                controllerInfo.BoardType = systemInfo.BoardType;
                controllerInfo.SerialNumber = systemInfo.SystemSerialNumber;
                controllerInfo.SystemId = systemInfo.SystemId;
                controllerInfo.SystemModel = systemInfo.SystemModel;
                controllerInfo.Type = systemInfo.SystemMachineType;
            }

            return controllerInfo;
        }

        public ControllerInfo ControllerInfo
        {
            // A failure inside GetControllerInfo is caught there, so reading this returns a
            // partial object instead of throwing.
            get { return _lazyControllerInfo.Value; }
        }

        public IList<IPAddress> GetNDMPAddresses(string volumeName = null, string vserver = null)
        {
            // The volume and vserver arguments are not used; 7-Mode answers NDMP on the
            // controller's own management address, so the list always has exactly that one entry.
            return new List<IPAddress> { _controller.Address };
        }

        public IList<string> GetNDMPUsernames(string volumeName = null, string vserver = null)
        {
            // Keeps each role holding a capability named "*", "login-*" or "login-ndmp". A role
            // with several matching capabilities appears once per match.
            var roles = ((ontapProxy.NaRole.Get(null, _controller))
                             .SelectMany(r => r.AllowedCapabilities, (r, c) => new { r, c })
                             .Where(a => a.c.Name == "*" || a.c.Name == "login-*" || a.c.Name == "login-ndmp")
                             .Select(a => a.r)
                             .ToList());
            // Keeps each group holding one of those roles; the join yields one entry per matching
            // role pair, so a group can repeat.
            var groups = ((ontapProxy.NaGroup.Get(null, _controller))
                              .SelectMany(g => g.UseradminRoles, (g, r) => new { g, r })
                              .Join(roles, a => a.r.Name, r2 => r2.Name, (a, r2) => a.g)
                              .ToList());
            // Keeps each user in one of those groups, sorted by name. Nothing removes repeats, so
            // a user reached through two matches is listed twice.
            var users = ((ontapProxy.NaUser.Get_user(null, _controller))
                             .SelectMany(u => u.UseradminGroups, (u, g) => new { u, g })
                             .Join(groups, a => a.g.Name, g2 => g2.Name, (a, g2) => new { u = a.u, g = g2 })
                             .OrderBy(a => a.u.Name)
                             .Select(a => a.u.Name)
                             .ToList());
            // root can always login even if the roles/users/groups are wrong
            if (!users.Contains("root"))
            {
                // Put at index 0, ahead of the sorted names, so root is the first candidate tried.
                users.Insert(0, "root");
            }
            return users;
        }

        /// <summary>
        /// Log to the EMS logs on the controller
        /// </summary>
        /// <param name="text">Text of message</param>
        /// <param name="level">Level (Warning, Fatal, etc)</param>
        private void EmsLog(string text, EmsLogLevel level)
        {
            // Machine name is the fallback when the DNS host name lookup below throws.
            string hostname = Environment.MachineName;
            try
            {
                hostname = System.Net.Dns.GetHostName();
            }
            catch (Exception)
            {
                this.Log().Warn("Could not get hostname");
            }
            // Product name and informational version of the assembly are sent as the EMS record's
            // type and version.
            var product = AssemblyUtil.GetAssemblyAttribute<AssemblyProductAttribute>(a => a.Product);
            var version = AssemblyUtil.GetAssemblyAttribute<AssemblyInformationalVersionAttribute>(a => a.InformationalVersion);
            // Writes the message to the local log first, at the matching severity; INFO and any
            // other level fall through to Info.
            switch (level)
            {
                case EmsLogLevel.WARNING:
                    this.Log().Warn("EMS {0}", text);
                    break;
                case EmsLogLevel.ERROR:
                    this.Log().Error("EMS {0}", text);
                    break;
                case EmsLogLevel.FATAL:
                    this.Log().Fatal("EMS {0}", text);
                    break;
                case EmsLogLevel.DEBUG:
                    this.Log().Debug("EMS {0}", text);
                    break;
                default:
                    this.Log().Info("EMS {0}", text);
                    break;
            }
            try
            {
                // Sending to EMS is best effort: an exception is logged and swallowed, so EMS
                // trouble never fails a restore.
                ontapProxy.NaEmsAutosupportLog.Invoke(
                    hostname, // Hostname
                    0, // Sequence, always 0
                    product, // Type
                    version, // Version
                    level.ToString(), // Level
                    text, // Message
                    (int)level, // match the level
                    _controller); // Controller passed in to submit the record
            }
            catch (Exception)
            {
                this.Log().Error("Error logging to EMS");
            }
        }

        /// <summary>
        /// Steps run in order: SnapRestore license check, search for the newest snapshot holding
        /// the file, path building, EMS notice, then the restore. The first failing step returns a
        /// failed RecoveryResult.
        /// </summary>
        protected override RecoveryResult RecoverFileFromSnapshot(VolumeConfig volumeConfig,
                                                                  RecoveryQueueWorkItem item)
        {
            this.Log().Debug("begin RecoverFileFromSnapshot()");
            var sourceFilePath = item.SourceFilePath;
            var destFilePath = item.DestFilePath;
            if (!IsSnapRestoreLicensed())
            {
                var message = string.Format("snaprestore is not licensed on {0}", volumeConfig.Connection.Hostname);
                this.Log().Error(message);
                return new RecoveryResult(false, new RecoveryError(message));
            }
            string snapshot;
            // On success snapshot holds the name of the snapshot chosen by TryFindFileInSnapshots.
            if (!TryFindFileInSnapshots(volumeConfig, sourceFilePath, out snapshot))
            {
                return new RecoveryResult(false, new RecoveryError("File not found in snapshots"));
            }
            var volumePath = GetVolumeFullPath(volumeConfig.Volume, sourceFilePath);
            var destination = GetVolumeFullPath(volumeConfig.Volume, destFilePath);
            try
            {
                string message;
                // add some logging to the filer about when a snapshot restore was utilized.
                message = string.Format("Snapshot File Restore: from {0} to {1}, user file {2}", sourceFilePath, destFilePath, item.Blob.Filename);
                EmsLog(message, EmsLogLevel.INFO);
                // The restore call is the only step under the shared lock; the EMS messages before
                // and after it run unlocked.
                lock (SyncSnapRestore)
                {
                    // Restores from the snapshot's copy of the source path into the destination
                    // path on the same volume.
                    ontapProxy.NaSnapshotFile.Restore(volumePath, snapshot, destination, _controller);
                }
                message = "Snapshot File Restore: successful";
                EmsLog(message, EmsLogLevel.INFO);

                return new RecoveryResult(true);
            }
            catch (Exception ex)
            {

                string message;
                message = string.Format("Snapshot File Restore: Error, from {0} to {1}, user file {2}", sourceFilePath, destFilePath, item.Blob.Filename);
                // The failure is reported to EMS and the local log, and the exception is wrapped
                // in the result rather than rethrown.
                EmsLog(message, EmsLogLevel.ERROR);
                this.Log().Error(ex.ToString());
                RecoveryResult recoveryResult = new RecoveryResult(false, new RecoveryError(message, ex));
                return recoveryResult;
            }
        }

        /// <summary>
        /// Returns false with snapshotName empty when the snapshot list cannot be read or no
        /// snapshot holds the file.
        /// </summary>
        private bool TryFindFileInSnapshots(VolumeConfig volumeConfig, string sourcepath, out string snapshotName)
        {
            snapshotName = string.Empty;
            IEnumerable<global::DataONTAP.Types.Snapshot.SnapshotInfo> snapshots;
            try
            {
                snapshots = ontapProxy.NaSnapshot
                                      .Get(volumeConfig.Volume, null, null, _controller);
            }
            catch (Exception ex)
            {
                this.Log().Error("Exception getting snapshots " + ex);
                return false;
            }
            // Sorted by access time, newest first, so the first hit is the most recently accessed
            // snapshot that has the file.
            snapshots = snapshots.OrderByDescending(s => s.AccessTimeDT);
            foreach (var snapshot in snapshots)
            {
                // Each candidate is probed with one NaFile.Get call, so the cost grows with the
                // number of snapshots searched.
                var path = GetSnapshotFullPath(volumeConfig.Volume, snapshot.Name, sourcepath);
                if (FileExists(path))
                {
                    snapshotName = snapshot.Name;
                    return true;
                }
            }
            return false;
        }

        private bool FileExists(string path)
        {
            // Passes a null vserver; the override does not use that argument.
            return FileExists(path, null);
        }

        protected override bool FileExists(string path, string vserver)
        {
            try
            {
                this.Log().Debug("looking for file {0}", path);
                // Any non-null result counts as found; an exception from the query counts as not
                // found.
                var files = ontapProxy.NaFile.Get(path, _controller);
                if (files != null)
                {
                    this.Log().Debug("found file");
                    return true;
                }
            }
            catch (Exception)
            {
                this.Log().Debug("did not find file {0}", path);
                // pass
            }
            return false;
        }

        protected override RecoveryResult RecoverFileFromSnapConfig(VolumeConfig volumeConfig, SnapConfig snapConfig,
                                                                    RecoveryQueueWorkItem item)
        {
            // Only SnapMirror takes the mirror path; every other type, SnapVault included, is
            // handled as SnapVault.
            if (snapConfig.Type == SnapConfigType.SnapMirror)
            {
                return RecoverFileFromSnapMirror(volumeConfig, snapConfig, item);
            }
            return RecoverFileFromSnapVault(volumeConfig, snapConfig, item);
        }

        /// <summary>
        /// Connects to the SnapVault secondary controller, finds the newest snapshot there that
        /// holds the file under its qtree, and NDMP-copies it back into the primary volume's
        /// destination directory.
        /// </summary>
        private RecoveryResult RecoverFileFromSnapVault(VolumeConfig volumeConfig, SnapConfig snapConfig, RecoveryQueueWorkItem item)
        {
            this.Log().Debug("begin RecoverFileFromSnapVault()");
            var sourceFilePath = item.SourceFilePath;
            var destFilePath = item.DestFilePath;
            _7modeController ontapController;
            try
            {
                ontapController = ControllerUtil.Get7modeController(snapConfig.Connection);
            }
            catch (Exception ex)
            {
                var result = string.Format("Unable to connect to destination controller: {0}", snapConfig.Connection.Hostname);
                this.Log().Error(result);
                return new RecoveryResult(false, new RecoveryError(result, ex));
            }
            // Volume is expected in the "/vol/volume/qtree" form that GetSnapVaults produces. For
            // "/vol/vol1/q1" the split gives ["vol","vol1","q1"], so volumeName is "vol1". Fewer
            // than three segments makes the indexing throw.
            var volume = snapConfig.Volume.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var volumeName = volume[1];
            // The online check and the snapshot search below run on the secondary controller, not
            // this one.
            if (!ontapController.IsVolumeOnline(new VolumeConfig { Volume = volumeName }))
            {
                var result = string.Format("{0} Destination Volume {1} is offline", snapConfig.Type, snapConfig.Volume);
                this.Log().Warn(result);
                return new RecoveryResult(false, new RecoveryError(result));
            }

            string snapshot;
            var qtree = volume[2];
            // SnapVault stores the qtree's contents, so the file is looked for under the qtree
            // name, e.g. "q1" combined with the source path.
            var sourcePath = PathUtil.PathCombine(qtree, sourceFilePath);
            if (!ontapController.TryFindFileInSnapshots(new VolumeConfig { Volume = volumeName }, sourcePath,
                                                        out snapshot))
            {
                return new RecoveryResult(false, new RecoveryError("Unable to find file in Snapshots"));
            }
            var sourceVolumePath = GetSnapshotFullPath(volumeName, snapshot, sourcePath);
            // The destination must contain a '/'. For "dir/a.txt" destDir is "dir", and for
            // "/a.txt" it is empty; with no '/' at all, LastIndexOf returns -1 and Substring
            // throws.
            var destDir = destFilePath.Substring(0, destFilePath.LastIndexOf('/'));
            var destVolumePath = GetVolumeFullPath(volumeConfig.Volume, destDir);
            var sourceFile = GetVolumeFullPath(volumeConfig.Volume, sourceFilePath);
            var destFile = GetVolumeFullPath(volumeConfig.Volume, destFilePath);

            var message = string.Format("{0} File Restore: NDMP copy from {1} at {2} to {3} at {4}, user file {5}", snapConfig.Type, snapConfig.NdmpCredential.Hostname, sourceVolumePath, volumeConfig.NdmpCredential.Hostname, destVolumePath, item.Blob.Filename);
            EmsLog(message, EmsLogLevel.INFO);
            // Reads from the snapshot on the secondary through the SnapVault NDMP credential and
            // writes into the destination directory through the primary volume's NDMP credential.
            // The primary file paths and vfiler are passed along as well.
            var recoveryResult = NdmpCopy(snapConfig.NdmpCredential, sourceVolumePath, volumeConfig.NdmpCredential, destVolumePath, sourceFile, destFile, volumeConfig.VfilerOrVserver);
            if (recoveryResult.IsSuccessful)
            {
                message = string.Format("{0} File Restore: successful", snapConfig.Type);
                EmsLog(message, EmsLogLevel.INFO);
            }
            else
            {
                message = string.Format("{0} File Restore: Error, from NDMP {1} at {2} to {3} at {4}, user file {5}", snapConfig.Type, snapConfig.NdmpCredential.Hostname, sourceVolumePath, volumeConfig.NdmpCredential.Hostname, destVolumePath, item.Blob.Filename);
                EmsLog(message, EmsLogLevel.ERROR);
            }

            return recoveryResult;
        }

        /// <summary>
        /// Same flow as the SnapVault path, except that the mirror's volume name is used as given,
        /// with no qtree split and no prefix added to the source path.
        /// </summary>
        private RecoveryResult RecoverFileFromSnapMirror(VolumeConfig volumeConfig, SnapConfig snapConfig, RecoveryQueueWorkItem item)
        {
            this.Log().Debug("begin RecoverFileFromSnapMirror()");
            var sourceFilePath = item.SourceFilePath;
            var destFilePath = item.DestFilePath;
            _7modeController ontapController;
            try
            {
                ontapController = ControllerUtil.Get7modeController(snapConfig.Connection);
            }
            catch (Exception ex)
            {
                var result = string.Format("Unable to connect to destination controller: {0}", snapConfig.Connection.Hostname);
                this.Log().Error(result);
                return new RecoveryResult(false, new RecoveryError(result, ex));
            }
            // snapConfig is passed as a VolumeConfig, so its Volume is checked and searched
            // directly on the mirror destination controller.
            if (!ontapController.IsVolumeOnline(snapConfig))
            {
                var result = string.Format("{0} Destination Volume {1} is offline", snapConfig.Type, snapConfig.Volume);
                this.Log().Warn(result);
                return new RecoveryResult(false, new RecoveryError(result));
            }

            string snapshot;
            if (!ontapController.TryFindFileInSnapshots(snapConfig, sourceFilePath, out snapshot))
            {
                return new RecoveryResult(false, new RecoveryError("Unable to find file in Snapshots"));
            }
            var sourcePath = GetSnapshotFullPath(snapConfig.Volume, snapshot, sourceFilePath);
            // Same precondition as in the SnapVault path: destFilePath must contain a '/'.
            var destDir = destFilePath.Substring(0, destFilePath.LastIndexOf('/'));
            var destVolumePath = GetVolumeFullPath(volumeConfig.Volume, destDir);
            var sourceFile = GetVolumeFullPath(volumeConfig.Volume, sourceFilePath);
            var destFile = GetVolumeFullPath(volumeConfig.Volume, destFilePath);

            var message = string.Format("{0} File Restore: NDMP copy from {1} at {2} to {3} at {4}, user file {5}", snapConfig.Type, snapConfig.NdmpCredential.Hostname, sourcePath, volumeConfig.NdmpCredential.Hostname, destVolumePath, item.Blob.Filename);
            EmsLog(message, EmsLogLevel.INFO);
            var recoveryResult = NdmpCopy(snapConfig.NdmpCredential, sourcePath, volumeConfig.NdmpCredential, destVolumePath, sourceFile, destFile, volumeConfig.VfilerOrVserver);
            if (recoveryResult.IsSuccessful)
            {
                message = string.Format("{0} File Restore: successful", snapConfig.Type);
                EmsLog(message, EmsLogLevel.INFO);
            }
            else
            {
                message = string.Format("{0} File Restore: Error, from NDMP {1} at {2} to {3} at {4}, user file {5}", snapConfig.Type, snapConfig.NdmpCredential.Hostname, sourcePath, volumeConfig.NdmpCredential.Hostname, destVolumePath, item.Blob.Filename);
                EmsLog(message, EmsLogLevel.ERROR);
            }
            return recoveryResult;
        }

        protected override void RenameFile(string sourceFilename, string destFilename, string vserver)
        {
            // The vserver argument is not used; the rename runs on this controller.
            ontapProxy.NaFile.Rename(sourceFilename, destFilename, _controller);
        }

        /// <summary>
        /// Returns null when the volume query throws, and an empty list when no volume is online.
        /// </summary>
        public IList<IVolume> GetVolumes()
        {
            IEnumerable<global::DataONTAP.Types.Volume.VolumeInfo> volumes;
            try
            {
                volumes = ontapProxy.NaVol.Get(null, null, _controller);
            }
            catch (Exception)
            {
                this.Log().Error("Unable to get volumes");
                return null;
            }
            var volumeList = new List<IVolume>();
            // Only volumes whose state is exactly "online" (case-sensitive) are kept, sorted by
            // name.
            volumes = volumes.Where(v => v.State.Equals("online"))
                             .OrderBy(v => v.Name);
            foreach (var volume in volumes)
            {
                var vol = new Volume7Mode
                {
                    Name = volume.Name,
                    VfilerOrVserver = volume.OwningVfiler
                };

                volumeList.Add(vol);
            }

            return volumeList;
        }

        protected override bool IsVolumeOnline(VolumeConfig volumeConfig)
        {
            try
            {
                // Queries just the one named volume; a missing volume, a non-online state or a
                // query exception all give false.
                var volume = ontapProxy.NaVol.Get(new[] { volumeConfig.Volume }, null, _controller).FirstOrDefault();
                if (volume != null && volume.State.Equals("online"))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                this.Log().Error("Unable to get volume status for {0}", volumeConfig.Volume);
                // pass
            }
            return false;
        }

        /// <summary>
        /// Constant flags telling callers which ONTAP mode this controller runs; they never change.
        /// </summary>
        public bool Is7Mode
        {
            get { return true; }
        }

        public bool IsClusterMode
        {
            get { return false; }
        }

        public string CreateSnapshot(string volume, string vserver = null)
        {
            // Uses local time, and fields are not zero-padded, so 9:05:07 gives "9.5.7" in the
            // name's time part.
            var now = DateTime.Now;
            var name = string.Format("testSnapshot_{0}-{1}-{2}_{3}.{4}.{5}",
                                      now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            ontapProxy.NaSnapshot.New(volume, name, null, _controller);
            return name;
        }

        public IList<SnapConfig> GetSnapMirrors()
        {
            // Returns null both when unlicensed and when the query fails, and a possibly empty
            // list otherwise.
            if (!IsSnapMirrorLicensed())
            {
                this.Log().Warn("SnapMirror is not licensed");
                return null;
            }
            IEnumerable<global::DataONTAP.Types.Snapmirror.SnapmirrorStatusInfo> snapMirrorStatusInfos;
            try
            {
                snapMirrorStatusInfos = ontapProxy.NaSnapmirror.Get(null, _controller);
            }
            catch (Exception)
            {
                this.Log().Error("unable to get SnapMirrors");
                return null;
            }
            // Sorted by "controller:volume" string, so entries group by destination controller.
            snapMirrorStatusInfos = snapMirrorStatusInfos.OrderBy(s => s.DestinationLocation);
            List<SnapConfig> configs = new List<SnapConfig>();
            foreach (var mirror in snapMirrorStatusInfos)
            {
                // DestinationLocation is expected in "controller:volume" form. A value with no ':'
                // makes location[1] throw.
                var location = mirror.DestinationLocation.Split(':');
                // For "ctrl2:volmirror", Destination is "ctrl2" and Volume is "volmirror"; any
                // parts after a second ':' are dropped.
                var config = new SnapConfig { Destination = location[0], Volume = location[1] };
                configs.Add(config);
            }

            return configs;
        }

        public IList<SnapConfig> GetSnapVaults()
        {
            // Null means unlicensed or the query failed, matching GetSnapMirrors.
            if (!IsSnapVaultLicensed())
            {
                this.Log().Warn("SnapVault is not licensed");
                return null;
            }
            IEnumerable<global::DataONTAP.Types.Snapvault.SnapvaultConfigurationInfo> snapvaultConfigurationInfos;
            try
            {
                snapvaultConfigurationInfos = ontapProxy.NaSnapvault.Get(null, _controller);
            }
            catch (Exception)
            {
                this.Log().Error("unable to get SnapVaults");
                return null;
            }
            List<SnapConfig> configs = new List<SnapConfig>();
            snapvaultConfigurationInfos = snapvaultConfigurationInfos.OrderBy(sv => sv.SecondaryPath);
            foreach (var sv in snapvaultConfigurationInfos)
            {
                // Destination is this controller's SystemName, which triggers the lazy info query
                // and is unset if that query failed. Volume keeps the full secondary path that
                // RecoverFileFromSnapVault later splits into volume and qtree.
                var config = new SnapConfig { Destination = ControllerInfo.SystemName, Volume = sv.SecondaryPath };
                configs.Add(config);
            }
            return configs;
        }

        private bool IsSnapRestoreLicensed()
        {
            try
            {
                var svLicense = ontapProxy.NaLicense.Get(new[] { "snaprestore" }, _controller).FirstOrDefault();
                // Comparing with true means only an explicit true counts as licensed; a missing
                // license record gives false.
                return svLicense != null && svLicense.IsLicensed == true;
            }
            catch (Exception)
            {
                this.Log().Error("Error getting SnapRestore License Info from controller");
                // pass
            }
            return false;
        }

        private bool IsSnapVaultLicensed()
        {
            try
            {
                // check for 2 licenses since they can have either
                var svLicenses = ontapProxy.NaLicense.Get(new[] { "sv_ontap_sec", "SnapVault" }, _controller);
                foreach (var svLicense in svLicenses)
                {
                    if (svLicense.IsLicensed == true)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                this.Log().Error("Error getting SnapVault License Info from controller");
                // pass
            }
            return false;
        }

        private bool IsSnapMirrorLicensed()
        {
            try
            {
                var smLicense = ontapProxy.NaLicense.Get(new[] { "snapmirror" }, _controller).FirstOrDefault();
                // Same rule as the SnapRestore check, for the snapmirror license.
                return smLicense != null && smLicense.IsLicensed == true;
            }
            catch (Exception)
            {
                this.Log().Error("Error getting SnapMirror License Info from controller");
                // pass
            }
            return false;
        }
    }
}
