/*
 * Wraps one connection to a clustered storage controller and, on top of the inherited ontapProxy,
 * provides volume listing, snapshot creation, mirror and vault relationship listing, NDMP endpoint
 * lookup and single-file recovery. Most queries target only the wrapped _controller. Most of them
 * log failures and return null, empty or false instead of throwing. Settings the typed API does
 * not expose are read by serializing a SystemCli request to XML, sending it raw and parsing the
 * text table in the CLI output. Recovery either restores a file in place from the newest snapshot
 * that holds it, or finds the file in a mirror or vault destination's snapshots and copies it back
 * over NDMP. Each recovery step is announced to the EMS log of the node that owns the volume.
 */
namespace GaldaLor.RecoveryManager.DataONTAP
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Xml;
    using System.Xml.Serialization;

    using global::DataONTAP.C.Types.Aggr;
    using global::DataONTAP.C.Types.Volume;

    using GaldaLor.Ontapi;
    using GaldaLor.Ontapi.Filer.C;
    using GaldaLor.RecoveryManager.Data.Config;
    using GaldaLor.RecoveryManager.Data.Service;
    using GaldaLor.RecoveryManager.Log;
    using GaldaLor.RecoveryManager.Util;

    using ConnectionType = GaldaLor.Ontapi.ConnectionType;

    /// <summary>
    /// Reports itself as cluster mode and never as 7-Mode, and caches controller details on first
    /// use. The overrides below supply file lookup, volume state, in-place restore, mirror recovery
    /// and rename for this mode.
    /// </summary>
    public sealed class CmodeController : ControllerBase, IRecoverable, IController, ISnapshot
    {
        #region Fields

        /// <summary>
        /// Static, so every CmodeController in the process shares it, and in-place snapshot
        /// restores are serialized across all controllers, not just per connection.
        /// </summary>
        private static readonly object SyncSnapRestore = new object();

        /// <summary>
        /// The connection every API call here targets; each call passes it as a one-element
        /// controller array.
        /// </summary>
        private readonly NcController _controller;

        /// <summary>
        /// Defers GetControllerInfo until ControllerInfo is first read. With Lazy's default
        /// thread-safe mode it runs once. Its exceptions are caught inside, so whatever partial
        /// result it builds is the one cached for the life of this instance.
        /// </summary>
        private readonly Lazy<ControllerInfo> _lazyControllerInfo;

        #endregion

        #region Constructors and Destructors

        internal CmodeController(NcController controller)
        {
            _controller = controller;
            _lazyControllerInfo = new Lazy<ControllerInfo>(GetControllerInfo);
        }

        #endregion

        #region CmodeController Properties

        /// <summary>
        /// Fixed values let callers tell this controller type apart without a type check.
        /// </summary>
        public bool Is7Mode
        {
            get
            {
                return false;
            }
        }

        public bool IsClusterMode
        {
            get
            {
                return true;
            }
        }

        public ControllerInfo ControllerInfo
        {
            // The first read makes the network calls in GetControllerInfo, and later reads return
            // the cached object.
            get { return _lazyControllerInfo.Value; }
        }

        private bool IsBefore82
        {
            get
            {
                // True only for API major version 1 with a minor version of 0 through 19. For
                // example, 1.19 gives true, 1.20 gives false, and any other major version gives
                // false. It gates the CLI-based NDMP queries and the mirror and vault listings.
                return _controller.OntapiMajorVersion == 1 && !(_controller.OntapiMinorVersion > 19);
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// <para>
        ///     If node-scope-mode is enabled look up the node of the volume, return the management interfaces on that node that are up. Otherwise, return
        ///     all management interfaces for the vserver of the volume.
        /// </para>
        /// </summary>
        /// <param name="volumeName">
        /// The volume name.
        /// </param>
        /// <param name="vserver">
        /// The vserver.
        /// </param>
        /// <returns>
        /// Returns list of node management interfaces.
        /// </returns>
        public IList<IPAddress> GetNDMPAddresses(string volumeName = null, string vserver = null)
        {
            // Stays empty when node-scope mode is Unknown, because neither branch below runs, and
            // also when a lookup fails.
            List<IPAddress> list = new List<IPAddress>();
            // Before API 1.20 this is always Enabled, so older systems always take the per-node
            // path.
            NodeScopeMode nodeScopeMode = GetNodeScopeMode();
            if (nodeScopeMode == NodeScopeMode.Enabled)
            {
                // Per-node path: volume, then containing aggregate, then owning node, then that
                // node's node_mgmt interface that is up. It yields at most one address.
                string nodeName = GetNodeFromVolume(volumeName, vserver);
                if (!string.IsNullOrEmpty(nodeName))
                {
                    IPAddress ip = GetNodeAddressFromNode(nodeName);
                    if (ip != null)
                    {
                        list.Add(ip);
                    }
                }
            }
            else if (nodeScopeMode == NodeScopeMode.Disabled)
            {
                List<string> interfaceRoles = GetNDMPInterfaceRoles(vserver);

                // Both checks are needed because the role lookup returns null rather than an empty
                // list when it is skipped or finds nothing, e.g. before 1.20, on a non-cluster
                // connection or with an empty vserver.
                if (interfaceRoles != null && interfaceRoles.Count > 0)
                {
                    // The query is narrowed to this vserver and to the preferred NDMP roles, so
                    // only interfaces carrying one of those roles come back.
                    try
                    {
                        // filter all the network interface name attributes' fields by attribute
                        var managementInterfaces =
                            ontapProxy.NcNetInterface.Get_ByName(
                                null, // id
                                new[] { vserver }, // vserver
                                null, // vserver-type
                                null, // dns-domain-name
                                interfaceRoles.ToArray(), // role
                                null, // net-interface-info
                                null, // data-protocols
                                new[] { _controller });

                        foreach (var net in managementInterfaces)
                        {
                            IPAddress address;
                            {
                                // Only interfaces whose address text parses as an IPv4 or IPv6
                                // address are kept; others are skipped without a log entry.
                                if (IPAddress.TryParse(net.Address.ToString(), out address))
                                {
                                    list.Add(address);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is not rethrown, and any addresses added before the
                        // failure stay in the returned list.
                        this.Log().Error("Unable to get network interfaces for vserver {0}", vserver);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Runs the CLI command "vserver services ndmp show" for one vserver, limited to the
        /// preferred-interface-role field, and returns the roles as a list. It returns null when
        /// the query is skipped, fails or yields no roles.
        /// </summary>
        private List<string> GetNDMPInterfaceRoles(string vserver)
        {
            if (IsBefore82 || !IsClusterConnection || string.IsNullOrEmpty(vserver))
            {
                return null;
            }

            try
            {
                // per node
                SystemCli systemCli = new SystemCli();
                // Selecting one field keeps each row to a vserver column and a role column, which
                // the row parsing below relies on.
                systemCli.Args = new[] { "vserver", "services", "ndmp", "show", "-fields", "preferred-interface-role", "-vserver", vserver};
                systemCli.Priv = "admin";

                // The SystemCli object is serialized into an XML API request, and only the first
                // response for the one-element controller array is read.
                XmlDocument request = CreateXmlDocument(systemCli);
                XmlDocument response = ontapProxy.NcSystemApi.Invoke_xml(request, null, new[] { _controller }).FirstOrDefault();
                if (response != null && response.HasChildNodes)
                {
                    XmlNode resultValue = response.SelectSingleNode("/results/cli-result-value");
                    // A cli-result-value of "1" marks success; any other value falls through to
                    // the null return.
                    if (resultValue != null && resultValue.InnerText.Equals("1"))
                    {
                        // success
                        XmlNode cliOutput = response.SelectSingleNode("/results/cli-output");
                        if (cliOutput != null && !string.IsNullOrEmpty(cliOutput.InnerText))
                        {
                            // Locates the vserver name at the start of a row of the CLI table
                            // output, so header text never matches, and takes the rest of that
                            // line as the role list; if the name is absent, IndexOf gives -1 and
                            // the start lands at vserver.Length + 1, so the parsed text is wrong
                            // or Substring throws into the catch below.
                            int start = cliOutput.InnerText.IndexOf("\r\n" + vserver);
                            // Example: a row "\r\nvs1   a,b\r\n" puts start just after "vs1"; the
                            // text up to the next CRLF is "   a,b", trimmed to "a,b" and split
                            // into "a" and "b". Entries are not trimmed one by one, so a space
                            // after a comma stays in the role name.
                            start += vserver.Length + 2;
                            int end = cliOutput.InnerText.IndexOf("\r\n", start);
                            int length = end - start;
                            string roleString = cliOutput.InnerText.Substring(start, length);
                            roleString = roleString.Trim();
                            // RemoveEmptyEntries drops blanks produced by doubled or trailing
                            // commas.
                            List<string> roles = new List<string>(roleString.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries));

                            if (roles.Count > 0)
                            {
                                return roles;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Error("Unable to get NDMP node-scope-mode status");
            }

            return null;
        }

        /// <summary>
        /// <para>
        ///     If node-scope-mode is enabled look up the node of the volume, return the usernames that are allowed on that node.
        ///     Otherwise, return all the users for the vserver of the volume.
        /// </para>
        /// </summary>
        /// <param name="volumeName">
        /// The volume name.
        /// </param>
        /// <param name="vserver">
        /// The vserver.
        /// </param>
        /// <returns>
        /// Returns list of NDMP usernames.
        /// </returns>
        public IList<string> GetNDMPUsernames(string volumeName = null, string vserver = null)
        {
            // Left empty for Unknown node-scope mode or any failed lookup.
            List<string> list = new List<string>();
            NodeScopeMode nodeScopeMode = GetNodeScopeMode();
            if (nodeScopeMode == NodeScopeMode.Enabled)
            {
                // The per-node path yields at most one name: the NDMP user-id configured on the
                // node that owns the volume's aggregate.
                string nodeName = GetNodeFromVolume(volumeName, vserver);

                if (!string.IsNullOrEmpty(nodeName))
                {
                    string username = GetNdmpUsername(nodeName);

                    if (!string.IsNullOrEmpty(username))
                    {
                        list.Add(username);
                    }
                }
            }
            else if (nodeScopeMode == NodeScopeMode.Disabled)
            {
                try
                {
                    // Lists the vserver's user accounts sorted by name. Distinct then removes
                    // repeated names and, on in-memory sequences, keeps the sorted order.
                    IEnumerable<string> usernamesByVserver =
                        ontapProxy.NcUser.Get_ByName(
                            null, // application
                            new[] { vserver }, // vserver
                            null, // user-name
                            null, // authentication-method
                            null, // role-name
                            null, // locked
                            null, // account-info
                            new[] { _controller }).OrderBy(u => u.UserName).Select(u => u.UserName.ToString()).Distinct();

                    list.AddRange(usernamesByVserver);
                }
                catch (Exception ex)
                {
                    this.Log().Error("Unable to get users for vserver {0}", vserver);
                }
            }

            return list;
        }

        /// <summary>
        /// Get the node scope mode
        /// </summary>
        /// <returns>
        /// Enabled before 8.2 or if enabled, Disabled if disabled, otherwise Unknown
        /// </returns>
        private NodeScopeMode GetNodeScopeMode()
        {
            // Checked first, so pre-1.20 systems report Enabled without any CLI call, even on
            // non-cluster connections.
            if (IsBefore82)
            {
                return NodeScopeMode.Enabled;
            }

            // Without a cluster connection the CLI is not tried and the mode is Unknown, which
            // makes both public NDMP lookups return empty lists.
            if (!IsClusterConnection)
            {
                return NodeScopeMode.Unknown;
            }

            try
            {
                // per node
                SystemCli systemCli = new SystemCli();
                systemCli.Args = new[] { "system", "services", "ndmp", "node-scope-mode", "status" };
                systemCli.Priv = "admin";

                XmlDocument request = CreateXmlDocument(systemCli);
                XmlDocument response = ontapProxy.NcSystemApi.Invoke_xml(request, null, new[] { _controller }).FirstOrDefault();

                if (response != null && response.HasChildNodes)
                {
                    XmlNode resultValue = response.SelectSingleNode("/results/cli-result-value");
                    if (resultValue != null && resultValue.InnerText.Equals("1"))
                    {
                        // success
                        XmlNode cliOutput = response.SelectSingleNode("/results/cli-output");
                        if (cliOutput != null && !string.IsNullOrEmpty(cliOutput.InnerText))
                        {
                            // Plain substring test. Output containing "enabled" maps to Enabled,
                            // and any other successful, non-empty output maps to Disabled.
                            // "disabled" does not contain "enabled", so it lands on Disabled.
                            if (cliOutput.InnerText.Contains("enabled"))
                            {
                                return NodeScopeMode.Enabled;
                            }

                            return NodeScopeMode.Disabled;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Error("Unable to get NDMP node-scope-mode status");
            }

            // Reached after a failed call, a result value other than "1" or empty CLI output.
            return NodeScopeMode.Unknown;
        }

        /// <summary>
        /// Runs "system services ndmp show" for one node, limited to the user-id field, and returns
        /// the trimmed text that follows the node name on its row. It returns null on a non-cluster
        /// connection, on failure or when the value is empty.
        /// </summary>
        private string GetNdmpUsername(string node)
        {
            if (!IsClusterConnection)
            {
                return null;
            }

            try
            {
                // per node
                SystemCli systemCli = new SystemCli();
                systemCli.Args = new[] { "system", "services", "ndmp", "show", "-node", node, "-fields", "user-id" };
                systemCli.Priv = "admin";

                XmlDocument request = CreateXmlDocument(systemCli);
                XmlDocument response = ontapProxy.NcSystemApi.Invoke_xml(request, null, new[] { _controller }).FirstOrDefault();

                if (response != null && response.HasChildNodes)
                {
                    XmlNode resultValue = response.SelectSingleNode("/results/cli-result-value");
                    if (resultValue != null && resultValue.InnerText.Equals("1"))
                    {
                        // get ndmp username
                        XmlNode cliOutput = response.SelectSingleNode("/results/cli-output");
                        if (cliOutput != null && !string.IsNullOrEmpty(cliOutput.InnerText))
                        {
                            // Takes the text after the first occurrence of the node name up to the
                            // next CRLF. For a row "node1   backup\r\n" this gives "   backup",
                            // trimmed to "backup".
                            int start = cliOutput.InnerText.IndexOf(node);
                            start += node.Length;
                            int end = cliOutput.InnerText.IndexOf("\r\n", start);
                            int length = end - start;
                            string username = cliOutput.InnerText.Substring(start, length);
                            username = username.Trim();

                            if (!string.IsNullOrEmpty(username))
                            {
                                return username;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Error("Unable to get NDMP username for node {0}", node);
            }

            return null;
        }

        public bool IsClusterConnection
        {
            get
            {
                // True only for the Responder connection type. The NDMP CLI lookups, node
                // resolution and the node-info branch of GetControllerInfo depend on it.
                return _controller.GetConnectionType() == ConnectionType.Responder;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Finds which node serves a volume by reading the volume's containing aggregate and then
        /// that aggregate's owner. It returns null on a non-cluster connection, when either lookup
        /// finds nothing, or on any exception. EmsLog then logs only locally.
        /// </summary>
        private string GetNodeFromVolume(string volume, string vserver)
        {
            if (!IsClusterConnection)
            {
                return null;
            }

            try
            {
                // Sent as the query argument with an empty VolumeIdAttributes group, which is the
                // group read below for the aggregate name.
                VolumeAttributes queryVolumeAttributes = new VolumeAttributes();
                VolumeIdAttributes idattributes = new VolumeIdAttributes();
                queryVolumeAttributes.VolumeIdAttributes = idattributes;

                // Only the first matching volume is used.
                VolumeAttributes volumeInfo =
                    ontapProxy.NcVol.Get_ByName(
                        new[] { volume }, // volume,
                        null, // volume-attributes
                        new[] { vserver }, // vserver
                        queryVolumeAttributes, // query
                        null, // desired_attributes
                        new[] { _controller }).FirstOrDefault(); // controllers

                if (volumeInfo == null)
                {
                    this.Log().Error("unable to get volume {0} on vserver {1}", volume, vserver);
                    return null;
                }

                // Same pattern for the aggregate: the query carries an empty ownership group,
                // whose OwnerName is read below.
                AggrAttributes queryAttributes = new AggrAttributes();
                AggrOwnershipAttributes ownerAttributes = new AggrOwnershipAttributes();
                queryAttributes.AggrOwnershipAttributes = ownerAttributes;

                AggrAttributes aggrInfo =
                    ontapProxy.NcAggr.Get_ByName(
                        new[] { volumeInfo.VolumeIdAttributes.ContainingAggregateName.ToString() }, // aggr
                        queryAttributes, // query
                        new[] { _controller }).FirstOrDefault(); // controllers

                if (aggrInfo == null)
                {
                    this.Log().Error("Unable to get the aggr {0}", volumeInfo.VolumeIdAttributes.ContainingAggregateName.ToString());
                    return null;
                }

                // The aggregate's owner is the node name used by the NDMP and EMS calls.
                string nodeName = aggrInfo.AggrOwnershipAttributes.OwnerName.ToString();
                return nodeName;
            }
            catch (Exception ex)
            {
                this.Log().Error("unable to get aggr name for volume");
            }

            return null;
        }

        /// <summary>
        /// Finds a node's management address by listing every network interface on the controller
        /// and filtering in memory. It returns null, with a log entry, when nothing matches or the
        /// address does not parse.
        /// </summary>
        private IPAddress GetNodeAddressFromNode(string node)
        {
            try
            {
                // filter all the network interface name attributes' fields by attribute
                var netInterfaces =
                    ontapProxy.NcNetInterface.Get_ByName(
                        null, // id
                        null, // vserver
                        null, // vserver-type
                        null, // dns-domain-name
                        null, // role
                        null, // net-interface-info
                        null, // data-protocols
                        new[] { _controller }); // controllers

                // All three must match exactly: current node equal to the given name, operational
                // status "up", and role "node_mgmt". When several interfaces qualify, the first
                // one wins.
                var matches =
                    netInterfaces.Where(
                        i => i.CurrentNode.Equals(node) && i.OperationalStatus.Equals("up") && i.Role.Equals("node_mgmt"));

                var nodeNetInterface = matches.FirstOrDefault();

                if (nodeNetInterface != null)
                {
                    IPAddress ipAddress;
                    if (IPAddress.TryParse(nodeNetInterface.Address.ToString(), out ipAddress))
                    {
                        return ipAddress;
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Error("unable to get node management interface for node");
                this.Log().Error(ex.ToString());
            }

            // Logged on every path that returns no address, including after an exception.
            this.Log().Error("Unable to find address for node {0}", node);
            return null;
        }

        /// <summary>
        /// Writes a message to the local log at the matching level. When a node is given, it also
        /// posts the message to that node's EMS log, tagged with this host, the product name and
        /// the informational version.
        /// </summary>
        private void EmsLog(string text, EmsLogLevel level, string node)
        {
            // The machine name is the fallback in case the DNS host name lookup throws.
            string hostname = Environment.MachineName;
            try
            {
                hostname = System.Net.Dns.GetHostName();
            }
            catch (Exception)
            {
                this.Log().Warn("Could not get hostname");
            }

            string product = AssemblyUtil.GetAssemblyAttribute<System.Reflection.AssemblyProductAttribute>(a => a.Product);
            string version = AssemblyUtil.GetAssemblyAttribute<System.Reflection.AssemblyInformationalVersionAttribute>(
                    a => a.InformationalVersion);

            // Levels without their own case, such as INFO, go to Info.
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

            // With a null or empty node, e.g. after GetNodeFromVolume failed, the message is only
            // logged locally.
            if (string.IsNullOrEmpty(node))
            {
                return;
            }

            try
            {
                // The sequence number is always 0, and the level sent is the enum's numeric value.
                // A failure here is logged and swallowed, so it never changes the outcome of the
                // restore that called it.
                ontapProxy.NcEmsAutosupportLog.Invoke(
                    hostname, // source
                    0, // seqnum
                    product, // source version
                    version, // dest
                    level.ToString(), // category
                    text, // event
                    (int)level, // log level
                    node, // node message destination
                    new[] { _controller });
            }
            catch (Exception ex)
            {
                this.Log().Error("Error logging to EMS");
            }
        }

        /// <summary>
        /// Builds the cached ControllerInfo. Connection details are always filled in. A cluster
        /// connection then adds node system details, and any other connection adds only the vserver
        /// name. A failed lookup leaves those extra fields unset instead of failing the property.
        /// </summary>
        private ControllerInfo GetControllerInfo()
        {
            ControllerInfo ret =
                new ControllerInfo
                    {
                        IpAddress = _controller.Address.ToString(),
                        Port = _controller.Port,
                        Protocol = _controller.Protocol.ToString(),
                        Version = _controller.Version,
                        ConnectionType = _controller.GetConnectionType().ToString()
                    };

            if (IsClusterConnection)
            {
                try
                {
                    // Only the first node returned is described, even when the cluster has
                    // several.
                    var info = ontapProxy.NcNodeInfo.Get_ByName(null, null, new[] { _controller }).FirstOrDefault();

                    if (info != null)
                    {
                        ret.SystemName = info.SystemName.ToString();
                        ret.BoardType = info.BoardType.ToString();
                        ret.SerialNumber = info.SystemSerialNumber.ToString();
                        ret.SystemId = info.SystemId.ToString();
                        ret.SystemModel = info.SystemModel.ToString();
                        ret.Type = info.SystemMachineType.ToString();
                    }
                }
                catch (Exception ex)
                {
                    this.Log().Error("Error getting configuration info");
                }
            }
            else // cluster vserver api
            {
                try
                {
                    // Likewise, only the first vserver returned supplies SystemName.
                    var info = ontapProxy.NcVserver.Get_ByName(null, null, null, new[] { _controller }).FirstOrDefault();

                    if (info != null)
                    {
                        ret.SystemName = info.VserverName.ToString();
                    }
                }
                catch (Exception ex)
                {
                    this.Log().Error("Could not get vserver info for GetControllerInfo");
                }
            }

            return ret;
        }

        /// <summary>
        /// Searches a volume's snapshots, newest access time first, for a file at sourcepath and
        /// returns the first snapshot that has it. snapshotName stays empty and the result is false
        /// when listing fails or no snapshot holds the file. Each candidate costs one file lookup
        /// call. Mirror recovery calls this on the destination controller.
        /// </summary>
        private bool TryFindFileInSnapshots(VolumeConfig volumeConfig, string sourcepath, out string snapshotName)
        {
            snapshotName = string.Empty;
            IEnumerable<global::DataONTAP.C.Types.Snapshot.SnapshotInfo> snapshots;
            try
            {
                snapshots = ontapProxy.NcSnapshot.Get_ByName(new[] { volumeConfig.Volume }, null, new[] { volumeConfig.VfilerOrVserver }, null, new[] { _controller });
            }
            catch (Exception ex)
            {
                this.Log().Error("Exception getting snapshots " + ex);
                return false;
            }

            // sort by access time, newest first, and look through the snapshots.
            snapshots = snapshots.OrderByDescending(s => s.AccessTimeDT);
            foreach(var snapshot in snapshots)
            {
                string snapshotPath = GetSnapshotFullPath(volumeConfig.Volume, snapshot.Name.ToString(), sourcepath);
                // The lookup uses the snapshot's own vserver rather than volumeConfig's.
                if(FileExists(snapshotPath, snapshot.Vserver.ToString()))
                {
                    snapshotName = snapshot.Name.ToString();
                    return true;
                }
            }

            // did not find it in any snapshots
            return false;
        }

        /// <summary>
        /// Any non-null file info means the path exists. Every exception, including a not-found
        /// error, is read as "absent" and only logged at debug level.
        /// </summary>
        protected override bool FileExists(string path, string vserver)
        {
            try
            {
                this.Log().Debug("looking for file {0}", path);
                var fileInfo = ontapProxy.NcFile.Get(path, vserver, new[] { _controller });
                if (fileInfo != null)
                {
                    this.Log().Debug("found file");
                    return true;
                }
            }
            catch(Exception ex)
            {
                this.Log().Debug("did not find file {0}", path);
            }

            return false;
        }

        /// <summary>
        /// In-place restore: find the newest snapshot of this volume that holds the file, announce
        /// the restore through EMS on the owning node, run the snapshot file restore under the
        /// process-wide lock, then report success, or a failure carrying the logged message and the
        /// exception.
        /// </summary>
        protected override RecoveryResult RecoverFileFromSnapshot(VolumeConfig volumeConfig, RecoveryQueueWorkItem item)
        {
            this.Log().Debug("begin RecoverFileFromSnapshot()");
            string sourcepath = item.SourceFilePath;
            string destpath = item.DestFilePath;

            string snapshotName;
            // When no snapshot holds the file, no restore is attempted and no EMS message is sent.
            if (!TryFindFileInSnapshots(volumeConfig, sourcepath, out snapshotName))
            {
                return new RecoveryResult(false, new RecoveryError("File not found in snapshots"));
            }

            // Resolved once, so the start, success and error messages all go to the same node.
            string node = GetNodeFromVolume(volumeConfig.Volume, volumeConfig.VfilerOrVserver);

            string uilogmessage = string.Format(
                "Snapshot File Restore: from {0} to {1} on vserver {2}, volume {3}, snapshot {4}, user file {5}",
                sourcepath,
                destpath,
                volumeConfig.VfilerOrVserver,
                volumeConfig.Volume,
                snapshotName,
                item.Blob.Filename);

            this.EmsLog(uilogmessage, EmsLogLevel.INFO, node);

            RecoveryResult res;
            try
            {
                // GaldaLor has indicated that they don't want us to make more than one 
                // in-place file restore call at a time.  It can cause corruption of 
                // the system's snapshots.
                lock (SyncSnapRestore)
                {
                    // The GlobalValidator argument is null. The lock covers only this call, not
                    // the EMS logging around it.
                    this.ontapProxy.NcSnapshotFile.Restore(
                        sourcepath,
                        snapshotName,
                        destpath,
                        null, // GlobalValidator
                        volumeConfig.Volume,
                        volumeConfig.VfilerOrVserver,
                        new[] { this._controller });
                }

                this.EmsLog("Snapshot File Restore: successful", EmsLogLevel.INFO, node);
                res = new RecoveryResult(true);
            }
            catch (Exception ex)
            {
                string log = string.Format(
                    "Snapshot File Restore: Error, from {0} to {1} on vserver {2}, volume {3}, snapshot {4}, user file {5}",
                    sourcepath,
                    destpath,
                    volumeConfig.VfilerOrVserver,
                    volumeConfig.Volume,
                    snapshotName,
                    item.Blob.Filename);

                this.EmsLog(log, EmsLogLevel.ERROR, node);

                this.Log().Error(ex.ToString());
                // The error text repeats the context of the start message, so a failure can be
                // matched to its request.
                res = new RecoveryResult(false, new RecoveryError(log, ex));
            }

            return res;
        }

        /// <summary>
        /// Returns true only when the configured volume is found on its vserver and its state is
        /// exactly "online". A missing volume, any other state or an exception gives false.
        /// </summary>
        protected override bool IsVolumeOnline(VolumeConfig volumeConfig)
        {
            VolumeAttributes queryVolumeAttributes = new VolumeAttributes
                                                         {
                                                             Name = string.Empty,
                                                             Vserver =
                                                                 string.Empty,
                                                             VolumeStateAttributes
                                                                 =
                                                                 new
                                                                 VolumeStateAttributes
                                                                 {
                                                                     State
                                                                         =
                                                                         string
                                                                         .Empty
                                                                 }
                                                         };

            // query for a specific volume to get extra attributes than GetVolumes()
            try
            {
                VolumeAttributes v = ontapProxy.NcVol.Get_ByName(
                    new[] { volumeConfig.Volume }, // volume-name
                    null, // volume-attributes
                    new[] { volumeConfig.VfilerOrVserver }, // vfiler
                    queryVolumeAttributes, // filter
                    null, // desired_attributes
                    new[] { _controller }).FirstOrDefault(); // controllers

                if (v != null && v.VolumeStateAttributes.State.Equals("online"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.Log().Error("Unable to get volume status for {0} on vserver {1}", volumeConfig.Volume, volumeConfig.VfilerOrVserver);
            }

            return false;
        }

        /// <summary>
        /// Lists the volumes on this connection that are online, read-write and neither a vserver
        /// root nor a node root, sorted by vserver and then name. It returns null, not an empty
        /// list, when the API call fails.
        /// </summary>
        public IList<IVolume> GetVolumes()
        {
            VolumeAttributes queryVolumeAttributes = new VolumeAttributes
                                                         {
                                                             Name = string.Empty,
                                                             Vserver =
                                                                 string.Empty,
                                                             VolumeStateAttributes
                                                                 =
                                                                 new
                                                                 VolumeStateAttributes
                                                                 {
                                                                     IsVserverRoot = true,
                                                                     IsNodeRoot
                                                                         =
                                                                         true,
                                                                     State
                                                                         =
                                                                         string
                                                                         .Empty
                                                                 },
                                                                                     VolumeIdAttributes =
                                                                                         new VolumeIdAttributes
                                                                                             {
                                                                                                 Type = string
                                                                                                            .Empty
                                                                                             }
                                                         };

            IEnumerable<VolumeAttributes> volumes;
            try
            {
                volumes =
                    ontapProxy.NcVol.Get_ByName(
                        null, // volume-name
                        null, // volume-attributes
                        null, // vfiler
                        queryVolumeAttributes, // filter
                        null, // desired_attributes
                        new[] { _controller }); // controllers
            }
            catch (Exception ex)
            {
                this.Log().Error("Unable to get volumes");
                return null;
            }

            // filter out vserver root and node root and non-online and non-read-write volumes
            volumes = from v in volumes
                      where
                          v.VolumeStateAttributes.IsVserverRoot == false
                          && v.VolumeStateAttributes.IsNodeRoot == false
                          && v.VolumeStateAttributes.State.Equals("online")
                          && v.VolumeIdAttributes.Type.Equals("rw")
                      orderby v.Vserver, v.Name
                      select v;

            // Each result carries only the volume name and its vserver.
            List<IVolume> list = new List<IVolume>();
            foreach (VolumeAttributes v in volumes)
            {
                VolumeCMode vol = new VolumeCMode()
                                      {
                                          Name = v.Name,
                                          VfilerOrVserver = v.Vserver
                                      };
                list.Add(vol);
            }

            return list;
        }

        /// <summary>
        /// Creates a snapshot named "testToolSnapshot." followed by the local time in round-trip
        /// ("o") format, which includes fractional seconds and the UTC offset, and returns that
        /// name. Exceptions from the API call are not caught here.
        /// </summary>
        public string CreateSnapshot(string volume, string vserver = null)
        {
            DateTime now = DateTime.Now;
            string snapshotName = string.Format("testToolSnapshot.{0:o}", now);
            ontapProxy.NcSnapshot.New_Flexvol(
                volume, // volume
                snapshotName, // snapshot
                null, // snapmirror-label
                "testToolSnapshot", // comment
                vserver, // vserver
                new[] { _controller });

            return snapshotName;
        }

        /// <summary>
        /// Serializes an XmlSerializer-compatible object into a new XmlDocument through a writer
        /// from the navigator's AppendChild. The empty default namespace and the empty prefix
        /// mapping keep xmlns:xsi and xmlns:xsd off the root element. The document is complete only
        /// once the writer is disposed, which the using block does.
        /// </summary>
        private static XmlDocument CreateXmlDocument(object obj)
        {
            var document = new XmlDocument();
            var navigator = document.CreateNavigator();
            using (var writer = navigator.AppendChild())
            {
                var serializer = new XmlSerializer(obj.GetType(), string.Empty);
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                namespaces.Add(string.Empty, string.Empty);
                serializer.Serialize(writer, obj, namespaces);
            }

            return document;
        }

        /// <summary>
        /// Lists data-protection relationships as SnapConfig entries describing the destination
        /// side, sorted by destination location. It returns null below API 1.20 on a non-cluster
        /// connection, or when the call or the conversion throws.
        /// </summary>
        public IList<SnapConfig> GetSnapMirrors()
        {
            if (IsBefore82 && !IsClusterConnection)
            {
                return null;
            }

            List<SnapConfig> list = new List<SnapConfig>();
            try
            {
                var snapmirrors =
                    ontapProxy.NcSnapmirror.Get_ByName(
                        null, // query
                        null, // query-destination_location
                        null, // query-destination_vserver
                        null, // query-destination_volume
                        null, // query-tries
                        null, // query-options
                        null, // query-source_cluster
                        null, // query-temp_snapshot
                        null, // query-mirror_state
                        null, // query-schedule
                        new[] { _controller },
                        null);

                // The filter compares the relationship type text with the enum member's name, so
                // the text must match that name exactly.
                snapmirrors =
                    snapmirrors.Where(
                        sm =>
                        sm.RelationshipType.Equals(RelationshipType.DataProtection.ToString()))
                    .OrderBy(sm => sm.DestinationLocation);

                foreach (var sm in snapmirrors)
                {
                    SnapConfig snap = new SnapConfig
                                          {
                                              Destination = sm.DestinationLocation.ToString(),
                                              Volume = sm.DestinationVolume.ToString(),
                                              VfilerOrVserver = sm.DestinationVserver.ToString()
                                          };

                    list.Add(snap);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error("unable to get SnapMirrors");
                return null;
            }

            return list;
        }

        /// <summary>
        /// Same query as GetSnapMirrors; only the relationship type kept, Vault, differs.
        /// </summary>
        public IList<SnapConfig> GetSnapVaults()
        {
            if (IsBefore82 && !IsClusterConnection)
            {
                return null;
            }

            List<SnapConfig> list = new List<SnapConfig>();
            try
            {
                var snapvaults =
                    ontapProxy.NcSnapmirror.Get_ByName(
                        null, // query
                        null, // query-destination_location
                        null, // query-destination_vserver
                        null, // query-destination_volume
                        null, // query-tries
                        null, // query-options
                        null, // query-source_cluster
                        null, // query-temp_snapshot
                        null, // query-mirror_state
                        null, // query-schedule
                        new[] { _controller },
                        null);

                snapvaults =
                    snapvaults.Where(
                        sv =>
                        sv.RelationshipType.Equals(RelationshipType.Vault.ToString()))
                    .OrderBy(sv => sv.DestinationLocation);

                foreach (var sv in snapvaults)
                {
                    SnapConfig snap = new SnapConfig
                                          {
                                              Destination = sv.DestinationLocation.ToString(),
                                              Volume = sv.DestinationVolume.ToString(),
                                              VfilerOrVserver = sv.DestinationVserver.ToString()
                                          };

                    list.Add(snap);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error("unable to get SnapVaults");
                return null;
            }

            return list;
        }

        /// <summary>
        /// Recovers a file from a mirror or vault destination. It connects to the destination
        /// controller, requires the destination volume to be online, finds the newest destination
        /// snapshot that holds the file, then copies that file over NDMP back into this volume.
        /// Early failures return an unsuccessful result without any EMS message, while the copy
        /// itself is bracketed by EMS messages on this volume's node.
        /// </summary>
        protected override RecoveryResult RecoverFileFromSnapConfig(VolumeConfig volumeConfig, SnapConfig snapConfig, RecoveryQueueWorkItem item)
        {
            this.Log().Debug("begin RecoverFileFromSnapConfig()");
            string sourcepath = item.SourceFilePath;
            string destpath = item.DestFilePath;

            CmodeController dest;
            try
            {
                // A new controller object for the destination connection. A connection failure
                // comes back as a failed result with the exception attached.
                dest = ControllerUtil.GetCmodeController(snapConfig.Connection);
            }
            catch (Exception ex)
            {
                string log = string.Format("Unable to connect to destination controller: {0}", snapConfig.Connection.Hostname);
                this.Log().Error(log);
                RecoveryResult failure = new RecoveryResult(false, new RecoveryError(log, ex));
                return failure;
            }

            // The SnapConfig serves as the volume config here, so its Volume and VfilerOrVserver
            // name the destination volume.
            if (!dest.IsVolumeOnline(snapConfig))
            {
                string log = string.Format(
                    "{0} Destination Volume {1} on Vserver {2} is offline",
                    snapConfig.Type,
                    snapConfig.Volume,
                    snapConfig.VfilerOrVserver);

                this.Log().Warn(log);

                RecoveryResult failure = new RecoveryResult(false, new RecoveryError(log));
                return failure;
            }

            string snapshotName;
            // Searched on the destination controller, because the snapshots belong to the
            // destination volume.
            if (!dest.TryFindFileInSnapshots(snapConfig, sourcepath, out snapshotName))
            {
                return new RecoveryResult(false, new RecoveryError("Unable to find file in Snapshots"));
            }

            // The NDMP source is the file inside the chosen snapshot's .snapshot directory of the
            // destination volume, prefixed by that volume's vserver.
            string sourcefile = PathUtil.PathCombine(snapConfig.VfilerOrVserver, snapConfig.Volume, ".snapshot", snapshotName, sourcepath);
            // destpath is expected to contain "/". The folder is everything before the last one,
            // e.g. "dir/sub/file.txt" gives "dir/sub". destlocation names that folder, and the
            // full source and destination file paths go to NdmpCopy separately.
            string destinationFolder = destpath.Substring(0, destpath.LastIndexOf('/'));
            string destlocation = PathUtil.PathCombine(volumeConfig.VfilerOrVserver, volumeConfig.Volume, destinationFolder);

            string source = GetVolumeFullPath(volumeConfig.Volume, sourcepath);
            string destFile = GetVolumeFullPath(volumeConfig.Volume, destpath);

            string node = GetNodeFromVolume(volumeConfig.Volume, volumeConfig.VfilerOrVserver);
            string uilogmessage = string.Format(
                "{0} File Restore: NDMP copy from {1} at {2} to {3} at {4}, user file {5}",
                snapConfig.Type,
                snapConfig.NdmpCredential.Hostname,
                sourcefile,
                volumeConfig.NdmpCredential.Hostname,
                destlocation,
                item.Blob.Filename);

            this.EmsLog(uilogmessage, EmsLogLevel.INFO, node);

            // copy destination filer source data to this destination filer
            RecoveryResult res = NdmpCopy(
                snapConfig.NdmpCredential,
                sourcefile,
                volumeConfig.NdmpCredential,
                destlocation,
                source,
                destFile,
                volumeConfig.VfilerOrVserver);

            if (res.IsSuccessful)
            {
                string success = string.Format("{0} File Restore: successful", snapConfig.Type);
                this.EmsLog(success, EmsLogLevel.INFO, node);
            }
            else
            {
                string error = string.Format(
                    "{0} File Restore: Error, from NDMP {1} at {2} to {3} at {4}, user file {5}",
                    snapConfig.Type,
                    snapConfig.NdmpCredential.Hostname,
                    sourcefile,
                    volumeConfig.NdmpCredential.Hostname,
                    destlocation,
                    item.Blob.Filename);
                this.EmsLog(error, EmsLogLevel.ERROR, node);
            }

            return res;
        }

        protected override void RenameFile(string sourceFilename, string destFilename, string vserver)
        {
            // Renames within the given vserver through the file API; exceptions reach the caller.
            ontapProxy.NcFile.Rename(sourceFilename, destFilename, vserver, new[] { _controller });
        }

        #endregion
    }
}
