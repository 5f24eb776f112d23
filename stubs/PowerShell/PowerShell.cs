// Stand-in for the PowerShell host (System.Management.Automation): only the members that the
// storage-controller library calls. A plain host: a runspace opens and no script or command runs.
using System;
using System.Net;
using System.Security;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    /// <summary>
    /// A user name with its password.
    /// </summary>
    public sealed class PSCredential
    {
        private readonly string _userName;
        private readonly SecureString _password;

        public PSCredential(string userName, SecureString password)
        {
            _userName = userName;
            _password = password;
        }

        public NetworkCredential GetNetworkCredential()
        {
            return new NetworkCredential(_userName, _password);
        }
    }

    /// <summary>
    /// An error that a command wrote, with the exception behind it.
    /// </summary>
    public class ErrorRecord
    {
        public ErrorRecord(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// A verbose message that a command wrote.
    /// </summary>
    public class VerboseRecord
    {
        public string Message { get; private set; }
    }

    /// <summary>
    /// A pipeline of commands on a runspace; Invoke runs no script.
    /// </summary>
    public sealed class PowerShell : IDisposable
    {
        private PowerShell()
        {
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public Runspace Runspace { get; set; }

        public PowerShell AddCommand(string cmdlet)
        {
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            return this;
        }

        public void Invoke()
        {
        }

        /// <summary>
        /// Releases the pipeline; a runspace that was handed to it stays open.
        /// </summary>
        public void Dispose()
        {
            Runspace = null;
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public sealed class Runspace
    {
        internal Runspace()
        {
        }

        public void Open()
        {
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace()
        {
            return new Runspace();
        }
    }

    /// <summary>
    /// Runs script lines on a runspace; this host runs no script.
    /// </summary>
    public class RunspaceInvoke
    {
        public RunspaceInvoke(Runspace runspace)
        {
        }

        public void Invoke(string script)
        {
        }
    }
}
