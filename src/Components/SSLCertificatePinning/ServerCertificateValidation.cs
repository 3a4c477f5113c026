using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ZalbeLio.Components.SSLCertificatePinning
{
	/// <summary>
	/// Certificate checks for requests whose host was replaced by an IP address, so the name on the
	/// certificate cannot match.
	/// </summary>
	public static class ServerCertificateValidation
	{
		private const string ZentaVikRootCaSubject = "CN=ZentaVik Root CA";

		/// <summary>
		/// Accepts no errors or only a name mismatch; a missing certificate or a broken chain fails.
		/// </summary>
		public static bool ServerCertificateValidationCallbackForIpOnly(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return (sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.None;
		}

		/// <summary>
		/// As ServerCertificateValidationCallbackForIpOnly, and the chain must end in the ZentaVik root.
		/// </summary>
		public static bool ServerCertificateValidationCallbackForZentaVikRootCa(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (!ServerCertificateValidationCallbackForIpOnly(sender, certificate, chain, sslPolicyErrors) || chain == null || chain.ChainElements.Count == 0)
			{
				return false;
			}
			return chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Subject == ZentaVikRootCaSubject;
		}
	}
}
