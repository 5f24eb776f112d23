// Stand-in for the controller toolkit's NDMP classes (namespaces DataONTAP.PowerShell.SDK.Cmdlets*):
// an NDMP connection that checks its login against the controller at that address, and the NDMP
// copy between two controllers, which runs to its end when it starts.
using System;
using System.IO;
using System.Management.Automation;
using System.Net;
using DataONTAP.PowerShell.SDK.Cmdlets.Ndmp;
using DataONTAP.PowerShell.SDK.Cmdlets.Ndmp.Message.Connect;
using GaldaLor.Ontapi;
using GaldaLor.Ontapi.Filer;

namespace DataONTAP.PowerShell.SDK.Cmdlets.Ndmp.Message.Connect
{
    public enum NdmpMessageAuthType
    {
        Text,
        Md5,
        CramMd5
    }
}

namespace DataONTAP.PowerShell.SDK.Cmdlets.Ndmp
{
    public enum NdmpCopyState
    {
        Idle,
        Active,
        Halted
    }

    /// <summary>
    /// A connection to the NDMP server of a controller; opening it checks the login.
    /// </summary>
    public sealed class NdmpConnection : IDisposable
    {
        public NdmpConnection(IPAddress address, int timeout, int version, NdmpMessageAuthType authType, string username, string password)
        {
            Open(address, username, password);
        }

        internal static Filer Open(IPAddress address, string username, string password)
        {
            Filer filer = Filer.Open(address.ToString());
            if (!filer.NdmpLogin(username, password))
            {
                throw new NaAuthException(string.Format("NDMP authentication failed for user {0} at {1}", username, address));
            }
            return filer;
        }

        public void Dispose()
        {
        }
    }
}

namespace DataONTAP.PowerShell.SDK.Cmdlets
{
    /// <summary>
    /// A copy of a file or folder from one controller into a folder of another.
    /// </summary>
    public sealed class NdmpCopy : IDisposable
    {
        private NdmpCopy()
        {
        }

        public NdmpCopyState State { get; private set; }

        public NdmpCopyState RestoreState { get; private set; }

        public long RestoreBytesProcessed { get; private set; }

        public string RestoreHaltReason { get; private set; }

        internal static NdmpCopy Run(IPAddress sourceAddress, string sourcePath, IPAddress destinationAddress, string destinationPath,
            PSCredential sourceCredential, PSCredential destinationCredential)
        {
            var copy = new NdmpCopy { State = NdmpCopyState.Active, RestoreState = NdmpCopyState.Active };
            Filer log = null;
            try
            {
                NetworkCredential destinationLogin = destinationCredential.GetNetworkCredential();
                log = Filer.Open(destinationAddress.ToString());
                Filer destination = NdmpConnection.Open(destinationAddress, destinationLogin.UserName, destinationLogin.Password);
                NetworkCredential sourceLogin = sourceCredential.GetNetworkCredential();
                Filer source = NdmpConnection.Open(sourceAddress, sourceLogin.UserName, sourceLogin.Password);
                string from = source.NdmpLocalPath(sourcePath);
                string to = Path.Combine(destination.NdmpLocalPath(destinationPath), Path.GetFileName(from));
                copy.RestoreBytesProcessed = Filer.Copy(from, to);
                copy.State = copy.RestoreState = NdmpCopyState.Idle;
                copy.RestoreHaltReason = "Successful";
            }
            catch (Exception e) when (e is NaException || e is IOException || e is UnauthorizedAccessException)
            {
                copy.State = copy.RestoreState = NdmpCopyState.Halted;
                copy.RestoreHaltReason = e.Message;
            }
            if (log != null)
            {
                log.AppendLog("ndmpd.log", string.Format("copy {0}:{1} -> {2}:{3}: {4}", sourceAddress, sourcePath,
                    destinationAddress, destinationPath, copy.RestoreHaltReason));
            }
            return copy;
        }

        /// <summary>
        /// Reads the state anew; the copy has already ended.
        /// </summary>
        public void Refresh()
        {
        }

        public void Dispose()
        {
        }
    }
}
