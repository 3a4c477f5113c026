/*
 * Tests the resolvers. DnsStaticWebClient sends requests for mapped names to a fixed address while
 * keeping the name in the Host header. DnsStaticResolver returns entries that never expire. The
 * IPv4 and IPv6 resolvers accept only their own address family. DnsMetaResolver picks the entry
 * nearest the system region, rewrites the request path, and keeps the farther servers as
 * fallbacks. The resolvers' AddStaticEntry calls are static, so their entries are shared by all
 * instances and each test uses its own host name.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using ZalbeLio.Components.Http;
using ZalbeLio.Components.Http.DnsCache;

namespace ZalbeLio.Tests
{
	public class DnsTests
	{
		private static readonly IPAddress Loopback2 = IPAddress.Parse("127.0.0.2");
		private static readonly IPAddress Loopback3 = IPAddress.Parse("127.0.0.3");

		[Fact]
		public async Task DnsStaticWebClientDownloadsFromTheMappedAddress()
		{
			// Port 0 lets the system choose a free port, which is then read back for the request
			// URL.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			try
			{
				// Answers one request with its path and Host header.
				var served = Task.Run(() =>
				{
					using (var connection = listener.AcceptTcpClient())
					using (var stream = connection.GetStream())
					{
						var reader = new StreamReader(stream);
						var path = reader.ReadLine().Split(' ')[1];
						string line, host = null;
						while ((line = reader.ReadLine()) != "")
							if (line.StartsWith("Host:")) host = line.Substring(5).Trim();
						var body = "hello " + path + " at " + host;
						var response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
						stream.Write(response, 0, response.Length);
					}
				});

				using (var client = new DnsStaticWebClient())
				{
					client.AddStaticEntry("Pinned.ZalbeLio.test", IPAddress.Loopback);
					// A malformed name is accepted without an exception but never resolves.
					client.AddStaticEntry("not..a.domain", IPAddress.Loopback);

					// Unused is the value before any request has been made.
					Assert.Equal(HttpStatusCode.Unused, client.LastStatusCode());
					// The connection goes to loopback through the mapping, and the Host header
					// keeps the lower-cased name plus the port.
					Assert.Equal("hello /page at pinned.zalbelio.test:" + port, client.DownloadString("http://pinned.zalbelio.test:" + port + "/page"));
					Assert.Equal(HttpStatusCode.OK, client.LastStatusCode());
					// The lookup ignores case.
					Assert.Equal(new[] { IPAddress.Loopback }, client.GetHostEntries("PINNED.zalbelio.test"));
					Assert.Empty(client.GetHostEntries("not..a.domain"));
				}
				// Awaiting the server task passes on any exception the server thread hit.
				await served;
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void ResolversGiveFixedIpv4AndIpv6Entries()
		{
			DnsStaticResolver.AddStaticEntry("static.zalbelio.test", Loopback2);
			// Entries for one name are split by family: IPv4 into ARecords and IPv6 into
			// AaaaRecords.
			DnsStaticResolver.AddStaticEntry("static.zalbelio.test", IPAddress.IPv6Loopback);
			DnsStaticResolver.AddStaticEntry("bad..zalbelio.test", Loopback2);
			var resolver = new DnsStaticResolver();

			var entry = resolver.ResolveHost("static.zalbelio.test");
			Assert.Equal(new[] { Loopback2 }, entry.ARecords);
			Assert.Equal(new[] { IPAddress.IPv6Loopback }, entry.AaaaRecords);
			// DateTime.MaxValue as timeout means a static entry never expires.
			Assert.Equal(DateTime.MaxValue, entry.Timeout);
			Assert.Null(resolver.ResolveHost("bad..zalbelio.test"));

			var v4 = new DnsIpv4Resolver().ResolveHost("localhost");
			Assert.Contains(IPAddress.Loopback, v4.ARecords);
			Assert.Empty(v4.AaaaRecords);
			// Each family resolver returns null for an address literal of the other family.
			Assert.Null(new DnsIpv4Resolver().ResolveHost("::1"));
			Assert.Equal(new[] { IPAddress.IPv6Loopback }, new DnsIpv6Resolver().ResolveHost("::1").AaaaRecords);
			Assert.Null(new DnsIpv6Resolver().ResolveHost("127.0.0.1"));
		}

		[Fact]
		public void DnsStaticResolverFindsAHostWhateverItsCase()
		{
			DnsStaticResolver.AddStaticEntry("case.zalbelio.test", Loopback2);

			Assert.NotNull(new DnsStaticResolver().ResolveHost("Case.ZalbeLio.TEST"));
		}

		[Fact]
		public void DnsMetaResolverRewritesTheRequestForTheNearestServer()
		{
			// The entries are added under de-DE, and the request made after this block is still
			// expected to reach the DE server.
			using (new RegionCulture("de-DE"))
			{
				DnsMetaResolver.AddStaticEntry("meta.zalbelio.test", "FR", new RewriteEntry("^/api", "/fr/api"), Loopback3);
				DnsMetaResolver.AddStaticEntry("meta.zalbelio.test", "DE", new RewriteEntry("^/api", "/de/api"), Loopback2);
			}

			var request = new DnsMetaResolver().GetWebRequest(WebRequest.Create, new Uri("https://Meta.zalbelio.test/api/items?id=1"), null);

			// The host becomes the chosen address, the "^/api" pattern turns the path into
			// "/de/api/items", and the query is kept.
			Assert.Equal(new Uri("https://127.0.0.2/de/api/items?id=1"), request.RequestUri);
			// The Host header keeps the lower-cased name so the server still sees the name that
			// was requested.
			Assert.Equal("meta.zalbelio.test", ((HttpWebRequest)request).Host);
		}

		[Fact]
		public void DnsMetaResolverKeepsTheNearestServerAndAddsTheSecondAsFallback()
		{
			using (new RegionCulture("de-DE"))
			{
				var nearest = new RewriteEntry("^/", "/near/");
				DnsMetaResolver.AddStaticEntry("fallback.zalbelio.test", "DE", nearest, Loopback2);
				DnsMetaResolver.AddStaticEntry("fallback.zalbelio.test", "FR", new RewriteEntry("^/", "/far/"), Loopback3);

				var entry = new DnsMetaResolver().ResolveHost("fallback.zalbelio.test");

				// ResolverData holds the nearest server's rewrite, and ARecords list the nearest
				// address first with the farther one after it as fallback.
				Assert.Same(nearest, entry.ResolverData);
				Assert.Equal(new[] { Loopback2, Loopback3 }, entry.ARecords);
			}
		}
	}
}
