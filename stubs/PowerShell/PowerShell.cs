// Stand-in for the PowerShell host (System.Management.Automation): only the members that the
// storage-controller library calls. A plain host: a runspace opens, commands are recorded, and
// no script runs.
using System;
using System.Collections.Generic;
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
        public VerboseRecord(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// A pipeline of commands on a runspace; Invoke runs no script.
    /// </summary>
    public sealed class PowerShell
    {
        private readonly List<KeyValuePair<string, object>> _commands = new List<KeyValuePair<string, object>>();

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
            _commands.Add(new KeyValuePair<string, object>(cmdlet, null));
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            _commands.Add(new KeyValuePair<string, object>(parameterName, value));
            return this;
        }

        public void Invoke()
        {
            if (Runspace != null && Runspace.RunspaceStateInfo != RunspaceState.Opened)
            {
                throw new InvalidOperationException("The runspace is not open");
            }
            _commands.Clear();
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public enum RunspaceState
    {
        BeforeOpen,
        Opened
    }

    public sealed class Runspace
    {
        internal Runspace()
        {
            RunspaceStateInfo = RunspaceState.BeforeOpen;
        }

        public RunspaceState RunspaceStateInfo { get; private set; }

        public void Open()
        {
            RunspaceStateInfo = RunspaceState.Opened;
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
    /// Runs script lines on a runspace; this host runs no script, it only requires an open runspace.
    /// </summary>
    public class RunspaceInvoke
    {
        private readonly Runspace _runspace;

        public RunspaceInvoke(Runspace runspace)
        {
            _runspace = runspace;
        }

        public void Invoke(string script)
        {
            if (_runspace.RunspaceStateInfo != RunspaceState.Opened)
            {
                throw new InvalidOperationException("The runspace is not open");
            }
        }
    }
}
