// Stand-in for the controller toolkit's proxy (namespace DataONTAP.Proxy): the Proxy that hands
// out the cmdlet groups, the error that a cmdlet throws, the controller connections and the
// connect cmdlets. The storage-controller library names the 7-Mode connection NaController next
// to this namespace, so the 7-Mode connect cmdlet group is NaControllerCmdlets here. The on-disk
// format of the controllers is in README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using GaldaLor.Ontapi;
using GaldaLor.Ontapi.Filer;

namespace DataONTAP.Proxy
{
    /// <summary>
    /// The error a cmdlet throws: its error records (the toolkit exception in each) and the verbose
    /// messages it wrote.
    /// </summary>
    public class ProxyCmdletException : Exception
    {
        public ProxyCmdletException(Exception error)
            : base(error.Message, error)
        {
            Error = new List<ErrorRecord> { new ErrorRecord(error) };
            Verbose = new List<VerboseRecord>();
        }

        public IList<ErrorRecord> Error { get; private set; }

        public IList<VerboseRecord> Verbose { get; private set; }
    }

    /// <summary>
    /// Runs a cmdlet body: toolkit and file errors become a ProxyCmdletException.
    /// </summary>
    internal static class Cmdlet
    {
        public static T Run<T>(Func<T> body)
        {
            try
            {
                return body();
            }
            catch (NaException e)
            {
                throw new ProxyCmdletException(e);
            }
            catch (IOException e)
            {
                throw new ProxyCmdletException(new NaApiFailedException(e.Message));
            }
            catch (UnauthorizedAccessException e)
            {
                throw new ProxyCmdletException(new NaApiFailedException(e.Message));
            }
        }

        public static void Run(Action body)
        {
            Run<object>(() => { body(); return null; });
        }

        public static NaController One(IEnumerable<NaController> controllers)
        {
            var controller = controllers == null ? null : controllers.FirstOrDefault();
            if (controller == null)
            {
                throw new NaApiFailedException("No controller given");
            }
            return controller;
        }
    }

    /// <summary>
    /// A connection to a controller; 7-Mode connections are of this type.
    /// </summary>
    public class NaController
    {
        public enum ConnectAttributes
        {
            Quick
        }

        private readonly ConnectionType _connectionType;

        internal NaController(Filer filer, string vfilerOrVserver, ConnectionType connectionType)
        {
            Filer = filer;
            VfilerOrVserver = string.IsNullOrEmpty(vfilerOrVserver) ? null : vfilerOrVserver;
            _connectionType = connectionType;
        }

        internal Filer Filer { get; private set; }

        internal string VfilerOrVserver { get; private set; }

        public IPAddress Address
        {
            get
            {
                IPAddress address;
                return IPAddress.TryParse(Filer.Address, out address) ? address : IPAddress.None;
            }
        }

        public int Port
        {
            get { return 443; }
        }

        public string Protocol
        {
            get { return "HTTPS"; }
        }

        public string Version
        {
            get { return Filer.Config.Version; }
        }

        public ConnectionType GetConnectionType()
        {
            return _connectionType;
        }

        /// <summary>
        /// Opens the controller at the address and checks the management login.
        /// </summary>
        internal static Filer Login(string address, PSCredential credential)
        {
            Filer filer = Filer.Open(address);
            var login = credential == null ? null : credential.GetNetworkCredential();
            if (login == null || !Filer.Matches(filer.Config.Login, login.UserName, login.Password))
            {
                throw new NaAuthException(string.Format("Incorrect credentials for {0}", address));
            }
            return filer;
        }
    }

    public sealed class NaControllerCmdlets
    {
        /// <summary>
        /// Connects to a 7-Mode controller; a C-mode controller gives no connection.
        /// </summary>
        public IEnumerable<NaController> Connect(string name, PSCredential credential = null, string vfiler = null,
            NaController.ConnectAttributes attributes = NaController.ConnectAttributes.Quick)
        {
            return Cmdlet.Run(() =>
            {
                Filer filer = NaController.Login(name, credential);
                if (filer.IsCmode)
                {
                    return new NaController[0];
                }
                return new[] { new NaController(filer, vfiler, string.IsNullOrEmpty(vfiler) ? ConnectionType.Filer : ConnectionType.Vfiler) };
            });
        }
    }

    /// <summary>
    /// The C-mode connect cmdlet.
    /// </summary>
    public sealed class NcController
    {
        public enum ConnectAttributes
        {
            Quick
        }

        /// <summary>
        /// Connects to C-mode controllers, to the cluster or, with a vserver, to that vserver; a
        /// 7-Mode controller gives no connection.
        /// </summary>
        public IEnumerable<GaldaLor.Ontapi.Filer.C.NcController> Connect(string[] name, PSCredential credential = null,
            string vserver = null, ConnectAttributes attributes = ConnectAttributes.Quick)
        {
            return Cmdlet.Run(() => name.Select(n => NaController.Login(n, credential))
                .Where(f => f.IsCmode)
                .Select(f => new GaldaLor.Ontapi.Filer.C.NcController(f, vserver))
                .ToList());
        }
    }

    /// <summary>
    /// The toolkit as one object per runspace, with a property per cmdlet group.
    /// </summary>
    public sealed class Proxy
    {
        public Proxy(Runspace runspace)
        {
            NaController = new NaControllerCmdlets();
            NaSystemInfo = new NaSystemInfo();
            NaRole = new NaRole();
            NaGroup = new NaGroup();
            NaUser = new NaUser();
            NaEmsAutosupportLog = new NaEmsAutosupportLog();
            NaSnapshotFile = new NaSnapshotFile();
            NaSnapshot = new NaSnapshot();
            NaFile = new NaFile();
            NaVol = new NaVol();
            NaSnapmirror = new NaSnapmirror();
            NaSnapvault = new NaSnapvault();
            NaLicense = new NaLicense();
            NaNdmpCopy = new NaNdmpCopy();
            NcController = new NcController();
            NcNetInterface = new NcNetInterface();
            NcSystemApi = new NcSystemApi();
            NcUser = new NcUser();
            NcVol = new NcVol();
            NcAggr = new NcAggr();
            NcEmsAutosupportLog = new NcEmsAutosupportLog();
            NcNodeInfo = new NcNodeInfo();
            NcVserver = new NcVserver();
            NcSnapshot = new NcSnapshot();
            NcSnapshotFile = new NcSnapshotFile();
            NcFile = new NcFile();
            NcSnapmirror = new NcSnapmirror();
        }

        public NaControllerCmdlets NaController { get; private set; }
        public NaSystemInfo NaSystemInfo { get; private set; }
        public NaRole NaRole { get; private set; }
        public NaGroup NaGroup { get; private set; }
        public NaUser NaUser { get; private set; }
        public NaEmsAutosupportLog NaEmsAutosupportLog { get; private set; }
        public NaSnapshotFile NaSnapshotFile { get; private set; }
        public NaSnapshot NaSnapshot { get; private set; }
        public NaFile NaFile { get; private set; }
        public NaVol NaVol { get; private set; }
        public NaSnapmirror NaSnapmirror { get; private set; }
        public NaSnapvault NaSnapvault { get; private set; }
        public NaLicense NaLicense { get; private set; }
        public NaNdmpCopy NaNdmpCopy { get; private set; }
        public NcController NcController { get; private set; }
        public NcNetInterface NcNetInterface { get; private set; }
        public NcSystemApi NcSystemApi { get; private set; }
        public NcUser NcUser { get; private set; }
        public NcVol NcVol { get; private set; }
        public NcAggr NcAggr { get; private set; }
        public NcEmsAutosupportLog NcEmsAutosupportLog { get; private set; }
        public NcNodeInfo NcNodeInfo { get; private set; }
        public NcVserver NcVserver { get; private set; }
        public NcSnapshot NcSnapshot { get; private set; }
        public NcSnapshotFile NcSnapshotFile { get; private set; }
        public NcFile NcFile { get; private set; }
        public NcSnapmirror NcSnapmirror { get; private set; }
    }
}

namespace GaldaLor.Ontapi.Filer.C
{
    /// <summary>
    /// A connection to a C-mode controller: the cluster, or one vserver of it.
    /// </summary>
    public sealed class NcController : global::DataONTAP.Proxy.NaController
    {
        internal NcController(Filer filer, string vserver)
            : base(filer, vserver, string.IsNullOrEmpty(vserver) ? ConnectionType.Responder : ConnectionType.Vserver)
        {
        }

        public int OntapiMajorVersion
        {
            get { return OntapiVersion(0); }
        }

        public int OntapiMinorVersion
        {
            get { return OntapiVersion(1); }
        }

        private int OntapiVersion(int part)
        {
            string[] parts = (Filer.Config.OntapiVersion ?? "1.0").Split('.');
            int value;
            return parts.Length > part && int.TryParse(parts[part], out value) ? value : 0;
        }
    }
}
