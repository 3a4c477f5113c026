using System.Linq;
using System.Net;
using ZalbeLio.Components.Http.DnsCache;

namespace ZalbeLio.Components.Http
{
  public static class DnsCachingWebClient
  {
    /// <summary>
    /// The first A record of the entry, else its first AAAA record; null for a null or empty
    /// entry. The first addresses belong to the chosen server, the rest are fallbacks.
    /// </summary>
    public static IPAddress GetHostEntry(DnsCacheEntry entry)
    {
      return entry?.ARecords?.FirstOrDefault() ?? entry?.AaaaRecords?.FirstOrDefault();
    }
  } // Class: DnsCachingWebClient
} // NameSpace: ZalbeLio.Components.Http
