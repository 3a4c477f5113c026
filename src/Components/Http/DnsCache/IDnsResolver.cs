using System;
using System.Net;

namespace ZalbeLio.Components.Http.DnsCache
{
	public enum DnsResolverType
	{
		Static,
		Dynamic,
		Meta
	}

	/// <summary>
	/// Resolves a host into a cache entry and may build the web request for an entry.
	/// </summary>
	public interface IDnsResolver
	{
		DnsCacheEntry ResolveHost(string address);

		DnsResolverType GetResolverType();

		WebRequest GetWebRequest(Func<Uri, WebRequest> webRequestCallback, Uri address, DnsCacheEntry dnsCacheEntryToUse);
	}
}
