// Replacement for the Zeroconf library (not served by any registry): only what the plug-in calls.
// It does real mDNS discovery by handing on to Makaretu.Dns.Multicast.
namespace Zeroconf
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Threading.Tasks;
    using Makaretu.Dns;

    public interface IService
    {
        Int32 Port { get; }
    }

    public interface IZeroconfHost
    {
        String IPAddress { get; }

        IReadOnlyDictionary<String, IService> Services { get; }
    }

    public static class ZeroconfResolver
    {
        /// <summary>
        /// Sends the PTR query for the service type <paramref name="retries"/> times, listens for
        /// <paramref name="scanTime"/> or until the token is cancelled, and calls
        /// <paramref name="callback"/> once for each instance found, with the IPv4 address of its
        /// SRV target and one service keyed by the full instance name.
        /// </summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(String protocol, TimeSpan scanTime, Int32 retries,
            Int32 retryDelayMilliseconds, Action<IZeroconfHost> callback, CancellationToken cancellationToken,
            NetworkInterface[] netInterfacesToSendRequestOn)
        {
            var hosts = new List<IZeroconfHost>();
            var seen = new HashSet<String>();
            var serviceType = new DomainName(protocol);
            var ids = new HashSet<String>(netInterfacesToSendRequestOn.Select(nic => nic.Id));
            using (var mdns = new MulticastService(nics => nics.Where(nic => ids.Contains(nic.Id))))
            {
                mdns.AnswerReceived += (sender, e) =>
                {
                    var records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();
                    foreach (var ptr in records.OfType<PTRRecord>().Where(r => r.Name == serviceType))
                    {
                        var srv = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name == ptr.DomainName);
                        var address = srv == null ? null : records.OfType<ARecord>().FirstOrDefault(r => r.Name == srv.Target);
                        var host = address == null ? null : new ZeroconfHost(address.Address.ToString(), String.Join(".", ptr.DomainName.Labels) + ".", srv.Port);
                        // One call at a time, once for each instance, and none after cancellation.
                        lock (hosts)
                        {
                            if (host != null && !cancellationToken.IsCancellationRequested && seen.Add(ptr.DomainName + " " + host.IPAddress + " " + host.Port))
                            {
                                hosts.Add(host);
                                callback?.Invoke(host);
                            }
                        }
                    }
                };
                mdns.Start();
                var listening = Task.Delay(scanTime, cancellationToken);
                for (var i = 0; i < retries; i++)
                {
                    if (i > 0)
                    {
                        await Task.Delay(retryDelayMilliseconds, cancellationToken);
                    }
                    mdns.SendQuery(serviceType, type: DnsType.PTR);
                }
                await listening;
            }
            lock (hosts)
            {
                return hosts.ToList();
            }
        }

        private class ZeroconfHost : IZeroconfHost, IService
        {
            public ZeroconfHost(String ipAddress, String serviceName, Int32 port)
            {
                this.IPAddress = ipAddress;
                this.Port = port;
                this.Services = new Dictionary<String, IService> { [serviceName] = this };
            }

            public String IPAddress { get; }

            public Int32 Port { get; }

            public IReadOnlyDictionary<String, IService> Services { get; }
        }
    }
}
