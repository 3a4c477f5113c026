/*
 * Checks OAuthSigner's signed URL and header against signatures recomputed with OAuthBase from the
 * same timestamp and nonce. Also checks OAuthBase's signature for the fixed timestamp and nonce of
 * the OAuth Core 1.0 photo example, its URL normalization and its encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using ZalbeLio.Components.Http.OAuth;

namespace ZalbeLio.Tests
{
	public class OAuthTests
	{
		private const string PhotoUrl = "http://photos.example.net/photos?file=vacation.jpg&size=original";

		/// <summary>
		/// The key, secret, token and token secret stay fixed, and only the timestamp, nonce, type
		/// and method vary.
		/// </summary>
		private static string Sign(string timeStamp, string nonce, OAuthBase.SignatureTypes type, string method = "GET")
		{
			return new OAuthBase().GenerateSignature(new Uri(PhotoUrl), "dpf43f3p2l4k3l03", "kd94hf93k423kf44",
				"nnpp935s01sl7vtp", "pfkkdhi9sl3r4s00", method, timeStamp, nonce, type, out _, out _);
		}

		[Fact]
		public void SignedUrlAndHeaderCarryTheSignatureOfTheirParameters()
		{
			var url = OAuthSigner.GetOAuthUrl(PhotoUrl, OAuthBase.SignatureTypes.HMACSHA1,
				"dpf43f3p2l4k3l03", "kd94hf93k423kf44", "nnpp935s01sl7vtp", "pfkkdhi9sl3r4s00");
			// The signature is Base64 and percent-encoded in the URL, so each value is unescaped
			// before comparing.
			var query = new Uri(url).Query.TrimStart('?').Split('&').Select(p => p.Split('='))
				.ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
			// The oauth_* parameters are appended after the existing query in sorted order.
			Assert.StartsWith(PhotoUrl + "&oauth_consumer_key=dpf43f3p2l4k3l03&oauth_nonce=", url);
			// Recomputing with the URL's own timestamp and nonce shows that the signature covers
			// exactly these values.
			Assert.Equal(Sign(query["oauth_timestamp"], query["oauth_nonce"], OAuthBase.SignatureTypes.HMACSHA1), query["oauth_signature"]);

			var header = OAuthSigner.GetOAuthHeader(PhotoUrl, HttpRequestType.Post, "dpf43f3p2l4k3l03", "kd94hf93k423kf44",
				"nnpp935s01sl7vtp", "pfkkdhi9sl3r4s00", OAuthBase.SignatureTypes.HMACSHA1);
			var fields = Regex.Matches(header, "(\\w+)=\"([^\"]*)\"").Cast<Match>()
				.ToDictionary(m => m.Groups[1].Value, m => Uri.UnescapeDataString(m.Groups[2].Value));
			// The realm is the URL's host, and by default the header includes the "Authorization:
			// " prefix.
			Assert.StartsWith("Authorization: OAuth realm=\"photos.example.net\", oauth_consumer_key=\"dpf43f3p2l4k3l03\", ", header);
			Assert.Equal("nnpp935s01sl7vtp", fields["oauth_token"]);
			Assert.Equal(Sign(fields["oauth_timestamp"], fields["oauth_nonce"], OAuthBase.SignatureTypes.HMACSHA1, "POST"), fields["oauth_signature"]);
			// In the header the signature is encoded with upper-case hex.
			Assert.EndsWith("oauth_signature=\"" + OAuthBase.UrlEncode(fields["oauth_signature"], true) + "\"", header);
		}

		[Fact]
		public void SignatureMatchesTheWorkedExampleOfOAuthCore10()
		{
			// The fixed timestamp and nonce give a known HMAC-SHA1 value. PLAINTEXT returns the
			// two encoded secrets joined with '&'.
			Assert.Equal("tR3+Ty81lMeYAr/Fid0kMTYa/WM=", Sign("1191242096", "kltj2428dn5320fy", OAuthBase.SignatureTypes.HMACSHA1));
			Assert.Equal("kd94hf93k423kf44&pfkkdhi9sl3r4s00", Sign("1191242096", "kltj2428dn5320fy", OAuthBase.SignatureTypes.PLAINTEXT));
		}

		[Fact]
		public void WithoutATokenTheHeaderHasNoOAuthToken()
		{
			var header = OAuthSigner.GetOAuthHeader("https://api.example.net:8443/v1/items", HttpRequestType.Get, "key", "secret",
				"token", "", OAuthBase.SignatureTypes.PLAINTEXT, false);

			Assert.StartsWith("OAuth realm=\"api.example.net\", ", header);
			Assert.DoesNotContain("oauth_token", header);
			Assert.EndsWith("oauth_signature=\"secret%26\"", header);
		}

		[Fact]
		public void GenerateSignatureNormalizesTheUrlAndSortsTheOAuthParameters()
		{
			new OAuthBase().GenerateSignature(new Uri("HTTPS://Api.Example.NET:8443/a%20b?x=1"), "k", "s", null, null, "GET",
				"1", "n", OAuthBase.SignatureTypes.HMACSHA1, out var normalizedUrl, out List<QueryParameter> parameters);

			// Scheme and host are lower-cased, the non-default port and the escaped path are kept,
			// and the query is dropped.
			Assert.Equal("https://api.example.net:8443/a%20b", normalizedUrl);
			// Without a token there is no oauth_token, and the query parameter x is signed but not
			// returned.
			Assert.Equal(new[] { "oauth_consumer_key", "oauth_nonce", "oauth_signature_method", "oauth_timestamp", "oauth_version" },
				parameters.Select(p => p.Name));
			// Space, slash and both bytes of é are escaped, while "~" is unreserved and stays as
			// it is.
			Assert.Equal("a%20b%2F%C3%A9~", OAuthBase.UrlEncode("a b/\u00e9~", true));
			Assert.Equal("%c3%a9", OAuthBase.UrlEncode("\u00e9", false));
		}
	}
}
