using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ZalbeLio.Components.CountryDistance;
using ZalbeLio.Components.SSLCertificatePinning;
using ZalbeLio.Helpers;

namespace ZalbeLio.Components.Http.DnsCache
{
	public class RewriteEntry
	{
		/// <summary>
		/// The pattern is compiled once, and Replace applies it to the request path only.
		/// </summary>
		public RewriteEntry(string regExPattern, string replacement)
		{
			Match = new Regex(regExPattern, RegexOptions.Compiled);
			Rewrite = replacement;
		}

		public Regex Match { get; set; }

		public string Rewrite { get; set; }
	}

	/// <summary>
	/// One candidate server for a host in one country. Host is lowercased and the country
	/// uppercased so they match the keys built in AddStaticEntry. Distance is computed once, at
	/// construction.
	/// </summary>
	public class MetaServerEntry
	{
		public MetaServerEntry(string host, string countryCode, IPAddress ipAddress)
		{
			Host = host?.ToLower();
			CountryCode = countryCode?.ToUpper();
			IpAddresses = new LinkedList<IPAddress>();
			Distance = DistanceCalculator.GetDistanceTo(CountryCode, null);
			IpAddresses.AddLast(ipAddress);
		}


		public MetaServerEntry(string host, string countryCode, RewriteEntry rewriteEntry, IPAddress ipAddress)
		{
			Host = host?.ToLower();
			CountryCode = countryCode?.ToUpper();
			IpAddresses = new LinkedList<IPAddress>();
			UrlRewrite = rewriteEntry;
			Distance = DistanceCalculator.GetDistanceTo(CountryCode, null);
			IpAddresses.AddLast(ipAddress);
		}

		public string Host { get; }

		public string CountryCode { get; }

		public RewriteEntry UrlRewrite { get; }

		public LinkedList<IPAddress> IpAddresses { get; }

		public double Distance { get; }

		public override string ToString()
		{
			// This string is the StaticDnsList key; for example, "a.example.com" and "DE" give
			// "a.example.comDE".
			return Host + CountryCode;
		}
	}

	public class DnsMetaResolver : IDnsResolver
	{
		/// <summary>
		/// 60 * 60 * 24 = 86400 seconds, one day.
		/// </summary>
		internal static readonly double CacheTtl = 60D * 60 * 24;

		private static readonly Dictionary<string, MetaServerEntry> StaticDnsList =
			new Dictionary<string, MetaServerEntry>();

		/// <summary>
		///     Resolves the Host, but since this is a META resolver, it returns the best of the statically set sub resolvers
		/// </summary>
		public DnsCacheEntry ResolveHost(string address)
		{
			return GetEntryForAddress(address);
		}

		public DnsResolverType GetResolverType()
		{
			return DnsResolverType.Meta;
		}

		public WebRequest GetWebRequest(Func<Uri, WebRequest> webRequestCallback, Uri address,
			DnsCacheEntry dnsCacheEntryToUse)
		{
			try
			{
				// Without a cached entry, servers are probed again here, and that blocks this
				// call.
				if (dnsCacheEntryToUse == null)
				{
					//do full lookup
					dnsCacheEntryToUse = GetEntryForAddress(address.Host.ToLower());
				}

				//obtain a single ip
				IPAddress ip = DnsCachingWebClient.GetHostEntry(dnsCacheEntryToUse);

				//if no ip was found, return null
				if (ip == null)
				{
					return null;
				}

				//if there is an ip, send the request to it; the Host header keeps the host name

				var uriBuilder = new UriBuilder(address) {Host = ip.ToString()};

				// ResolverData holds the rewrite rule of the server chosen during resolution.
				if (dnsCacheEntryToUse.ResolverData is RewriteEntry rewriteEntry)
				{
					//need to adopt the new URl with the rewrite rule
					//the resuling Uri is set on the http request

					uriBuilder.Path = rewriteEntry.Match.Replace(uriBuilder.Path, rewriteEntry.Rewrite);
				}

				// The caller's factory builds the request. A request that is not an HttpWebRequest
				// falls through to null.
				WebRequest request = webRequestCallback(uriBuilder.Uri);
				if (request is HttpWebRequest httpWebRequest)
				{
					httpWebRequest.ServerCertificateValidationCallback =
						ServerCertificateValidation.ServerCertificateValidationCallbackForZentaVikRootCa;
					httpWebRequest.Host = address.Authority;
					return httpWebRequest;
				}
			}
			catch (Exception e)
			{
				// Every exception is logged and turned into a null result.
				Debug.WriteLine("COULD NOT GetWebRequest");
				Debug.WriteLine(e.GetExceptionDetails());
			}

			return null;
		}

		/// <summary>
		/// The key comes from ToString (host plus country). Dictionary.Add throws on a duplicate
		/// key, whereas the other overload merges.
		/// </summary>
		public static void AddStaticEntry(MetaServerEntry metaServerEntry)
		{
			var key = string.Format("{0}", metaServerEntry);
			lock (StaticDnsList)
			{
				StaticDnsList.Add(key, metaServerEntry);
			}
		}

		/// <summary>
		/// An existing host+country entry gets the IP appended, and the rewrite passed here is then
		/// ignored. A null host or country throws.
		/// </summary>
		public static void AddStaticEntry(string host, string countryCode, RewriteEntry rewrites, IPAddress ipAddress)
		{
			host = host.ToLower();
			countryCode = countryCode.ToUpper();
			var key = host + countryCode;
			lock (StaticDnsList)
			{
				if (StaticDnsList.TryGetValue(key, out MetaServerEntry entry))
				{
					//found -> add ip address
					entry.IpAddresses.AddLast(ipAddress);
				}
				else
				{
					//not found -> add new
					StaticDnsList.Add(key, new MetaServerEntry(host, countryCode, rewrites, ipAddress));
				}
			}
		}

		/// <summary>
		/// Probes candidates from nearest country outward and stops after two reachable servers.
		/// Gives null when none answer.
		/// </summary>
		private DnsCacheEntry GetEntryForAddress(string address)
		{
			DnsCacheEntry dnsCacheEntryToResolve = null;
			LinkedList<MetaServerEntry> subResolverList = new LinkedList<MetaServerEntry>();

			//search for all static sub resolvers
			lock (StaticDnsList)
			{
				foreach (KeyValuePair<string, MetaServerEntry> resolver in StaticDnsList.Where(e =>
					e.Value.Host.Equals(address.ToLower())))
				{
					subResolverList.AddLast(resolver.Value);
				}
			}

			var serversByDistance = subResolverList.OrderBy(o => o.Distance);

			var failedAttempts = 0;
			ICollection<IPAddress> closestResolvedEntryIpAddresses = null;
			ICollection<IPAddress> secondResolvedEntryIpAddresses = null;

			//obtain the entries with the shortest country distance that respond
			MetaServerEntry closestServerEntry = null;
			foreach (MetaServerEntry currentClosestServerEntry in serversByDistance)
			{
				ICollection<IPAddress> closestResolveResult = GetReachableMetaServerIp(currentClosestServerEntry);

				//if the closest did not succeed, just continue with the next one
				if (closestResolveResult == null || !closestResolveResult.Any())
				{
					failedAttempts++;
					// Gives up after the 21st unreachable server, even if candidates remain.
					if (failedAttempts > 20)
					{
						//bail out if the API is simply not reachable by then
						break;
					}
					else
					{
						continue;
					}
				}

				//break the loop if we have two results; the nearest stays the chosen server
				if (closestResolvedEntryIpAddresses != null)
				{
					secondResolvedEntryIpAddresses = closestResolveResult;
					break;
				}

				closestResolvedEntryIpAddresses = closestResolveResult;
				closestServerEntry = currentClosestServerEntry;
			}

			//at least one closest resolution was successful, lets save the data to the dns entry
			if (closestResolvedEntryIpAddresses != null && closestResolvedEntryIpAddresses.Any())
			{
				dnsCacheEntryToResolve = new DnsCacheEntry
				{
					//add the resolver itself
					DnsResolver = this,
					Timeout = DateTime.UtcNow.AddSeconds(CacheTtl),
					//need to save the url rewrite rule on the dns entry
					ResolverData = closestServerEntry.UrlRewrite
				};

				//save all resolved ip addresses
				AddIp(dnsCacheEntryToResolve, closestResolvedEntryIpAddresses);

				//has the second closest resolution suceeded as well?
				if (secondResolvedEntryIpAddresses != null && secondResolvedEntryIpAddresses.Any())
				{
					//save the ip from the second entry as well (for fallback)
					AddIp(dnsCacheEntryToResolve, secondResolvedEntryIpAddresses);
				}
			}


			return dnsCacheEntryToResolve;
		}

		/// <summary>
		/// Pings every IP of the entry in parallel with a 2000 ms limit each. Waits about 2000 ms
		/// at most in total and blocks the caller until then. The result is never null, but may be
		/// empty; it is a copy, so pings that finish later do not change it.
		/// </summary>
		private ICollection<IPAddress> GetReachableMetaServerIp(MetaServerEntry serverEntryToTest)
		{
			var taskCompletionSource = new TaskCompletionSource<ICollection<IPAddress>>();

			Task.Run(() =>
			{
				LinkedList<Task> taskCollection = new LinkedList<Task>();
				LinkedList<IPAddress> resultList = new LinkedList<IPAddress>();

				foreach (IPAddress ip in serverEntryToTest.IpAddresses)
				{
					Task pingTask = HelperFunctions.GrabExceptionsAndReturnTask(
						HelperFunctions.AsyncTestProxyConnectionWithPingRequest(ip, CancellationToken.None, 2000)
							.ContinueWith((testResult) =>
							{
								// OnlyOnRanToCompletion means faulted or cancelled pings add
								// nothing.
								if (testResult.Result)
								{
									lock (resultList) resultList.AddLast(ip);
								}
							}, TaskContinuationOptions.OnlyOnRanToCompletion)
					);
					taskCollection.AddLast(pingTask);
				}

				if (taskCollection.Any())
				{
					// The 2000 ms delay caps the overall wait when some probes never finish.
					Task.WhenAny(new[]
					{
						Task.WhenAll(taskCollection),
						Task.Delay(2000)
					}).ContinueWith((o) => { lock (resultList) taskCompletionSource.TrySetResult(resultList.ToList()); });
				}
				else
				{
					// With no IPs to test, the result completes at once with an empty list.
					taskCompletionSource.TrySetResult(resultList);
				}
			});

			return taskCompletionSource.Task.Result;
		}

		/// <summary>
		/// Addresses of any other family are dropped.
		/// </summary>
		private static void AddIp(DnsCacheEntry entryToAddTo, IPAddress ipAddress)
		{
			switch (ipAddress.AddressFamily)
			{
				case AddressFamily.InterNetwork:
					if (!entryToAddTo.ARecords.Contains(ipAddress)) entryToAddTo.ARecords.Add(ipAddress);
					break;
				case AddressFamily.InterNetworkV6:
					if (!entryToAddTo.AaaaRecords.Contains(ipAddress)) entryToAddTo.AaaaRecords.Add(ipAddress);
					break;
			}
		}

		private static void AddIp(DnsCacheEntry entryToAddTo, IEnumerable<IPAddress> ipAddressList)
		{
			foreach (IPAddress ipAddress in ipAddressList)
			{
				AddIp(entryToAddTo, ipAddress);
			}
		}
	}
}
