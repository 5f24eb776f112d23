// Stand-in for the storage controllers behind the controller toolkit: each controller is a folder
// named by its address under the folder that DATAONTAP_STANDIN names (see README.md), with its
// settings in controller.json and its volumes and snapshots as folders. Also the toolkit's
// connection types and exceptions (namespace GaldaLor.Ontapi).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace GaldaLor.Ontapi
{
    public enum ConnectionType
    {
        Filer,
        Vfiler,
        Responder,
        Vserver
    }

    public class NaException : Exception
    {
        public NaException(string message) : base(message) { }
    }

    public class NaAuthException : NaException
    {
        public NaAuthException(string message) : base(message) { }
    }

    public class NaConnectionException : NaException
    {
        public NaConnectionException(string message) : base(message) { }
    }

    public class NaConnectionTimeoutException : NaException
    {
        public NaConnectionTimeoutException(string message) : base(message) { }
    }

    public class NaApiFailedException : NaException
    {
        public NaApiFailedException(string message) : base(message) { }
    }

    public class NaErrnoException : NaApiFailedException
    {
        public NaErrnoException(string message) : base(message) { }
    }

    public class NaUnknownErrnoException : NaErrnoException
    {
        public NaUnknownErrnoException(string message) : base(message) { }
    }
}

namespace GaldaLor.Ontapi.Filer
{
    /// <summary>
    /// One controller: its folder, read anew from disk on each call.
    /// </summary>
    internal sealed class Filer
    {
        public const string RootVariable = "DATAONTAP_STANDIN";

        private Filer(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }

        /// <summary>
        /// The controller's folder, looked up anew at each call.
        /// </summary>
        public string Folder
        {
            get { return Locate(Address); }
        }

        /// <summary>
        /// The controller at this address; a connection error when there is none.
        /// </summary>
        public static Filer Open(string address)
        {
            Locate(address);
            return new Filer(address);
        }

        private static string Locate(string address)
        {
            string root = Environment.GetEnvironmentVariable(RootVariable);
            string folder = string.IsNullOrEmpty(root) || string.IsNullOrEmpty(address) ? null : Path.Combine(root, address);
            // A real controller is reached over the network; here a controller exists only if its
            // folder holds controller.json.
            if (folder == null || !File.Exists(Path.Combine(folder, "controller.json")))
            {
                throw new NaConnectionException(string.Format("Could not connect to {0}: no route to host", address));
            }
            return folder;
        }

        public FilerConfig Config
        {
            get { return JsonConvert.DeserializeObject<FilerConfig>(File.ReadAllText(Path.Combine(Folder, "controller.json"))); }
        }

        public bool IsCmode
        {
            get { return Config.Mode == "cmode"; }
        }

        public static bool Matches(Login login, string username, string password)
        {
            return login != null && login.Username == username && login.Password == password;
        }

        public bool NdmpLogin(string username, string password)
        {
            return Config.NdmpLogins.Any(l => Matches(l, username, password));
        }

        public VolumeEntry Volume(string name, string vserver)
        {
            VolumeEntry volume = Config.Volumes.FirstOrDefault(v => v.Name == name && (string.IsNullOrEmpty(vserver) || v.Vserver == vserver));
            if (volume == null)
            {
                throw new NaApiFailedException(string.Format("Volume {0} not found", name));
            }
            return volume;
        }

        public string VolumeFolder(string volume)
        {
            return Path.Combine(Folder, "vol", volume);
        }

        /// <summary>
        /// The local path of the path PATH in VOLUME, which must be online.
        /// </summary>
        public string LocalPath(string volume, string vserver, string path)
        {
            VolumeEntry entry = Volume(volume, vserver);
            if (entry.State != "online")
            {
                throw new NaErrnoException(string.Format("Volume {0} is {1}", volume, entry.State));
            }
            string[] segments = (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return Path.Combine(new[] { VolumeFolder(volume) }.Concat(segments).ToArray());
        }

        /// <summary>
        /// The local path of a controller path /vol/VOLUME/PATH.
        /// </summary>
        public string LocalPath(string controllerPath, string vserver)
        {
            string[] segments = controllerPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length < 2 || segments[0] != "vol")
            {
                throw new NaApiFailedException(string.Format("Invalid path {0}", controllerPath));
            }
            return LocalPath(segments[1], vserver, string.Join("/", segments.Skip(2)));
        }

        /// <summary>
        /// The local path of an NDMP path: /vol/VOLUME/PATH on 7-Mode, /VSERVER/VOLUME/PATH on C-mode.
        /// </summary>
        public string NdmpLocalPath(string ndmpPath)
        {
            if (!IsCmode)
            {
                return LocalPath(ndmpPath, null);
            }
            string[] segments = ndmpPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length < 2)
            {
                throw new NaApiFailedException(string.Format("Invalid path {0}", ndmpPath));
            }
            return LocalPath(segments[1], segments[0], string.Join("/", segments.Skip(2)));
        }

        /// <summary>
        /// The snapshots of a volume with their access times (the folders' last-write times).
        /// </summary>
        public IEnumerable<KeyValuePair<string, DateTime>> Snapshots(string volume, string vserver)
        {
            string folder = Path.Combine(LocalPath(volume, vserver, null), ".snapshot");
            if (!Directory.Exists(folder))
            {
                return Enumerable.Empty<KeyValuePair<string, DateTime>>();
            }
            return new DirectoryInfo(folder).GetDirectories()
                .Select(d => new KeyValuePair<string, DateTime>(d.Name, d.LastWriteTime))
                .ToList();
        }

        public void CreateSnapshot(string volume, string vserver, string name)
        {
            string source = LocalPath(volume, vserver, null);
            string target = Path.Combine(source, ".snapshot", name);
            if (Directory.Exists(target))
            {
                throw new NaApiFailedException(string.Format("Snapshot {0} already exists", name));
            }
            // Unlike a real snapshot, which shares blocks with its volume, this copies every file
            // of the volume except its .snapshot folder.
            CopyFolder(source, target, ".snapshot");
            Directory.SetLastWriteTime(target, DateTime.Now);
        }

        /// <summary>
        /// Copies a file, or a folder with all it holds, to the target path, making its folder.
        /// </summary>
        public static long Copy(string source, string target)
        {
            if (File.Exists(source))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(source, target, true);
                return new FileInfo(target).Length;
            }
            if (Directory.Exists(source))
            {
                return CopyFolder(source, target, null);
            }
            throw new NaErrnoException(string.Format("No such file or directory: {0}", source));
        }

        private static long CopyFolder(string source, string target, string skip)
        {
            long bytes = 0;
            Directory.CreateDirectory(target);
            foreach (string dir in Directory.GetDirectories(source).Where(d => Path.GetFileName(d) != skip))
            {
                bytes += CopyFolder(dir, Path.Combine(target, Path.GetFileName(dir)), null);
            }
            foreach (string file in Directory.GetFiles(source))
            {
                bytes += Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            return bytes;
        }

        private static readonly object LogLock = new object();

        public void AppendLog(string name, string text)
        {
            lock (LogLock)
                File.AppendAllText(Path.Combine(Folder, name), string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, text, Environment.NewLine));
        }
    }

    internal sealed class FilerConfig
    {
        public string Mode;
        public Login Login;
        public List<Login> NdmpLogins = new List<Login>();
        public string Version;
        public string OntapiVersion;
        public SystemEntry System = new SystemEntry();
        public List<VserverEntry> Vservers = new List<VserverEntry>();
        public List<NodeEntry> Nodes = new List<NodeEntry>();
        public List<AggregateEntry> Aggregates = new List<AggregateEntry>();
        public List<InterfaceEntry> Interfaces = new List<InterfaceEntry>();
        public bool NdmpNodeScopeMode;
        public List<RoleEntry> Roles = new List<RoleEntry>();
        public List<GroupEntry> Groups = new List<GroupEntry>();
        public List<UserEntry> Users = new List<UserEntry>();
        public List<VolumeEntry> Volumes = new List<VolumeEntry>();
        public List<RelationshipEntry> Relationships = new List<RelationshipEntry>();
    }

    internal sealed class Login
    {
        public string Username;
        public string Password;
    }

    internal sealed class SystemEntry
    {
        public string Name;
        public string Model;
        public string SerialNumber;
        public string SystemId;
        public string BoardType;
        public string MachineType;
    }

    internal sealed class VserverEntry
    {
        public string Name;
        public string NdmpPreferredInterfaceRole;
    }

    internal sealed class NodeEntry
    {
        public string Name;
        public string NdmpUserId;
    }

    internal sealed class AggregateEntry
    {
        public string Name;
        public string Node;
    }

    internal sealed class InterfaceEntry
    {
        public string Address;
        public string Vserver;
        public string Node;
        public string Role;
        public string Status;
    }

    internal sealed class RoleEntry
    {
        public string Name;
        public List<string> Capabilities = new List<string>();
    }

    internal sealed class GroupEntry
    {
        public string Name;
        public List<string> Roles = new List<string>();
    }

    internal sealed class UserEntry
    {
        public string Name;
        public string Vserver;
        public List<string> Groups = new List<string>();
    }

    internal sealed class VolumeEntry
    {
        public string Name;
        public string Vserver;
        public string State = "online";
        public string Type = "rw";
        public string Aggregate;
        public bool VserverRoot;
        public bool NodeRoot;
    }

    internal sealed class RelationshipEntry
    {
        public string Type;
        public string Destination;
    }
}
