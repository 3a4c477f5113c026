/*
 * Keeps a process-wide, lock-guarded table of configured host-to-address mappings that never
 * expire. AddStaticEntry lowercases the host and checks that it parses as a domain name. It then
 * appends the address to the entry's A or AAAA list, creating the entry on first use; ResolveHost
 * only reads the table. CacheTtl (600 seconds) sets the expiry of entries built by the IPv4 and
 * IPv6 resolvers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ARSoft.Tools.Net;

namespace ZalbeLio.Components.Http.DnsCache
{
    public class DnsStaticResolver : IDnsResolver
    {
        internal static readonly double CacheTtl = 600D;
        /// <summary>
        /// Shared by every instance and keyed by the lowercased host name.
        /// </summary>
        private static readonly Dictionary<string, DnsCacheEntry> StaticDnsList = new Dictionary<string, DnsCacheEntry>();

        public DnsCacheEntry ResolveHost(string address)
        {
            // Lookup only, so an unknown host gives null. Keys are stored lowercased, so the
            // address is lowercased here too.
            return GetEntryForAddress(address.ToLower(), false);
        }

        public DnsResolverType GetResolverType()
        {
            return DnsResolverType.Static;
        }

        public System.Net.WebRequest GetWebRequest(Func<Uri, WebRequest> webRequestCallback, Uri address, DnsCacheEntry dnsCacheEntryToUse)
        {
            return null;
        }

        /// <summary>
        ///     For static configs only
        /// </summary>
        /// <param name="host"></param>
        /// <param name="ipAddress"></param>
        public static void AddStaticEntry(string host, IPAddress ipAddress)
        {
            host = host.ToLower();

            // This instance exists only to reach GetEntryForAddress; entries it creates record it
            // as their DnsResolver.
            DnsStaticResolver resolver = new DnsStaticResolver();

            // A host that fails DomainName parsing is ignored without error, as is an address of
            // any family other than IPv4 or IPv6.
            if (DomainName.TryParse(host, out _))
            {
                switch (ipAddress.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        DnsCacheEntry entryV4 = resolver.GetEntryForAddress(host, true);
                        // The Contains check keeps out duplicates, so adding the same address
                        // twice for a host leaves one record.
                        if (!entryV4.ARecords.Contains(ipAddress)) entryV4.ARecords.Add(ipAddress);
                        break;
                    case AddressFamily.InterNetworkV6:
                        DnsCacheEntry entryV6 = resolver.GetEntryForAddress(host, true);
                        if (!entryV6.AaaaRecords.Contains(ipAddress)) entryV6.AaaaRecords.Add(ipAddress);
                        break;
                }
            }
        }

        /// <summary>
        /// Looks up the entry under the lock. With createIfNotExists, a missing host gets a new
        /// empty entry with Timeout DateTime.MaxValue, stored and returned; without it, an unknown
        /// host yields null.
        /// </summary>
        private DnsCacheEntry GetEntryForAddress(string address, bool createIfNotExists)
        {
            DnsCacheEntry result = null;

            lock (StaticDnsList)
            {
                if (StaticDnsList.TryGetValue(address, out DnsCacheEntry value))
                {
                    result = value;
                }

                if (result == null & createIfNotExists)
                {
                    result = new DnsCacheEntry
                    {
                        Timeout = DateTime.MaxValue,
                        ARecords = new List<IPAddress>(),
                        AaaaRecords = new List<IPAddress>(),
                        DnsResolver = this
                    };

                    StaticDnsList.Add(address, result);
                }
            }

            return result;
        }
    }
}
