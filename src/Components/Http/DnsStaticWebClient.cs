/*
 * Resolves host names from a fixed in-memory table instead of DNS, and points WebClient requests
 * at those addresses. AddStaticEntry stores IPv4 and IPv6 addresses per lowercased host through
 * GetEntryForAddress. GetHostEntries and GetHostEntry read that table. The overridden
 * GetWebRequest uses GetHostEntry to rewrite each request URL to an IP while keeping the original
 * Host header. It remembers the created request so LastStatusCode can report its HTTP status, and
 * table lookups and inserts lock the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using ARSoft.Tools.Net;
using ZalbeLio.Components.SSLCertificatePinning;
using ZalbeLio.Helpers;

namespace ZalbeLio.Components.Http
{
  /// <summary>
  /// Keeps Visual Studio from opening this class in the component designer.
  /// </summary>
  [System.ComponentModel.DesignerCategory("Code")]
  public class DnsStaticWebClient : WebClient
  {
    /// <summary>
    /// Keyed by lowercased host name; each entry collects the static IPv4 and IPv6 addresses for
    /// that host.
    /// </summary>
    private readonly Dictionary<string, DnsCache.DnsCacheEntry> _dnsCache;
    /// <summary>
    /// Most recent request built by GetWebRequest, read by LastStatusCode; null until the first
    /// request is created.
    /// </summary>
    private WebRequest _request = null;
    /// <summary>
    /// Constructor for DnsStaticWebClient.
    /// </summary>
    public DnsStaticWebClient()
    {
      _dnsCache = new Dictionary<string, DnsCache.DnsCacheEntry>();
    } // Method: DnsStaticWebClient

    /// <summary>
    /// Add fixed DNS IP address for a given host address.
    /// </summary>
    /// <param name="host"></param>
    /// <param name="ipAddress"></param>
    public void AddStaticEntry(string host, IPAddress ipAddress)
    {
      // Blank hosts and names that DomainName cannot parse are ignored silently, so nothing is
      // stored for them.
      if (string.IsNullOrWhiteSpace(host)) return;
      host = host.ToLower().Trim();
      if (!DomainName.TryParse(host, out DomainName _)) return;

      // Addresses of any other family are dropped, and adding the same address twice keeps one
      // copy.
      switch (ipAddress.AddressFamily)
      {
        case System.Net.Sockets.AddressFamily.InterNetwork:
          DnsCache.DnsCacheEntry entryA = GetEntryForAddress(host);
          if (!entryA.ARecords.Contains(ipAddress)) entryA.ARecords.Add(ipAddress);
          break;
        case System.Net.Sockets.AddressFamily.InterNetworkV6:
          DnsCache.DnsCacheEntry entryAaaa = GetEntryForAddress(host);
          if (!entryAaaa.AaaaRecords.Contains(ipAddress)) entryAaaa.AaaaRecords.Add(ipAddress);
          break;
      }
    }

    /// <summary>
    /// Returns the shared entry for a host, creating an empty one on first use while holding the
    /// dictionary lock, so two callers never add the same key.
    /// </summary>
    private DnsCache.DnsCacheEntry GetEntryForAddress(string address)
    {
      DnsCache.DnsCacheEntry entry = null;
      lock (_dnsCache)
      {
        if (_dnsCache.TryGetValue(address, out DnsCache.DnsCacheEntry oEntry)) entry = oEntry;
        if (entry == null)
        {
          // Timeout is set to DateTime.MaxValue, the latest possible value, for these fixed
          // entries.
          entry = new DnsCache.DnsCacheEntry() { Timeout = DateTime.MaxValue, ARecords = new List<IPAddress>(), AaaaRecords = new List<IPAddress>() };
          _dnsCache.Add(address, entry);
        }
      }
      return entry;
    }

    /// <summary>
    /// Get IP addresses associated with given host.
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    public IEnumerable<IPAddress> GetHostEntries(string address)
    {
      // Lowercased to match keys stored by AddStaticEntry; an IP literal short-circuits and is
      // returned as its own single result.
      address = address.ToLower();
      try
      {
        if (IPAddress.TryParse(address, out IPAddress ipAddress)) return new List<IPAddress>() { ipAddress };
      }
      catch (Exception) { }

      DnsCache.DnsCacheEntry entry;
      lock (_dnsCache) { _dnsCache.TryGetValue(address, out entry); }
      List<IPAddress> ret = new List<IPAddress>();
      // IPv4 records win: if any exist, only they are returned, and IPv6 records are used only
      // when the host has none. For example, one A and one AAAA entry yields just the IPv4
      // address.
      if (entry?.ARecords != null && entry.ARecords.Count > 0)
      {
        foreach (IPAddress ipAddress in entry.ARecords) ret.Add(ipAddress);
        if (ret.Count > 0) return ret;
      }
      if (entry?.AaaaRecords != null && entry.AaaaRecords.Count > 0)
      {
        foreach (IPAddress ipAddress in entry.AaaaRecords) ret.Add(ipAddress);
        if (ret.Count > 0) return ret;
      }
      // An unknown host gives an empty list, not null.
      return ret;
    }

    /// <summary>
    /// Get IP address for given host.
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    public IPAddress GetHostEntry(string address)
    {
      IEnumerable<IPAddress> ips = GetHostEntries(address);
      // Ordering by fresh GUIDs shuffles the list, so with two stored addresses either may be
      // chosen on each call; no match gives null.
      return ips == null || !ips.Any() ? null : ips.OrderBy(n => Guid.NewGuid()).First();
    }

    /// <summary>
    /// Create web request for given URL.
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    protected override WebRequest GetWebRequest(Uri address)
    {
      try
      {
        IPAddress ipAddress = GetHostEntry(address.Host);
        if (ipAddress != null)
        {
          // The request goes to the IP and its Host header keeps the host name; the certificate is
          // checked with the IP-only validation callback.
          UriBuilder uriBuilder = new UriBuilder(address) { Host = ipAddress.ToString() };
          // Requests that are not HttpWebRequest fall through to the plain request below.
          if (base.GetWebRequest(uriBuilder.Uri) is HttpWebRequest request)
          {
            request.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ServerCertificateValidation.ServerCertificateValidationCallbackForIpOnly);
            // Authority keeps a non-default port, such as a host with :8080 appended.
            request.Host = address.Authority;
            _request = request;
            return request;
          }
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Debug.WriteLine("COULD NOT GetWebRequest");
        System.Diagnostics.Debug.WriteLine(HelperFunctions.GetExceptionDetails(ex, ""));
      }
      // Reached when no static address exists, the request is not HTTP, or building it threw; the
      // original URL is then used unchanged.
      _request = base.GetWebRequest(address);
      return _request;
    }

    public HttpStatusCode LastStatusCode()
    {
      // Returns Unused before any request was made; otherwise obtains the response for the stored
      // request through GetWebResponse and disposes it after reading the status.
      if (_request == null) return HttpStatusCode.Unused;
      using (WebResponse response = GetWebResponse(_request))
      {
        if (response is HttpWebResponse r)
          return r.StatusCode;
        else
          return HttpStatusCode.Unused;
      }
    }
  } // Class: DnsStaticWebClient
} // NameSpace: ZalbeLio.Components.Http
