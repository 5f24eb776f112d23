// Stand-in for the controller toolkit's C-mode cmdlets (Nc*, namespace DataONTAP.Proxy): only the
// members that the storage-controller library calls, each answering from the controller folder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DataONTAP.C.Types.Aggr;
using DataONTAP.C.Types.Net;
using DataONTAP.C.Types.Security;
using DataONTAP.C.Types.Snapmirror;
using DataONTAP.C.Types.Snapshot;
using DataONTAP.C.Types.Volume;
using DataONTAP.C.Types.Vserver;
using GaldaLor.Ontapi;
using GaldaLor.Ontapi.Filer;
using NcConnection = GaldaLor.Ontapi.Filer.C.NcController;

namespace DataONTAP.Proxy
{
    internal static class Nc
    {
        public static NaController One(NcConnection[] controllers)
        {
            return Cmdlet.One(controllers);
        }

        /// <summary>
        /// The vserver asked for, else the one the connection is for (null: any).
        /// </summary>
        public static string Vserver(NaController controller, string vserver)
        {
            return string.IsNullOrEmpty(vserver) ? controller.VfilerOrVserver : vserver;
        }

        public static bool Any(string[] filter, string value)
        {
            return filter == null || filter.All(string.IsNullOrEmpty) || filter.Contains(value);
        }
    }

    public sealed class NcNetInterface
    {
        /// <summary>
        /// Only vserver and role filter here; interfaceName, dnsDomainName and dataProtocols are
        /// ignored, unlike the toolkit, which filters on them.
        /// </summary>
        public IEnumerable<NetInterfaceInfo> Get_ByName(string[] interfaceName, string[] vserver, string[] vserverType,
            string[] dnsDomainName, string[] role, object netInterfaceInfo, string[] dataProtocols, NcConnection[] controllers)
        {
            return Cmdlet.Run(() => Nc.One(controllers).Filer.Config.Interfaces
                .Where(i => Nc.Any(vserver, i.Vserver) && Nc.Any(role, i.Role))
                .Select(i => new NetInterfaceInfo
                {
                    Address = i.Address,
                    CurrentNode = i.Node,
                    Role = i.Role,
                    OperationalStatus = i.Status
                })
                .ToList());
        }
    }

    /// <summary>
    /// The system API; answers the system-cli requests that the library sends, in the CLI's table
    /// form.
    /// </summary>
    public sealed class NcSystemApi
    {
        /// <summary>
        /// This stub answers only system-cli requests and only three CLI commands, whereas the
        /// toolkit passes any API on to the controller.
        /// </summary>
        public IEnumerable<XmlDocument> Invoke_xml(XmlDocument request, string vserver, NcConnection[] controllers)
        {
            return Cmdlet.Run(() =>
            {
                FilerConfig config = Nc.One(controllers).Filer.Config;
                if (request.DocumentElement == null || request.DocumentElement.Name != "system-cli")
                {
                    throw new NaApiFailedException("Unable to find API: " + (request.DocumentElement == null ? string.Empty : request.DocumentElement.Name));
                }
                List<string> args = request.SelectNodes("/system-cli/args/arg").Cast<XmlNode>().Select(n => n.InnerText).ToList();
                string output = Cli(config, args);
                var response = new XmlDocument();
                XmlElement results = response.CreateElement("results");
                results.SetAttribute("status", "passed");
                response.AppendChild(results);
                XmlElement cliOutput = response.CreateElement("cli-output");
                cliOutput.InnerText = output ?? "Error: command not found\r\n";
                results.AppendChild(cliOutput);
                XmlElement resultValue = response.CreateElement("cli-result-value");
                resultValue.InnerText = output == null ? "0" : "1";
                results.AppendChild(resultValue);
                return new[] { response };
            });
        }

        private static string Cli(FilerConfig config, List<string> args)
        {
            string command = string.Join(" ", args.TakeWhile(a => !a.StartsWith("-")));
            var options = new Dictionary<string, string>();
            for (int i = args.FindIndex(a => a.StartsWith("-")); i >= 0 && i + 1 < args.Count; i += 2)
            {
                options[args[i]] = args[i + 1];
            }
            string field;
            options.TryGetValue("-fields", out field);
            if (command == "system services ndmp node-scope-mode status")
            {
                return string.Format("NDMP node-scope-mode is {0}.\r\n", config.NdmpNodeScopeMode ? "enabled" : "disabled");
            }
            if (command == "vserver services ndmp show" && field == "preferred-interface-role" && options.ContainsKey("-vserver"))
            {
                return Table("vserver", field, config.Vservers.Where(v => v.Name == options["-vserver"])
                    .Select(v => new[] { v.Name, v.NdmpPreferredInterfaceRole }));
            }
            if (command == "system services ndmp show" && field == "user-id" && options.ContainsKey("-node"))
            {
                return Table("node", field, config.Nodes.Where(n => n.Name == options["-node"])
                    .Select(n => new[] { n.Name, n.NdmpUserId }));
            }
            return null;
        }

        private static string Table(string key, string field, IEnumerable<string[]> rows)
        {
            var list = rows.ToList();
            if (list.Count == 0)
            {
                return "There are no entries matching your query.\r\n";
            }
            int width = Math.Max(key.Length, list.Max(r => r[0].Length)) + 1;
            string text = key.PadRight(width) + field + "\r\n" + new string('-', width - 1) + " " + new string('-', field.Length) + "\r\n";
            foreach (var row in list)
            {
                text += row[0].PadRight(width) + (string.IsNullOrEmpty(row[1]) ? "-" : row[1]) + "\r\n";
            }
            return text;
        }
    }

    public sealed class NcUser
    {
        /// <summary>
        /// Only vserver and userName filter here; application, authentication method, role name and
        /// locked are ignored, unlike the toolkit.
        /// </summary>
        public IEnumerable<SecurityLoginAccountInfo> Get_ByName(string[] application, string[] vserver, string[] userName,
            string[] authenticationMethod, string[] roleName, bool? locked, object accountInfo, NcConnection[] controllers)
        {
            return Cmdlet.Run(() => Nc.One(controllers).Filer.Config.Users
                .Where(u => Nc.Any(vserver, u.Vserver) && Nc.Any(userName, u.Name))
                .Select(u => new SecurityLoginAccountInfo { UserName = u.Name })
                .ToList());
        }
    }

    public sealed class NcVol
    {
        /// <summary>
        /// The volumes with all their attributes filled in, whatever the query template asks.
        /// </summary>
        public IEnumerable<VolumeAttributes> Get_ByName(string[] name, object volumeAttributes, string[] vserver,
            VolumeAttributes query, VolumeAttributes desiredAttributes, NcConnection[] controllers)
        {
            return Cmdlet.Run(() =>
            {
                NaController controller = Nc.One(controllers);
                string[] vservers = controller.VfilerOrVserver == null ? vserver : new[] { controller.VfilerOrVserver };
                return controller.Filer.Config.Volumes
                    .Where(v => Nc.Any(name, v.Name) && Nc.Any(vservers, v.Vserver))
                    .Select(v => new VolumeAttributes
                    {
                        Name = v.Name,
                        Vserver = v.Vserver,
                        VolumeStateAttributes = new VolumeStateAttributes
                        {
                            State = v.State,
                            IsVserverRoot = v.VserverRoot,
                            IsNodeRoot = v.NodeRoot
                        },
                        VolumeIdAttributes = new VolumeIdAttributes { Type = v.Type, ContainingAggregateName = v.Aggregate }
                    })
                    .ToList();
            });
        }
    }

    public sealed class NcAggr
    {
        public IEnumerable<AggrAttributes> Get_ByName(string[] name, AggrAttributes query, NcConnection[] controllers)
        {
            // The query is ignored here, and only the owner node is filled in, while the toolkit
            // also returns the aggregate's name and other attributes.
            return Cmdlet.Run(() => Nc.One(controllers).Filer.Config.Aggregates
                .Where(a => Nc.Any(name, a.Name))
                .Select(a => new AggrAttributes
                {
                    AggrOwnershipAttributes = new AggrOwnershipAttributes { OwnerName = a.Node }
                })
                .ToList());
        }
    }

    public sealed class NcEmsAutosupportLog
    {
        public void Invoke(string computerName, int eventId, string eventSource, string appVersion, string category,
            string eventDescription, int logLevel, string node, NcConnection[] controllers)
        {
            Cmdlet.Run(() =>
            {
                Filer filer = Nc.One(controllers).Filer;
                if (!filer.Config.Nodes.Any(n => n.Name == node))
                {
                    throw new NaApiFailedException(string.Format("Node {0} not found", node));
                }
                filer.AppendLog("ems.log", string.Format("[{0}] {1} {2} {3} {4}({5}) {6}: {7}",
                    node, category, logLevel, computerName, eventSource, appVersion, eventId, eventDescription));
            });
        }
    }

    public sealed class NcNodeInfo
    {
        public IEnumerable<C.Types.System.NodeDetailsInfo> Get_ByName(string[] name, object query, NcConnection[] controllers)
        {
            return Cmdlet.Run(() =>
            {
                FilerConfig config = Nc.One(controllers).Filer.Config;
                return config.Nodes
                    .Where(n => Nc.Any(name, n.Name))
                    .Select(n => new C.Types.System.NodeDetailsInfo
                    {
                        SystemName = n.Name,
                        BoardType = config.System.BoardType,
                        SystemSerialNumber = config.System.SerialNumber,
                        SystemId = config.System.SystemId,
                        SystemModel = config.System.Model,
                        SystemMachineType = config.System.MachineType
                    })
                    .ToList();
            });
        }
    }

    public sealed class NcVserver
    {
        public IEnumerable<VserverInfo> Get_ByName(string[] name, object query, object desiredAttributes, NcConnection[] controllers)
        {
            return Cmdlet.Run(() =>
            {
                NaController controller = Nc.One(controllers);
                return controller.Filer.Config.Vservers
                    .Where(v => Nc.Any(name, v.Name) && (controller.VfilerOrVserver == null || v.Name == controller.VfilerOrVserver))
                    .Select(v => new VserverInfo { VserverName = v.Name })
                    .ToList();
            });
        }
    }

    public sealed class NcSnapshot
    {
        public IEnumerable<SnapshotInfo> Get_ByName(string[] volume, string[] snapName, string[] vserver, object query,
            NcConnection[] controllers)
        {
            return Cmdlet.Run(() =>
            {
                NaController controller = Nc.One(controllers);
                string[] vservers = controller.VfilerOrVserver == null ? vserver : new[] { controller.VfilerOrVserver };
                return controller.Filer.Config.Volumes
                    .Where(v => Nc.Any(volume, v.Name) && Nc.Any(vservers, v.Vserver) && v.State == "online")
                    .SelectMany(v => controller.Filer.Snapshots(v.Name, v.Vserver)
                        .Where(s => Nc.Any(snapName, s.Key))
                        .Select(s => new SnapshotInfo { Name = s.Key, Vserver = v.Vserver, AccessTimeDT = s.Value }))
                    .ToList();
            });
        }

        /// <summary>
        /// snapmirrorLabel and comment are ignored in this stub, whereas the toolkit sets them on
        /// the new snapshot.
        /// </summary>
        public void New_Flexvol(string volume, string snapName, string snapmirrorLabel, string comment, string vserver,
            NcConnection[] controllers)
        {
            Cmdlet.Run(() =>
            {
                NaController controller = Nc.One(controllers);
                controller.Filer.CreateSnapshot(volume, Nc.Vserver(controller, vserver), snapName);
            });
        }
    }

    public sealed class NcSnapshotFile
    {
        /// <summary>
        /// Restores PATH (relative to the volume) from the snapshot to the restore path in the same
        /// volume.
        /// </summary>
        public void Restore(string path, string snapshot, string restorePath, object globalValidator, string volume,
            string vserver, NcConnection[] controllers)
        {
            Cmdlet.Run(() =>
            {
                NaController controller = Nc.One(controllers);
                string vs = Nc.Vserver(controller, vserver);
                string source = controller.Filer.LocalPath(volume, vs, ".snapshot/" + snapshot + "/" + path);
                Filer.Copy(source, controller.Filer.LocalPath(volume, vs, restorePath));
            });
        }
    }

    public sealed class NcFile
    {
        /// <summary>
        /// The file or folder at /vol/VOLUME/PATH; an error when there is none.
        /// </summary>
        public C.Types.File.FileInfo Get(string path, string vserver, NcConnection[] controllers)
        {
            // As with NaFile.Get, the FileInfo returned is empty in this stub rather than filled
            // with the file's attributes.
            return Cmdlet.Run(() =>
            {
                NaController controller = Nc.One(controllers);
                NaFile.Stat(controller.Filer.LocalPath(path, Nc.Vserver(controller, vserver)));
                return new C.Types.File.FileInfo();
            });
        }

        public void Rename(string from, string to, string vserver, NcConnection[] controllers)
        {
            Cmdlet.Run(() =>
            {
                NaController controller = Nc.One(controllers);
                NaFile.Move(controller.Filer, from, to, Nc.Vserver(controller, vserver));
            });
        }
    }

    public sealed class NcSnapmirror
    {
        public IEnumerable<SnapmirrorInfo> Get_ByName(object query, string[] destinationLocation, string[] destinationVserver,
            string[] destinationVolume, object tries, object options, string[] sourceCluster, object tempSnapshot,
            string[] mirrorState, string[] schedule, NcConnection[] controllers, object desiredAttributes)
        {
            // Only the three destination filters apply here; mirror state, schedule, source
            // cluster and the other filters are ignored, and only the type and destination fields
            // are filled in.
            return Cmdlet.Run(() => Nc.One(controllers).Filer.Config.Relationships
                .Select(r => new SnapmirrorInfo
                {
                    RelationshipType = r.Type,
                    DestinationLocation = r.Destination,
                    DestinationVserver = r.Destination.Split(':')[0],
                    DestinationVolume = r.Destination.Split(':').Last()
                })
                .Where(s => Nc.Any(destinationLocation, s.DestinationLocation) && Nc.Any(destinationVserver, s.DestinationVserver)
                    && Nc.Any(destinationVolume, s.DestinationVolume))
                .ToList());
        }
    }
}
