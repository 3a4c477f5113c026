/*
 * OAuth 1.0 request signing. UrlEncode percent-encodes every byte outside the unreserved set.
 * GenerateNonce and GenerateTimeStamp supply the per-request values. GenerateSignature builds the
 * normalized URL, the ordinally sorted oauth_* parameters and the signature base string, then
 * returns either an HMAC-SHA1 of that string or, for PLAINTEXT, the bare key. Every QueryParameter
 * it hands out already holds an encoded value, so callers must not encode it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ZalbeLio.Components.Http.OAuth
{
	public enum HttpRequestType
	{
		Get,
		Post,
		Put,
		Delete
	}

	/// <summary>
	/// One request parameter; OAuthBase hands them out with their values already encoded.
	/// </summary>
	public class QueryParameter
	{
		public QueryParameter(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }

		public string Value { get; }
	}

	/// <summary>
	/// OAuth 1.0 request signing (RFC 5849).
	/// </summary>
	public class OAuthBase
	{
		public enum SignatureTypes
		{
			HMACSHA1,
			PLAINTEXT
		}

		/// <summary>
		/// Bytes found in this set are copied unchanged, and every other byte becomes %XX.
		/// </summary>
		private const string UnreservedChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._~";

		/// <summary>
		/// Percent-encodes every UTF-8 byte that is not an unreserved character, with upper- or
		/// lower-case hex digits.
		/// </summary>
		public static string UrlEncode(string value, bool upperCaseHex)
		{
			var result = new StringBuilder();
			foreach (var b in Encoding.UTF8.GetBytes(value ?? string.Empty))
			{
				// A byte cast to char maps 0x80 to 0xFF onto characters outside this set, so every
				// byte of a multi-byte UTF-8 sequence is escaped, e.g. é (C3 A9) becomes "%C3%A9".
				if (UnreservedChars.IndexOf((char)b) != -1)
				{
					result.Append((char)b);
				}
				else
				{
					// Signing always asks for upper case; with lower case the same é gives
					// "%c3%a9".
					result.Append('%').Append(b.ToString(upperCaseHex ? "X2" : "x2"));
				}
			}
			return result.ToString();
		}

		public string GenerateNonce()
		{
			// The "N" format gives 32 hex digits without hyphens, so the nonce needs no further
			// encoding.
			return Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// Seconds since 1970-01-01 UTC.
		/// </summary>
		public string GenerateTimeStamp()
		{
			// The cast truncates, so fractional seconds are dropped rather than rounded.
			return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
		}

		/// <summary>
		/// Signs the request. normalizedUrl is scheme://host[:port]/path, and
		/// normalizedRequestParameters holds the oauth_* parameters sorted by name, values encoded;
		/// oauth_token is among them only when a token is given.
		/// </summary>
		public string GenerateSignature(Uri url, string consumerKey, string consumerSecret, string token, string tokenSecret,
			string httpMethod, string timeStamp, string nonce, SignatureTypes signatureType,
			out string normalizedUrl, out List<QueryParameter> normalizedRequestParameters)
		{
			// Uri lower-cases the scheme and host. The port is kept only when it differs from the
			// scheme's default (e.g. :8443 on https). AbsolutePath stays escaped ("/a%20b"), and
			// query and fragment are left out.
			normalizedUrl = url.Scheme + "://" + url.Host + (url.IsDefaultPort ? "" : ":" + url.Port) + url.AbsolutePath;

			var oAuthParameters = new List<QueryParameter>
			{
				new QueryParameter("oauth_consumer_key", UrlEncode(consumerKey, true)),
				new QueryParameter("oauth_nonce", UrlEncode(nonce, true)),
				new QueryParameter("oauth_signature_method", signatureType == SignatureTypes.HMACSHA1 ? "HMAC-SHA1" : "PLAINTEXT"),
				new QueryParameter("oauth_timestamp", UrlEncode(timeStamp, true)),
				new QueryParameter("oauth_version", "1.0")
			};
			// An empty token is treated like null, so oauth_token is then neither signed nor
			// returned.
			if (!string.IsNullOrEmpty(token))
			{
				oAuthParameters.Add(new QueryParameter("oauth_token", UrlEncode(token, true)));
			}
			// Ordinal comparison sorts by character code, so the order is the same under every
			// culture.
			normalizedRequestParameters = oAuthParameters.OrderBy(p => p.Name, StringComparer.Ordinal).ToList();

			var allParameters = new List<QueryParameter>(normalizedRequestParameters);
			// Each query pair is decoded and then re-encoded with UrlEncode, so "%7e" and "~" sign
			// identically. A pair without '=' gets an empty value. These parameters enter the
			// signature but not the returned normalizedRequestParameters.
			foreach (var pair in url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var parts = pair.Split(new[] { '=' }, 2);
				allParameters.Add(new QueryParameter(UrlEncode(Uri.UnescapeDataString(parts[0]), true),
					UrlEncode(parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty, true)));
			}
			// Sorting by value as well gives a fixed order when a name appears more than once,
			// e.g. a=2&a=1 becomes a=1&a=2.
			var parameterString = string.Join("&", allParameters
				.OrderBy(p => p.Name, StringComparer.Ordinal)
				.ThenBy(p => p.Value, StringComparer.Ordinal)
				.Select(p => p.Name + "=" + p.Value));

			// Both secrets are encoded and joined even when one is null or empty, e.g. "secret&"
			// with no token secret. For PLAINTEXT this string is the whole signature.
			var key = UrlEncode(consumerSecret, true) + "&" + UrlEncode(tokenSecret, true);
			if (signatureType == SignatureTypes.PLAINTEXT)
			{
				return key;
			}

			// Method, URL and parameter string are each encoded once more, so the '&' and '='
			// inside the parameter string become %26 and %3D and only the two joining '&' stay
			// literal.
			var signatureBase = httpMethod.ToUpper() + "&" + UrlEncode(normalizedUrl, true) + "&" + UrlEncode(parameterString, true);
			// ASCII is enough here because the key and the base string contain only
			// percent-encoded text.
			using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
			{
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
			}
		}
	}
}
