/*
 * Holds one host's resolved IPv4 and IPv6 address lists, when they expire, the resolver that
 * produced them, and any data specific to that resolver.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace ZalbeLio.Components.Http.DnsCache
{
	public class DnsCacheEntry
	{
		#region CTOR

		public DnsCacheEntry()
		{
			ARecords = new List<IPAddress>();
			AaaaRecords = new List<IPAddress>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Creators set this from UtcNow, or to DateTime.MaxValue for static entries.
		/// </summary>
		public DateTime Timeout { get; set; }
		public IDnsResolver DnsResolver { get; set; }
		public object ResolverData { get; set; }
		public List<IPAddress> ARecords { get; set; }
		public List<IPAddress> AaaaRecords { get; set; }

		#endregion
	}
}
