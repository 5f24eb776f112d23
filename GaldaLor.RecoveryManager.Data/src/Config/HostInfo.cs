/*
 * Describes the running host and application as read-only computed properties, so serializing an
 * instance through JsonConfig captures a snapshot of the machine at that moment. Every value is
 * fetched again on each read. The host name and registry lookups catch specific exceptions and
 * return a fallback string instead of throwing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

using Microsoft.Win32;
using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.Data.Config {
    public class HostInfo : JsonConfig<HostInfo> {
        /// <summary>
        /// Returns the current local time on every read, not a stored value.
        /// </summary>
        public DateTime Timestamp
        {
           get
           {
              return DateTime.Now;
           }
        }

        /// <summary>
        /// Retrieves the product name of the application
        /// </summary>
        public string ApplicationName
        {
            get
            {
                return AssemblyUtil.GetAssemblyAttribute<AssemblyProductAttribute>(a => a.Product);
            }
        }

        public string ApplicationFileVersion
        {
            get
            {
                return AssemblyUtil.GetAssemblyAttribute<AssemblyFileVersionAttribute>(a => a.Version);
            }
        }

        public string ApplicationInformationalVersion
        {
            get
            {
                return AssemblyUtil.GetAssemblyAttribute<AssemblyInformationalVersionAttribute>(a => a.InformationalVersion);
            }
        }

        public string HostOSVersion
        {
            get { return Environment.OSVersion.ToString(); }
        }


        /// <summary>
        /// A Boolean rendered as text, either "True" or "False".
        /// </summary>
        public string HostIs64BitOperatingSystem
        {
            get { return Environment.Is64BitOperatingSystem.ToString(); }
        }


        public string HostIs64BitProcess
        {
            get { return Environment.Is64BitProcess.ToString(); }
        }

        public string HostName
        {
            get
            {
                // The machine name stays as the result if the DNS lookup throws a SocketException.
                string hostname = Environment.MachineName;
                try {
                    hostname = Dns.GetHostName();
                }
                catch (SocketException) {}
                return hostname;
            }
        }

        public string StorageCenterVersion
        {
            get
            {
                // Returned unchanged when the registry key is absent, when the value is absent, or
                // when opening the key throws a SecurityException.
                string sAppVersion = "Unknown";
                try
                {
                    using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Citrix\StorageCenter"))
                    {
                        if (rk != null)
                        {
                            // The default argument covers a missing value, and ToString turns a
                            // non-string registry value into text.
                            sAppVersion = rk.GetValue("StorageCenterVersion", sAppVersion).ToString();
                        }
                    }
                }
                catch (System.Security.SecurityException) { }
                return sAppVersion;
            }
        }
    }
}
