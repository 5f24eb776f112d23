using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace GaldaLor.RecoveryManager.Util
{
    public static class HostUtil
    {
        /// <summary>
        /// The address itself for an IP text, else the first IPv4 address that the host name
        /// resolves to; null when it cannot resolve.
        /// </summary>
        public static IPAddress GetIPAddress(string host)
        {
            if (String.IsNullOrWhiteSpace(host))
            {
                return null;
            }
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
            {
                return address;
            }
            try
            {
                var addresses = Dns.GetHostAddresses(host);
                return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
                    ?? addresses.FirstOrDefault();
            }
            catch (SocketException)
            {
                return null;
            }
        }
    }
}
