using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace QuabeNix.Net
{
    /// <summary>
    /// Host names, ping and a cache of DNS lookups.
    /// </summary>
    public static class Network
    {
        private static readonly Dictionary<string, IPAddress[]> DnsCache = new Dictionary<string, IPAddress[]>(StringComparer.OrdinalIgnoreCase);
        private static Timer _dnsCacheTimer;

        /// <summary>
        /// Empties the DNS cache every five minutes, so lookups see address changes.
        /// </summary>
        public static void StartDnsCacheService()
        {
            _dnsCacheTimer = new Timer(state =>
            {
                lock (DnsCache)
                {
                    DnsCache.Clear();
                }
            }, null, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
        }

        /// <summary>
        /// The name itself; with testMultipleAddresses, the first of its addresses that answers a
        /// ping, or the name when none does.
        /// </summary>
        public static string GetEffectiveHostName(string hostName, bool testMultipleAddresses)
        {
            if (!testMultipleAddresses)
            {
                return hostName;
            }
            var address = GetAddresses(hostName).FirstOrDefault(item => TryPing(item.ToString(), 2000));
            return address == null ? hostName : address.ToString();
        }

        public static bool IsLocalDomain(string domain)
        {
            return domain.IsEmpty() || domain == "." || domain.EqualsIgnoreCase("localhost") || domain.EqualsIgnoreCase(Environment.MachineName);
        }

        /// <summary>
        /// The name as a UNC path takes it: an IPv6 address in its ipv6-literal.net form.
        /// </summary>
        public static string MakeUncName(string hostName)
        {
            IPAddress address;
            if (IPAddress.TryParse(hostName, out address) && address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return hostName.Replace(':', '-').Replace('%', 's') + ".ipv6-literal.net";
            }
            return hostName;
        }

        public static bool TryPing(string hostName, int timeout)
        {
            try
            {
                using (var ping = new Ping())
                {
                    return ping.Send(hostName, timeout).Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static IPAddress[] GetAddresses(string hostName)
        {
            lock (DnsCache)
            {
                IPAddress[] addresses;
                if (!DnsCache.TryGetValue(hostName, out addresses))
                {
                    try
                    {
                        addresses = Dns.GetHostAddresses(hostName);
                    }
                    catch (SocketException)
                    {
                        addresses = new IPAddress[0];
                    }
                    DnsCache[hostName] = addresses;
                }
                return addresses;
            }
        }
    }
}
