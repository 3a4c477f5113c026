/*
 * Resolves a host through the system DNS and keeps only the IPv6 addresses. It wraps them as AAAA
 * records in a cache entry that expires after DnsStaticResolver.CacheTtl seconds (600) and names
 * this resolver as its source.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace ZalbeLio.Components.Http.DnsCache
{
	public class DnsIpv6Resolver : IDnsResolver
	{
		#region IDnsResolver Members

		public DnsCacheEntry ResolveHost(string address)
		{
			var resultList = new List<IPAddress>();

			try
			{
				IPAddress[] ipAddresses = Dns.GetHostAddresses(address);
				foreach (IPAddress ipAddress in ipAddresses)
				{
					if (ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
					{
						resultList.Add(ipAddress);
					}
				}
			}
			catch (Exception)
			{
				// Any lookup failure is swallowed and, like a host with no IPv6 address, yields
				// null instead of an entry.
				resultList = null;
			}

			// Do we have an IP list?
			if (resultList != null && resultList.Count > 0)
			{
				return new DnsCacheEntry
				{
					AaaaRecords = resultList,
					Timeout = DateTime.UtcNow.AddSeconds(DnsStaticResolver.CacheTtl),
					DnsResolver = this
				};
			}

			return null;
		}

		public DnsResolverType GetResolverType()
		{
			return DnsResolverType.Dynamic;
		}


		public System.Net.WebRequest GetWebRequest(Func<Uri, WebRequest> webRequestCallback, Uri address,
			DnsCacheEntry dnsCacheEntryToUse)
		{
			// This resolver supplies no custom request; callers always get null.
			return null;
		}

		#endregion
	}
}
