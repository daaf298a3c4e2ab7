// Stand-in for javax.net.ssl (Mono.Android binding): SSLContext/SSLSocketFactory carrying the trust managers,
// HttpsURLConnection with its process-wide default socket factory and host name verifier. The system trust
// manager validates the chain against the machine's roots; the default verifier matches the host name against
// the certificate.
using System;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Android.Runtime;
using JavaCertificate = Java.Security.Cert.X509Certificate;

namespace Java.Security
{
	public class SecureRandom : Java.Lang.Object
	{
	}
}

namespace Javax.Net.Ssl
{
	public class SSLException : Java.IO.IOException
	{
		public SSLException(string message) : base(message) { }
		public SSLException(string message, Exception cause) : base(message, cause) { }
	}

	public class SSLHandshakeException : SSLException
	{
		public SSLHandshakeException(string message) : base(message) { }
		public SSLHandshakeException(string message, Exception cause) : base(message, cause) { }

		/// <summary>What caused the handshake to fail (Throwable.getCause()).</summary>
		public Java.Lang.Throwable Cause => InnerException as Java.Lang.Throwable;
	}

	public class SSLPeerUnverifiedException : SSLException
	{
		public SSLPeerUnverifiedException(string message) : base(message) { }
	}

	public interface ITrustManager : IJavaObject { }

	public interface IKeyManager : IJavaObject { }

	public interface IX509TrustManager : ITrustManager
	{
		void CheckClientTrusted(JavaCertificate[] chain, string authType);
		void CheckServerTrusted(JavaCertificate[] chain, string authType);
		JavaCertificate[] GetAcceptedIssuers();
	}

	public interface ISSLSession : IJavaObject
	{
		Java.Security.Cert.Certificate[] GetPeerCertificates();
		string PeerHost { get; }
	}

	public interface IHostnameVerifier : IJavaObject
	{
		bool Verify(string hostname, ISSLSession session);
	}

	/// <summary>The system trust manager: the chain must build to a root the machine trusts.</summary>
	internal sealed class SystemTrustManager : Java.Lang.Object, IX509TrustManager
	{
		public void CheckClientTrusted(JavaCertificate[] chain, string authType) => CheckServerTrusted(chain, authType);

		public void CheckServerTrusted(JavaCertificate[] chain, string authType)
		{
			if (chain == null || chain.Length == 0)
				throw new Java.Lang.IllegalArgumentException("null or zero-length certificate chain");
			using (var x509Chain = new X509Chain())
			{
				x509Chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				foreach (var extra in chain.Skip(1))
					x509Chain.ChainPolicy.ExtraStore.Add(extra.Native);
				if (!x509Chain.Build(chain[0].Native))
					throw new Java.Security.Cert.CertificateException("java.security.cert.CertPathValidatorException: Trust anchor for certification path not found.");
			}
		}

		/// <summary>
		/// Empty here; Java's system trust manager returns the trusted root certificates.
		/// </summary>
		public JavaCertificate[] GetAcceptedIssuers() => Array.Empty<JavaCertificate>();
	}

	/// <summary>The default host name check: the name must match the server certificate.</summary>
	internal sealed class DefaultHostnameVerifier : Java.Lang.Object, IHostnameVerifier
	{
		public bool Verify(string hostname, ISSLSession session)
		{
			var leaf = session.GetPeerCertificates().FirstOrDefault() as JavaCertificate;
			return leaf != null && leaf.Native.MatchesHostname(hostname);
		}
	}

	internal sealed class SslSession : Java.Lang.Object, ISSLSession
	{
		readonly Java.Security.Cert.Certificate[] m_certificates;

		public SslSession(string host, Java.Security.Cert.Certificate[] certificates)
		{
			PeerHost = host;
			m_certificates = certificates;
		}

		public string PeerHost { get; }
		public Java.Security.Cert.Certificate[] GetPeerCertificates() => (Java.Security.Cert.Certificate[])m_certificates.Clone();
	}

	public class SSLSocketFactory : Java.Lang.Object
	{
		internal SSLSocketFactory(ITrustManager[] trustManagers) { TrustManagers = trustManagers; }

		internal ITrustManager[] TrustManagers { get; }

		internal IX509TrustManager TrustManager => TrustManagers?.OfType<IX509TrustManager>().FirstOrDefault() ?? new SystemTrustManager();
	}

	public class SSLContext : Java.Lang.Object
	{
		ITrustManager[] m_trustManagers;

		SSLContext() { }

		public static SSLContext GetInstance(string protocol)
		{
			if (!protocol.StartsWith("TLS", StringComparison.OrdinalIgnoreCase) && !protocol.StartsWith("SSL", StringComparison.OrdinalIgnoreCase))
				throw new Java.Security.NoSuchAlgorithmException(protocol + " SSLContext not available");
			return new SSLContext();
		}

		/// <summary>
		/// The key managers and the random source are ignored here; Java uses the key managers for
		/// client certificates.
		/// </summary>
		public void Init(IKeyManager[] km, ITrustManager[] tm, Java.Security.SecureRandom random) { m_trustManagers = tm; }

		public SSLSocketFactory SocketFactory => new SSLSocketFactory(m_trustManagers);
	}

	public class KeyManagerFactory : Java.Lang.Object
	{
		KeyManagerFactory() { }

		public static string DefaultAlgorithm => "PKIX";

		public static KeyManagerFactory GetInstance(string algorithm) => new KeyManagerFactory();

		/// <summary>No client certificates on this device: the factory has no key managers.</summary>
		public void Init(Java.Security.KeyStore ks, char[] password) { }

		public IKeyManager[] GetKeyManagers() => Array.Empty<IKeyManager>();
	}

	public class HttpsURLConnection : Java.Net.HttpURLConnection
	{
		public static SSLSocketFactory DefaultSSLSocketFactory { get; set; } = new SSLSocketFactory(null);
		public static IHostnameVerifier DefaultHostnameVerifier { get; set; } = new DefaultHostnameVerifier();

		internal HttpsURLConnection(Uri uri) : base(uri) { }

		public SSLSocketFactory SSLSocketFactory { get; set; } = DefaultSSLSocketFactory;
		public IHostnameVerifier HostnameVerifier { get; set; } = DefaultHostnameVerifier;

		/// <summary>TLS over the socket: the trust manager judges the server's chain, then the verifier the host name.</summary>
		internal Stream Handshake(Stream network)
		{
			Exception rejection = null;
			JavaCertificate[] chain = null;
			var ssl = new SslStream(network, false, (sender, certificate, x509Chain, errors) =>
			{
				chain = (x509Chain?.ChainElements.Count > 0
					? x509Chain.ChainElements.Select(e => new X509Certificate2(e.Certificate))
					: new[] { new X509Certificate2(certificate) })
					.Select(c => new JavaCertificate(c)).ToArray();
				try
				{
					SSLSocketFactory.TrustManager.CheckServerTrusted(chain, "ECDHE_RSA");
					return true;
				}
				catch (Exception e)
				{
					rejection = e;
					return false;
				}
			});
			try
			{
				ssl.AuthenticateAsClient(Url.Host);
			}
			catch (AuthenticationException e)
			{
				ssl.Dispose();
				throw rejection != null
					? new SSLHandshakeException(rejection.GetType().FullName + ": " + rejection.Message, rejection)
					: new SSLHandshakeException("Handshake failed", e);
			}
			catch (IOException e)
			{
				ssl.Dispose();
				throw new SSLHandshakeException("Handshake failed: " + e.Message, e);
			}
			if (!HostnameVerifier.Verify(Url.Host, new SslSession(Url.Host, chain)))
			{
				ssl.Dispose();
				throw new SSLPeerUnverifiedException(string.Format("Hostname {0} not verified:\n    certificate: {1}\n    DN: {2}", Url.Host, chain[0].Native.Thumbprint, chain[0].Native.Subject));
			}
			return ssl;
		}
	}
}

namespace Javax.Net.Ssl
{
	/// <summary>Stand-in for javax.net.ssl.TrustManagerFactory: the platform's trust manager (the machine's trusted roots).</summary>
	public class TrustManagerFactory : Java.Lang.Object
	{
		bool m_initialized;

		TrustManagerFactory() { }

		public static string DefaultAlgorithm => "PKIX";

		public static TrustManagerFactory GetInstance(string algorithm) => new TrustManagerFactory();

		/// <summary>
		/// The key store is ignored and the machine's roots are always used; Java trusts only that
		/// store's certificates when one is given.
		/// </summary>
		public void Init(Java.Security.KeyStore ks) => m_initialized = true;

		public ITrustManager[] GetTrustManagers()
		{
			if (!m_initialized)
				throw new Java.Lang.IllegalStateException("TrustManagerFactory is not initialized");
			return new ITrustManager[] { new SystemTrustManager() };
		}
	}
}
