/*
 * Runs controller access end to end against JSON files and folder trees under a temporary root
 * that DATAONTAP_STANDIN points at. The constructor writes a C-mode and a 7-Mode controller.json.
 * Tests then add files under vol/<volume> and snapshot folders whose last-write time orders them,
 * and read results back from the same tree or from ems.log and ndmpd.log. Get obtains a controller
 * through ControllerUtil.GetController, which caches it, and Recover builds a ServiceConfiguration
 * and a work item and runs RecoverFile. Because the environment variable is process-wide and
 * controllers are cached, parallel runs are turned off for this assembly.
 */
using System;
using System.IO;
using System.Linq;
using DataONTAP.Proxy;
using GaldaLor.Ontapi;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Data.Service;
using GaldaLor.RecoveryManager.DataONTAP;
using GaldaLor.RecoveryManager.DataONTAP.Exceptions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GaldaLor.RecoveryManager.DataONTAP.Tests
{
    /// <summary>
    /// Each test builds its controllers in a new folder: a C-mode cluster at 127.0.0.1 (vserver
    /// svm1, primary volume home, SnapMirror destination mirror, SnapVault destination vault) and
    /// a 7-Mode controller at 127.0.0.2 (vol1, mirror, vault with qtree users).
    /// </summary>
    public class ControllerTests : IDisposable
    {
        private const string C = "127.0.0.1", Seven = "127.0.0.2";
        /// <summary>
        /// Relative path of the account folder inside a volume; it matches the
        /// /persistentstorage/bp/acct path that a work item with bp=bp and accountid=acct produces.
        /// </summary>
        private const string Dir = "persistentstorage/bp/acct/";
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// The constructor fills the SCOPE marker with true and one test rewrites it with false to
        /// switch ndmpNodeScopeMode. The volumes cover each case GetVolumes must filter: a vserver
        /// root, a node root, a dp volume and an offline one.
        /// </summary>
        private const string CmodeJson = @"{'mode':'cmode','login':{'username':'admin','password':'pw'},
 'ndmpLogins':[{'username':'ndmp','password':'np'}],'version':'8.3','ontapiVersion':'1.30',
 'system':{'name':'c1','model':'Model 1','serialNumber':'S1','systemId':'ID1','boardType':'B','machineType':'M'},
 'vservers':[{'name':'svm1','ndmpPreferredInterfaceRole':'intercluster,data'}],
 'nodes':[{'name':'node-01','ndmpUserId':'ndmp'},{'name':'node-02','ndmpUserId':'ndmp2'}],
 'aggregates':[{'name':'aggr1','node':'node-01'},{'name':'aggr2','node':'node-02'}],
 'interfaces':[{'address':'127.0.0.11','vserver':'c1','node':'node-01','role':'node_mgmt','status':'up'},
  {'address':'127.0.0.12','vserver':'c1','node':'node-02','role':'node_mgmt','status':'up'},
  {'address':'127.0.0.13','vserver':'svm1','node':'node-01','role':'data','status':'up'},
  {'address':'127.0.0.14','vserver':'svm1','node':'node-01','role':'cluster_mgmt','status':'up'}],
 'ndmpNodeScopeMode':SCOPE,
 'users':[{'name':'vsadmin','vserver':'svm1'},{'name':'backup','vserver':'svm1'},{'name':'backup','vserver':'svm1'},{'name':'x','vserver':'svm2'}],
 'volumes':[{'name':'vault','vserver':'svm1','aggregate':'aggr2'},{'name':'home','vserver':'svm1','aggregate':'aggr1'},
  {'name':'svm1_root','vserver':'svm1','vserverRoot':true},{'name':'vol0','vserver':'node-01','nodeRoot':true},
  {'name':'mirror','vserver':'svm1','type':'dp','aggregate':'aggr2'},{'name':'arch','vserver':'svm1','state':'offline'}],
 'relationships':[{'type':'vault','destination':'svm1:vault'},{'type':'data_protection','destination':'svm1:mirror'}]}";

        /// <summary>
        /// Roles grant NDMP rights through '*' or login-ndmp; the Readers group holds only api-*,
        /// so its user is never offered for NDMP.
        /// </summary>
        private const string SevenJson = @"{'mode':'7mode','login':{'username':'root','password':'pw'},
 'ndmpLogins':[{'username':'root','password':'np'}],'version':'8.1 7-Mode','ontapiVersion':'1.17',
 'system':{'name':'filer2','model':'Model 2','serialNumber':'S2','systemId':'ID2','boardType':'B2','machineType':'M2'},
 'roles':[{'name':'admin','capabilities':['*']},{'name':'bk','capabilities':['login-ndmp']},{'name':'ro','capabilities':['api-*']}],
 'groups':[{'name':'Admins','roles':['admin']},{'name':'Backup','roles':['bk','ro']},{'name':'Readers','roles':['ro']}],
 'users':[{'name':'zed','groups':['Backup']},{'name':'amy','groups':['Admins']},{'name':'bob','groups':['Readers']}],
 'volumes':[{'name':'vol1'},{'name':'mirror'},{'name':'vault'},{'name':'old','state':'offline'}],
 'relationships':[{'type':'data_protection','destination':'127.0.0.2:mirror'},{'type':'vault','destination':'/vol/vault/users'}]}";

        public ControllerTests()
        {
            Environment.SetEnvironmentVariable("DATAONTAP_STANDIN", _root);
            Write(C, "controller.json", CmodeJson.Replace("SCOPE", "true"));
            Write(Seven, "controller.json", SevenJson);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private void Write(string ip, string path, string text)
        {
            string file = Path.Combine(_root, ip, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Single quotes become double quotes for JSON; the plain file contents written through
            // here contain none, so they pass unchanged.
            File.WriteAllText(file, text.Replace('\'', '"'));
        }

        /// <summary>
        /// Puts a file of the user's folder into a snapshot taken the given minutes ago.
        /// </summary>
        private void Snap(string ip, string volume, string snapshot, int minutesAgo, string file, string text)
        {
            Write(ip, "vol/" + volume + "/.snapshot/" + snapshot + "/" + Dir + file, text);
            // The time is set after the file is written because creating an entry updates the
            // folder's last-write time; recovery picks the newest snapshot by this time.
            Directory.SetLastWriteTime(Path.Combine(_root, ip, "vol", volume, ".snapshot", snapshot), DateTime.Now.AddMinutes(-minutesAgo));
        }

        private string Read(string ip, string volume, string file)
        {
            string path = Path.Combine(_root, ip, "vol", volume, Dir + file);
            // A null result means recovery did not write the file.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private static ControllerConnection Login(string ip, string user, string password)
        {
            return new ControllerConnection { Hostname = ip, Username = user, Password = password };
        }

        private static IController Get(string ip)
        {
            // Uses the admin login each controller file accepts: admin on C-mode and root on
            // 7-Mode.
            return ControllerUtil.GetController(Login(ip, ip == C ? "admin" : "root", "pw"));
        }

        /// <summary>
        /// Puts the same address in the connection and the NDMP credential. The NDMP user matches
        /// ndmpLogins (ndmp on C-mode, root on 7-Mode), and ndmpPassword lets a test pass a wrong
        /// one.
        /// </summary>
        private static void Fill(VolumeConfig config, string ip, string volume, string vserver, string ndmpPassword = "np")
        {
            config.Volume = volume;
            config.VfilerOrVserver = vserver;
            config.Connection.Hostname = config.NdmpCredential.Hostname = ip;
            config.Connection.Username = ip == C ? "admin" : "root";
            config.Connection.Password = "pw";
            config.NdmpCredential.Username = ip == C ? "ndmp" : "root";
            config.NdmpCredential.Password = ndmpPassword;
        }

        private static SnapConfig Snap(SnapConfigType type, string ip, string volume, string vserver, string ndmpPassword = "np")
        {
            var snap = new SnapConfig { Type = type, Destination = ip };
            Fill(snap, ip, volume, vserver, ndmpPassword);
            return snap;
        }

        private static RecoveryResult Recover(string ip, string volume, string vserver, string file, params SnapConfig[] snaps)
        {
            // NdmpRetryCount 2 allows three NDMP copy attempts per source.
            var config = new ServiceConfiguration { NdmpRetryCount = 2, NdmpTimeout = TimeSpan.FromSeconds(30) };
            Fill(config.VolumeConfig, ip, volume, vserver);
            config.SnapConfigs.AddRange(snaps);
            // Source and target are the same name, so the file is restored in place under
            // persistentstorage/bp/acct.
            var item = new RecoveryQueueWorkItem { DataBlob = "bp=bp|accountid=acct|sourcefilepath=" + file + "|targetfilepath=" + file + "|filename=" + file };
            return ((IRecoverable) Get(ip)).RecoverFile(config, item);
        }

        private static string Errors(RecoveryResult result)
        {
            return string.Join(" | ", result.Errors.Select(e => e.Message));
        }

        [Fact]
        public void GetControllerTriesSevenModeThenCmodeAndCachesIt()
        {
            var cmode = Get(C);
            Assert.IsType<CmodeController>(cmode);
            // A second GetController call returns the very same object, so controllers are cached.
            Assert.Same(cmode, Get(C));
            // On C-mode the connection type is Responder and SystemName is node-01 rather than c1;
            // Type holds the machine type and BoardType the board type.
            Assert.Equal("127.0.0.1|Responder|node-01|Model 1|S1|ID1|M|B|8.3", Info(cmode.ControllerInfo));
            var seven = Get(Seven);
            Assert.IsType<_7modeController>(seven);
            Assert.Equal("127.0.0.2|Filer|filer2|Model 2|S2|ID2|M2|B2|8.1 7-Mode", Info(seven.ControllerInfo));
        }

        private static string Info(ControllerInfo i)
        {
            return string.Join("|", i.IpAddress, i.ConnectionType, i.SystemName, i.SystemModel, i.SerialNumber, i.SystemId, i.Type, i.BoardType, i.Version);
        }

        [Fact]
        public void ToolkitErrorsMapToOwnExceptions()
        {
            // Wrong passwords raise AuthException with code 1001 in both modes, and an address
            // with no controller folder raises ConnectionException with 1002.
            Assert.Equal(1001, Assert.Throws<AuthException>(() => ControllerUtil.GetController(Login(C, "admin", "wrong"))).ErrorCode);
            Assert.Equal(1001, Assert.Throws<AuthException>(() => ControllerUtil.GetController(Login(Seven, "root", "wrong"))).ErrorCode);
            Assert.Equal(1002, Assert.Throws<ConnectionException>(() => ControllerUtil.GetController(Login("127.0.0.9", "root", "pw"))).ErrorCode);
            // ParseToolkitException unwraps the Na exception inside a ProxyCmdletException into
            // the matching project exception; a plain NaException keeps its message.
            Assert.IsType<ConnectionTimeoutException>(ExceptionUtil.ParseToolkitException(new ProxyCmdletException(new NaConnectionTimeoutException("t"))));
            Assert.IsType<UnknownErrnoException>(ExceptionUtil.ParseToolkitException(new ProxyCmdletException(new NaUnknownErrnoException("u"))));
            Assert.IsType<ErrnoException>(ExceptionUtil.ParseToolkitException(new ProxyCmdletException(new NaErrnoException("e"))));
            Assert.IsType<ApiFailedException>(ExceptionUtil.ParseToolkitException(new ProxyCmdletException(new NaApiFailedException("a"))));
            Assert.Equal("n", ExceptionUtil.ParseToolkitException(new ProxyCmdletException(new NaException("n"))).Message);
        }

        [Fact]
        public void GetVolumesListsOnlineReadWriteDataVolumesInOrder()
        {
            // Results come sorted by name. On C-mode the root volumes, the dp mirror and the
            // offline arch are dropped, and home comes before vault although it is listed after
            // it. 7-Mode volumes carry no type, so there only the offline one is dropped.
            Assert.Equal(new[] { "svm1/home", "svm1/vault" }, Get(C).GetVolumes().Select(v => v.VfilerOrVserver + "/" + v.Name));
            Assert.Equal(new[] { "mirror", "vault", "vol1" }, Get(Seven).GetVolumes().Select(v => v.Name));
        }

        [Fact]
        public void GetSnapMirrorsAndSnapVaultsByRelationshipTypeOrLicence()
        {
            var cmode = Get(C);
            // data_protection relationships become SnapMirrors and vault relationships SnapVaults,
            // and svm1:mirror splits into vserver svm1 and volume mirror.
            Assert.Equal("svm1:mirror|mirror|svm1", cmode.GetSnapMirrors().Select(s => s.Destination + "|" + s.Volume + "|" + s.VfilerOrVserver).Single());
            Assert.Equal("svm1:vault|vault|svm1", cmode.GetSnapVaults().Select(s => s.Destination + "|" + s.Volume + "|" + s.VfilerOrVserver).Single());
            // no licence on 7-Mode: null, not an empty list
            Assert.Null(Get(Seven).GetSnapMirrors());
            Assert.Null(Get(Seven).GetSnapVaults());
        }

        [Fact]
        public void NdmpAddressesAndUsernamesFollowNodeScopeModeAndRoles()
        {
            var cmode = Get(C);
            Assert.Equal("127.0.0.12", cmode.GetNDMPAddresses("vault", "svm1").Single().ToString());
            Assert.Equal(new[] { "ndmp2" }, cmode.GetNDMPUsernames("vault", "svm1"));
            // The same controller object is reused after the rewrite, so the scope mode is read on
            // each call, not fixed when GetController ran.
            Write(C, "controller.json", CmodeJson.Replace("SCOPE", "false"));
            Assert.Equal("127.0.0.13", cmode.GetNDMPAddresses("home", "svm1").Single().ToString());
            Assert.Equal(new[] { "backup", "vsadmin" }, cmode.GetNDMPUsernames("home", "svm1"));
            var seven = Get(Seven);
            Assert.Equal("127.0.0.2", seven.GetNDMPAddresses().Single().ToString());
            // 7-Mode uses the controller's own address and lists root first, then the users whose
            // groups hold a role with '*' or login-ndmp.
            Assert.Equal(new[] { "root", "amy", "zed" }, seven.GetNDMPUsernames());
        }

        [Fact]
        public void CreateSnapshotCopiesTheVolume()
        {
            Write(C, "vol/home/" + Dir + "a.txt", "c");
            Write(Seven, "vol/vol1/" + Dir + "a.txt", "7");
            // CreateSnapshot returns the new snapshot's name, and the copy under .snapshot/<name>
            // holds the volume's files.
            string cname = ((ISnapshot) Get(C)).CreateSnapshot("home", "svm1");
            string sname = ((ISnapshot) Get(Seven)).CreateSnapshot("vol1");
            Assert.Equal("c", File.ReadAllText(Path.Combine(_root, C, "vol/home/.snapshot", cname, Dir + "a.txt")));
            Assert.Equal("7", File.ReadAllText(Path.Combine(_root, Seven, "vol/vol1/.snapshot", sname, Dir + "a.txt")));
        }

        [Fact]
        public void ValidateConnectionChecksTheNdmpLogin()
        {
            // This checks the NDMP login, not the admin one: pw is right for admin but wrong for
            // ndmp, and an unknown host gives false instead of throwing.
            Assert.True(NDMPUtil.ValidateConnection(Login(C, "ndmp", "np")));
            Assert.True(NDMPUtil.ValidateConnection(Login(Seven, "root", "np")));
            Assert.False(NDMPUtil.ValidateConnection(Login(C, "ndmp", "pw")));
            Assert.False(NDMPUtil.ValidateConnection(Login("127.0.0.9", "ndmp", "np")));
        }

        [Fact]
        public void CmodeRecoversFromNewestPrimarySnapshotThenFromSnapMirror()
        {
            Write(C, "vol/home/" + Dir + "here.txt", "here");
            // A file still on the volume counts as recovered without any snapshot.
            Assert.True(Recover(C, "home", "svm1", "here.txt").IsSuccessful);
            Snap(C, "home", "older", 60, "a.txt", "old");
            Snap(C, "home", "newer", 5, "a.txt", "new");
            // Of two snapshots holding a.txt, the one set to 5 minutes ago wins over the 60-minute
            // one.
            Assert.True(Recover(C, "home", "svm1", "a.txt").IsSuccessful);
            Assert.Equal("new", Read(C, "home", "a.txt"));
            Snap(C, "mirror", "sm.1", 5, "b.txt", "mirrored");
            // b.txt is in no primary snapshot, so recovery moves on to the SnapMirror destination,
            // copies the file back and logs success to ems.log.
            var result = Recover(C, "home", "svm1", "b.txt", Snap(SnapConfigType.SnapMirror, C, "mirror", "svm1"));
            Assert.True(result.IsSuccessful, Errors(result));
            Assert.Equal("mirrored", Read(C, "home", "b.txt"));
            Assert.Contains("SnapMirror File Restore: successful", File.ReadAllText(Path.Combine(_root, C, "ems.log")));
        }

        [Fact]
        public void SevenModeRefusesUnlicensedRestoreButRecoversByNdmp()
        {
            Snap(Seven, "vol1", "nightly.0", 5, "a.txt", "primary");
            // The primary snapshot holds the file, but 7-Mode without a snaprestore licence fails
            // with exactly this one error.
            var result = Recover(Seven, "vol1", "vfiler0", "a.txt");
            Assert.False(result.IsSuccessful);
            Assert.Equal("snaprestore is not licensed on 127.0.0.2", Errors(result));
            Snap(Seven, "mirror", "sm.1", 5, "m.txt", "mirrored");
            // Written without Snap, so no snapshot time is set; the path includes the users qtree
            // that the relationship names.
            Write(Seven, "vol/vault/.snapshot/sv.0/users/" + Dir + "v.txt", "vaulted");
            // With a SnapMirror or SnapVault config, the same controller recovers by an NDMP copy
            // from the destination volume or qtree.
            result = Recover(Seven, "vol1", "vfiler0", "m.txt", Snap(SnapConfigType.SnapMirror, Seven, "mirror", ""));
            Assert.True(result.IsSuccessful, Errors(result));
            result = Recover(Seven, "vol1", "vfiler0", "v.txt", Snap(SnapConfigType.SnapVault, Seven, "/vol/vault/users", ""));
            Assert.True(result.IsSuccessful, Errors(result));
            Assert.Equal("mirrored", Read(Seven, "vol1", "m.txt"));
            Assert.Equal("vaulted", Read(Seven, "vol1", "v.txt"));
        }

        [Fact]
        public void FailedRecoveryKeepsEveryError()
        {
            // The primary search fails, so both sources are tried; arch is offline, so the vault
            // reports that instead of searching.
            var result = Recover(C, "home", "svm1", "none.txt", Snap(SnapConfigType.SnapMirror, C, "mirror", "svm1"),
                Snap(SnapConfigType.SnapVault, C, "arch", "svm1"));
            Assert.False(result.IsSuccessful);
            // There is one error per step, in order: primary, SnapMirror, SnapVault.
            Assert.Equal("File not found in snapshots | Unable to find file in Snapshots | SnapVault Destination Volume arch on Vserver svm1 is offline", Errors(result));
        }

        [Fact]
        public void NdmpCopyFailsAfterRetries()
        {
            Snap(C, "mirror", "sm.1", 5, "b.txt", "mirrored");
            Snap(C, "vault", "sv.1", 5, "b.txt", "vaulted");
            // Both sources hold b.txt, but their NDMP password is wrong, so every copy halts.
            var result = Recover(C, "home", "svm1", "b.txt", Snap(SnapConfigType.SnapMirror, C, "mirror", "svm1", "bad"),
                Snap(SnapConfigType.SnapVault, C, "vault", "svm1", "bad"));
            Assert.False(result.IsSuccessful);
            // The first error comes from the primary search; each source then adds one halted-copy
            // error after its retries.
            Assert.Equal(3, result.Errors.Count);
            Assert.All(result.Errors.Skip(1), e => Assert.StartsWith("NDMP copy failed; NdmpCopyState: Halted; RestoreHaltReason: NDMP authentication failed", e.Message));
            // NdmpRetryCount 2: three copies for each source
            Assert.Equal(6, File.ReadAllLines(Path.Combine(_root, C, "ndmpd.log")).Length);
            // The failed copies leave no file on the primary volume.
            Assert.Null(Read(C, "home", "b.txt"));
        }
    }
}
