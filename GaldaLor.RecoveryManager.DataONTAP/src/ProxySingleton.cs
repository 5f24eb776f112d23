/*
 * Gives each thread its own toolkit proxy, built on that thread's first read of Instance and
 * reused by every later read on the same thread. Building one opens a new PowerShell runspace,
 * prepares it, and imports the DataONTAP module from the folder beside this assembly, so the first
 * call on each thread is costly. ControllerUtil reads Instance before each connect.
 */
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Threading;
using DataONTAP.Proxy;
using GaldaLor.RecoveryManager.Log;

namespace GaldaLor.RecoveryManager.DataONTAP {
    internal sealed class ProxySingleton {
        private readonly global::DataONTAP.Proxy.Proxy proxy;

        /// <summary>
        /// Because it is ThreadLocal, this class never hands one proxy or runspace to two threads.
        /// </summary>
        private static readonly ThreadLocal<ProxySingleton> lazy =
            new ThreadLocal<ProxySingleton>(
                () => new ProxySingleton());

        public static global::DataONTAP.Proxy.Proxy Instance {
            get {
                return lazy.Value.proxy;
            }
        }

        private ProxySingleton() {
            this.proxy = CreateProxy();
        }

        private static global::DataONTAP.Proxy.Proxy CreateProxy() {
            typeof (ControllerUtil).FullName.Log().Info("creating DataONTAP proxy for thread {0}",
                                                       Thread.CurrentThread.ManagedThreadId); 
            //Create the runspace, set the execution policy, and explicitly import the module
            //this addresses the issue followed by http://blogs.msdn.com/b/powershell/archive/2009/10/09/persisting-updates-to-your-execution-policy.aspx
            var runspaceConfiguration = RunspaceFactory.CreateRunspace();
            runspaceConfiguration.Open();
            var runspace = new RunspaceInvoke(runspaceConfiguration);
            // Process scope changes the policy only for this process and leaves machine and user
            // settings alone.
            runspace.Invoke("Set-ExecutionPolicy RemoteSigned -Force -Scope Process");
            runspace.Invoke("$DataONTAP_SkipEmsReport = $true");
            var powershellObject = PowerShell.Create();
            powershellObject.AddCommand("Import-Module");
            // The module is loaded from a DataONTAP folder next to this assembly's file, not from
            // the PowerShell module path.
            powershellObject.AddParameter("Name", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DataONTAP"));
            powershellObject.Runspace = runspaceConfiguration;
            powershellObject.Invoke();
            powershellObject.Dispose();
            return new global::DataONTAP.Proxy.Proxy(runspaceConfiguration);
        }
    }
}
