/*
 * Checks the IP-only certificate callback: it accepts no errors or a lone host-name mismatch, and
 * rejects a mismatch combined with chain errors as well as a missing certificate. The other
 * callback, given no certificate, rejects even when no errors are reported.
 */
using System.Net.Security;
using Xunit;
using ZalbeLio.Components.SSLCertificatePinning;

namespace ZalbeLio.Tests
{
	public class CertificateValidationTests
	{
		[Fact]
		public void OnlyANameMismatchIsForgivenForRequestsToAnIp()
		{
			Assert.True(ServerCertificateValidation.ServerCertificateValidationCallbackForIpOnly(null, null, null, SslPolicyErrors.None));
			Assert.True(ServerCertificateValidation.ServerCertificateValidationCallbackForIpOnly(null, null, null, SslPolicyErrors.RemoteCertificateNameMismatch));
			// SslPolicyErrors is a flags enum, so the mismatch is forgiven only when it is the
			// sole bit set.
			Assert.False(ServerCertificateValidation.ServerCertificateValidationCallbackForIpOnly(null, null, null, SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateChainErrors));
			Assert.False(ServerCertificateValidation.ServerCertificateValidationCallbackForIpOnly(null, null, null, SslPolicyErrors.RemoteCertificateNotAvailable));
			Assert.False(ServerCertificateValidation.ServerCertificateValidationCallbackForZentaVikRootCa(null, null, null, SslPolicyErrors.None));
		}
	}
}
