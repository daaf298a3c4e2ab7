using System;
using Lantedor.Mobile.Core.Android.Http;
using System.Reflection;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Android.Data;
using Lantedor.Mobile.Core.Android.Http.Certificates;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Xunit;

namespace Lantedor.Tests.MobileCoreAndroid
{
	/// <summary>003 works through DependencyResolver.Container and process-wide HTTPS defaults: its tests run alone.</summary>
	[CollectionDefinition("MobileCoreAndroid", DisableParallelization = true)]
	public class MobileCoreAndroidCollection { }

	public static class AndroidCoreSetup
	{
		/// <summary>A fresh container with what 003 resolves. 003 installs the SSL validator registered at its first
		/// HTTP call, once per process: the apps' tests in this process may have installed theirs, so the install is
		/// undone and the test's validator is installed at the next call.</summary>
		public static IMessageBus NewContainer()
		{
			var bus = new DefaultMessageBus();
			var container = new DependencyContainer();
			// A new container per test keeps registrations from carrying over from earlier tests.
			DependencyResolver.Container = container;
			container.RegisterInstance<IMessageBus>(bus);
			container.RegisterInstance<IAndroidStore>(new AndroidStore(Android.App.Application.Context));
			container.RegisterInstance<IPersistentStore>(new PersistentStore());
			container.RegisterInstance<IAndroidSslValidator>(TestSslValidator.Instance);
			// The field is found by name through reflection. If SslValidator renames it, GetField
			// returns null and this line throws.
			typeof(SslValidator).GetField("s_overriden", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			return bus;
		}

		public static X509Certificate2 SelfSignedCertificate(string name)
		{
			using (var rsa = RSA.Create(2048))
			{
				var request = new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				// The validity runs from a day before now to a day after, so small clock
				// differences cannot make the certificate not yet valid or expired.
				using (var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
					return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);
			}
		}
	}

	/// <summary>An HttpListener on 127.0.0.1 answering each request with the handler; requests are recorded.</summary>
	public sealed class HttpServer : IDisposable
	{
		readonly HttpListener m_listener = new HttpListener();

		public HttpServer(Action<HttpListenerContext> handler)
		{
			// An HttpListener prefix needs a concrete port, so a free one is found first.
			var port = FreePort();
			Uri = new Uri("http://127.0.0.1:" + port + "/");
			m_listener.Prefixes.Add(Uri.ToString());
			m_listener.Start();
			Task.Run(async () =>
			{
				while (m_listener.IsListening)
				{
					HttpListenerContext context;
					// GetContextAsync throws once Dispose closes the listener, and that ends the
					// loop.
					try { context = await m_listener.GetContextAsync(); }
					catch (Exception) { return; }
					// The body is read and the request logged before the handler runs, so Requests
					// keeps arrival order and the handler finds the input stream already consumed.
					var body = new StreamReader(context.Request.InputStream).ReadToEnd();
					Requests.Enqueue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.Headers["X-Test"] + " " + body);
					// Each handler runs on its own task, so a handler that holds its response open
					// does not stop the next request from being accepted.
					_ = Task.Run(() =>
					{
						// Handler exceptions are swallowed so that they end only that request.
						try { handler(context); }
						catch (Exception) { }
					});
				}
			});
		}

		public Uri Uri { get; }
		public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// Port 0 lets the system pick a free port. The port is read back and the socket is
			// released.
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static void Reply(HttpListenerContext context, int status, string body)
		{
			context.Response.StatusCode = status;
			var bytes = Encoding.UTF8.GetBytes(body);
			// A known length lets the client finish reading without waiting for the connection to
			// close.
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		public void Dispose() => m_listener.Close();
	}

	/// <summary>An HTTPS server on 127.0.0.1 with the given certificate, answering "ok" to every request.</summary>
	public sealed class TlsServer : IDisposable
	{
		readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);

		public TlsServer(X509Certificate2 certificate)
		{
			m_listener.Start();
			Uri = new Uri("https://127.0.0.1:" + ((IPEndPoint)m_listener.LocalEndpoint).Port + "/");
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient client;
					// Accepting throws once Dispose stops the listener, and that ends the loop.
					try { client = await m_listener.AcceptTcpClientAsync(); }
					catch (Exception) { return; }
					_ = Task.Run(async () =>
					{
						using (client)
						using (var ssl = new SslStream(client.GetStream()))
						{
							try
							{
								await ssl.AuthenticateAsServerAsync(certificate);
								var reader = new StreamReader(ssl, Encoding.ASCII);
								// Header lines are read up to the blank line and ignored. The
								// request is not parsed.
								while (!string.IsNullOrEmpty(reader.ReadLine())) { }
								// Content-Length 2 matches the body "ok", and Connection: close
								// ends the exchange after it.
								var response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
								await ssl.WriteAsync(response, 0, response.Length);
							}
							catch (Exception) { }
						}
					});
				}
			});
		}

		public Uri Uri { get; }

		public void Dispose() => m_listener.Stop();
	}

	/// <summary>The app's validator seen by 003: trusts the certificates added to Trusted, any host name.</summary>
	public sealed class TestSslValidator : IAndroidSslValidator
	{
		public static readonly TestSslValidator Instance = new TestSslValidator();
		public static readonly ConcurrentDictionary<string, bool> Trusted = new ConcurrentDictionary<string, bool>();

		public ICertificate LastInvalidCertificate { get; set; }
		public Javax.Net.Ssl.IX509TrustManager TrustManager { get; } = new TrustManagerImpl();
		public Javax.Net.Ssl.IHostnameVerifier HostnameVerifier { get; } = new AnyHostname();
		public IExceptionCertificateHandler CertificateHandler { get; set; }
		public ICertificate CurrentTrustedCertificate { get; set; }
		public void HandleRejectedCertificate(string hostname) { }
		/// <summary>
		/// A certificate is trusted by its hash alone, whatever policy errors are reported.
		/// </summary>
		public bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) => Trusted.ContainsKey(certificate.GetCertHashString());
		public bool OnValidateCertificate(string host, ICertificate cert) => true;

		sealed class TrustManagerImpl : Java.Lang.Object, Javax.Net.Ssl.IX509TrustManager
		{
			public void CheckClientTrusted(Java.Security.Cert.X509Certificate[] chain, string authType) { }

			public void CheckServerTrusted(Java.Security.Cert.X509Certificate[] chain, string authType)
			{
				// Only the leaf certificate, chain[0], is checked. Its SHA-1 upper-case hex
				// matches the key GetCertHashString gives on the .NET side.
				if (!Trusted.ContainsKey(Convert.ToHexString(SHA1.HashData(chain[0].GetEncoded()))))
					throw new Java.Security.Cert.CertificateException("not trusted");
			}

			public Java.Security.Cert.X509Certificate[] GetAcceptedIssuers() => Array.Empty<Java.Security.Cert.X509Certificate>();
		}

		sealed class AnyHostname : Java.Lang.Object, Javax.Net.Ssl.IHostnameVerifier
		{
			public bool Verify(string hostname, Javax.Net.Ssl.ISSLSession session) => true;
		}
	}
}
