// Stand-in for the controller toolkit's 7-Mode cmdlets (Na*, namespace DataONTAP.Proxy): only the
// members that the storage-controller library calls, each answering from the controller folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net;
using DataONTAP.PowerShell.SDK.Cmdlets;
using DataONTAP.PowerShell.SDK.Cmdlets.Ndmp.Message.Connect;
using DataONTAP.Types.License;
using DataONTAP.Types.Snapmirror;
using DataONTAP.Types.Snapshot;
using DataONTAP.Types.Snapvault;
using DataONTAP.Types.Useradmin;
using DataONTAP.Types.Volume;
using GaldaLor.Ontapi;
using GaldaLor.Ontapi.Filer;

namespace DataONTAP.Proxy
{
    public sealed class NaSystemInfo
    {
        public IEnumerable<Types.System.SystemInfo> Get(NaController controller)
        {
            return Cmdlet.Run(() =>
            {
                var system = controller.Filer.Config.System;
                return new[]
                {
                    new Types.System.SystemInfo
                    {
                        SystemName = system.Name,
                        BoardType = system.BoardType,
                        SystemSerialNumber = system.SerialNumber,
                        SystemId = system.SystemId,
                        SystemModel = system.Model,
                        SystemMachineType = system.MachineType
                    }
                };
            });
        }
    }

    public sealed class NaRole
    {
        public IEnumerable<RoleInfo> Get(string role, NaController controller)
        {
            return Cmdlet.Run(() => controller.Filer.Config.Roles
                .Where(r => role == null || r.Name == role)
                .Select(r => new RoleInfo
                {
                    Name = r.Name,
                    AllowedCapabilities = r.Capabilities.Select(c => new CapabilityInfo { Name = c }).ToList()
                })
                .ToList());
        }
    }

    public sealed class NaGroup
    {
        public IEnumerable<GroupInfo> Get(string group, NaController controller)
        {
            return Cmdlet.Run(() => controller.Filer.Config.Groups
                .Where(g => group == null || g.Name == group)
                .Select(g => new GroupInfo
                {
                    Name = g.Name,
                    UseradminRoles = g.Roles.Select(r => new RoleInfo { Name = r }).ToList()
                })
                .ToList());
        }
    }

    public sealed class NaUser
    {
        public IEnumerable<UserInfo> Get_user(string user, NaController controller)
        {
            return Cmdlet.Run(() => controller.Filer.Config.Users
                .Where(u => user == null || u.Name == user)
                .Select(u => new UserInfo
                {
                    Name = u.Name,
                    UseradminGroups = u.Groups.Select(g => new GroupInfo { Name = g }).ToList()
                })
                .ToList());
        }
    }

    public sealed class NaEmsAutosupportLog
    {
        public void Invoke(string computerName, int eventId, string eventSource, string appVersion, string category,
            string eventDescription, int logLevel, NaController controller)
        {
            Cmdlet.Run(() => controller.Filer.AppendLog("ems.log", string.Format("[{0}] {1} {2} {3}({4}) {5}: {6}",
                category, logLevel, computerName, eventSource, appVersion, eventId, eventDescription)));
        }
    }

    public sealed class NaSnapshotFile
    {
        /// <summary>
        /// Restores /vol/VOLUME/PATH from the snapshot to the restore path.
        /// </summary>
        public void Restore(string path, string snapshot, string restorePath, NaController controller)
        {
            Cmdlet.Run(() =>
            {
                string[] segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (segments.Length < 3 || segments[0] != "vol")
                {
                    throw new NaApiFailedException(string.Format("Invalid path {0}", path));
                }
                string source = controller.Filer.LocalPath(segments[1], null,
                    string.Join("/", new[] { ".snapshot", snapshot }.Concat(segments.Skip(2))));
                Filer.Copy(source, controller.Filer.LocalPath(restorePath, null));
            });
        }
    }

    public sealed class NaSnapshot
    {
        /// <summary>
        /// terse is ignored in this stub, and only the name and access time are filled in, while
        /// the toolkit returns fuller snapshot records.
        /// </summary>
        public IEnumerable<SnapshotInfo> Get(string targetName, string snapName, string terse, NaController controller)
        {
            return Cmdlet.Run(() => controller.Filer.Snapshots(targetName, null)
                .Where(s => snapName == null || s.Key == snapName)
                .Select(s => new SnapshotInfo { Name = s.Key, AccessTimeDT = s.Value })
                .ToList());
        }

        /// <summary>
        /// The comment argument is ignored in this stub, whereas the toolkit stores it with the
        /// snapshot.
        /// </summary>
        public void New(string targetName, string snapName, string comment, NaController controller)
        {
            Cmdlet.Run(() => controller.Filer.CreateSnapshot(targetName, null, snapName));
        }
    }

    public sealed class NaFile
    {
        /// <summary>
        /// The file or folder at /vol/VOLUME/PATH; an error when there is none.
        /// </summary>
        public Types.File.FileInfo Get(string path, NaController controller)
        {
            // The FileInfo returned is empty in this stub, unlike the toolkit, which fills in the
            // file's attributes.
            return Cmdlet.Run(() =>
            {
                Stat(controller.Filer.LocalPath(path, null));
                return new Types.File.FileInfo();
            });
        }

        public void Rename(string from, string to, NaController controller)
        {
            Cmdlet.Run(() => Move(controller.Filer, from, to, null));
        }

        internal static void Stat(string local)
        {
            if (!File.Exists(local) && !Directory.Exists(local))
            {
                throw new NaErrnoException(string.Format("No such file or directory: {0}", local));
            }
        }

        internal static void Move(Filer filer, string from, string to, string vserver)
        {
            if (from.Split('/').ElementAtOrDefault(2) != to.Split('/').ElementAtOrDefault(2))
            {
                throw new NaErrnoException(string.Format("Cannot rename {0} to {1}: cross-volume rename", from, to));
            }
            string source = filer.LocalPath(from, vserver);
            string target = filer.LocalPath(to, vserver);
            if (Directory.Exists(source))
            {
                Directory.Move(source, target);
            }
            else
            {
                Stat(source);
                File.Move(source, target);
            }
        }
    }

    public sealed class NaVol
    {
        /// <summary>
        /// verbose is ignored here, and only the name, state and owning vfiler are filled in, while
        /// the toolkit returns the full volume record.
        /// </summary>
        public IEnumerable<VolumeInfo> Get(string[] names, string verbose, NaController controller)
        {
            return Cmdlet.Run(() => controller.Filer.Config.Volumes
                .Where(v => names == null || names.Contains(v.Name))
                .Select(v => new VolumeInfo { Name = v.Name, State = v.State, OwningVfiler = v.Vserver })
                .ToList());
        }
    }

    public sealed class NaSnapmirror
    {
        public IEnumerable<SnapmirrorStatusInfo> Get(string location, NaController controller)
        {
            return Cmdlet.Run(() => controller.Filer.Config.Relationships
                .Where(r => r.Type == "data_protection" && (location == null || r.Destination == location))
                .Select(r => new SnapmirrorStatusInfo { DestinationLocation = r.Destination })
                .ToList());
        }
    }

    public sealed class NaSnapvault
    {
        public IEnumerable<SnapvaultConfigurationInfo> Get(string path, NaController controller)
        {
            return Cmdlet.Run(() => controller.Filer.Config.Relationships
                .Where(r => r.Type == "vault" && (path == null || r.Destination == path))
                .Select(r => new SnapvaultConfigurationInfo { SecondaryPath = r.Destination })
                .ToList());
        }
    }

    /// <summary>
    /// The licence query: this stand-in holds no licence, so every service is not licensed.
    /// </summary>
    public sealed class NaLicense
    {
        public IEnumerable<LicenseInfo> Get(string[] services, NaController controller)
        {
            return Cmdlet.Run(() =>
            {
                Filer.Open(controller.Filer.Address);
                return (services ?? new string[0]).Select(s => new LicenseInfo { IsLicensed = false }).ToList();
            });
        }
    }

    public sealed class NaNdmpCopy
    {
        /// <summary>
        /// Copies the source path into the destination folder by NDMP; the copy runs to its end here.
        /// </summary>
        public IEnumerable<NdmpCopy> Start_Level(IPAddress sourceAddress, string sourcePath, IPAddress destinationAddress,
            string destinationPath, PSCredential sourceCredential, PSCredential destinationCredential,
            NdmpMessageAuthType sourceAuthType, NdmpMessageAuthType destinationAuthType)
        {
            return new[] { NdmpCopy.Run(sourceAddress, sourcePath, destinationAddress, destinationPath, sourceCredential, destinationCredential) };
        }
    }
}
