/*
 * Builds OAuth credentials for a request, either as a signed GET URL or as an Authorization header
 * value. Both methods generate a fresh nonce and timestamp through OAuthBase. OAuthBase then
 * computes the signature and the oauth parameters. Those parameters and the URL-encoded signature
 * are appended to the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalbeLio.Components.Http.OAuth
{
	#region Public Static Functions

	public static class OAuthSigner
	{
		public static String GetOAuthUrl(string aUrlString,
			OAuthBase.SignatureTypes signatureType,
			string oAuthConsumerKey,
			string oAuthConsumerSecret,
			string oAuthToken,
			string oAuthSecret)
		{
			OAuthBase oAuth = new OAuthBase();

			string nonce = oAuth.GenerateNonce();
			string timeStamp = oAuth.GenerateTimeStamp();
			Uri uri = new Uri(aUrlString);

			List<QueryParameter> aParameters;
			string sig;
			sig = oAuth.GenerateSignature(uri,
				oAuthConsumerKey, oAuthConsumerSecret,
				oAuthToken, oAuthSecret,
				"GET", timeStamp, nonce,
				signatureType,
				out string normUrl, out aParameters);

			if (String.IsNullOrEmpty(normUrl))
			{
				// nothing was in the URL, re-create the URL for the page request
				normUrl = uri.Scheme + "://" + uri.Host;

				if (!((uri.Scheme == "http" && uri.Port == 80) ||
				      (uri.Scheme == "https" && uri.Port == 443)))
				{
					normUrl += ":" + uri.Port;
				}

				normUrl += uri.AbsolutePath;
			}

			// Starts from the original query, which includes its leading '?', so existing
			// parameters are kept. The first OAuth parameter gets '?' only when the query is
			// empty, and '&' otherwise.
			string parameters = uri.Query;
			// Add the OAuth parameters on the end.
			for (int ii = 0; ii < aParameters.Count; ii++)
			{
				string format;
				if (ii == 0 && parameters.IndexOf('?') == -1)
				{
					format = "?{0}={1}";
				}
				else
				{
					format = "&{0}={1}";
				}

				parameters += String.Format(format,
					aParameters[ii].Name, aParameters[ii].Value);
			}

			// The signature goes last, URL-encoded through OAuthBase.UrlEncode.
			parameters += "&oauth_signature=" + OAuthBase.UrlEncode(sig, true);
			return normUrl + parameters;
		}

		public static String GetOAuthHeader(string aUrlString,
			HttpRequestType aRequestType,
			string oAuthConsumerKey,
			string oAuthConsumerSecret,
			string oAuthToken,
			string oAuthSecret,
			OAuthBase.SignatureTypes signatureType,
			bool includeHeaderName = true)
		{
			OAuthBase oAuth = new OAuthBase();

			string nonce = oAuth.GenerateNonce();
			string timeStamp = oAuth.GenerateTimeStamp();

			// Generate Signature
			string sig;
			List<QueryParameter> headers;
			string sigUrl;
			string method;
			// Any request type other than Post, Delete or Put is signed as GET.
			switch (aRequestType)
			{
				case HttpRequestType.Post:
					method = "POST";
					break;
				case HttpRequestType.Delete:
					method = "DELETE";
					break;
				case HttpRequestType.Put:
					method = "PUT";
					break;
				default:
					method = "GET";
					break;
			}

			Uri uri = new Uri(aUrlString);
			// Without both a token and a secret, the request is signed with the consumer
			// credentials only, passing empty token and secret.
			if (!String.IsNullOrEmpty(oAuthToken) && !String.IsNullOrEmpty(oAuthSecret))
			{
				sig = oAuth.GenerateSignature(uri,
					oAuthConsumerKey,
					oAuthConsumerSecret,
					oAuthToken,
					oAuthSecret,
					method,
					timeStamp,
					nonce,
					signatureType,
					out sigUrl,
					out headers);
			}
			else
			{
				sig = oAuth.GenerateSignature(uri,
					oAuthConsumerKey,
					oAuthConsumerSecret,
					String.Empty,
					String.Empty,
					method,
					timeStamp,
					nonce,
					signatureType,
					out sigUrl,
					out headers);
			}

			// Construct the header.
			string header;
			// includeHeaderName chooses between a full "Authorization: ..." line and the bare
			// value; in both forms the realm is the request host.
			if (includeHeaderName)
			{
				header = "Authorization: OAuth realm=\"" + uri.Host + "\", ";
			}
			else
			{
				header = "OAuth realm=\"" + uri.Host + "\", ";
			}

			if (headers != null)
			{
				// Each parameter is appended as name="value" with a trailing comma and space, so
				// the signature can follow. Values are used as OAuthBase returned them.
				header = headers.Aggregate(header,
					(current, t) =>
						current + (t.Name + "=\"" + t.Value + "\", "));
			}

			header += "oauth_signature=\"" + OAuthBase.UrlEncode(sig, true) + "\"";
			return header;
		}
	}

	#endregion
}
