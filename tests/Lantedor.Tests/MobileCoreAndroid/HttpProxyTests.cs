using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Android.Http;
using Lantedor.Mobile.Core.Http;
using Xunit;

namespace Lantedor.Tests.MobileCoreAndroid
{
	[Collection("MobileCoreAndroid")]
	public class HttpProxyTests
	{
		public HttpProxyTests() { AndroidCoreSetup.NewContainer(); }

		/// <summary>
		/// Each call returns a new dictionary. The server logs X-Test, and ChannelId is expected to
		/// carry the Channel-Id sent with the request, because the server sends no such header.
		/// </summary>
		static Dictionary<string, IEnumerable<string>> Headers() => new Dictionary<string, IEnumerable<string>>
		{
			["X-Test"] = new[] { "t1" },
			["Channel-Id"] = new[] { "c9" },
		};

		static NativeHttpClientProxy NewProxy() => new NativeHttpClientProxy { RequestHeaders = Headers(), Timeout = TimeSpan.FromSeconds(5) };

		[Fact]
		public async Task VerbsReachTheServerAndResponsesComeBack()
		{
			using (var server = new HttpServer(c => HttpServer.Reply(c, c.Request.HttpMethod == "DELETE" ? 204 : 200, "answer to " + c.Request.HttpMethod)))
			{
				var proxy = NewProxy();

				var get = await proxy.GetAsync(new Uri(server.Uri, "items"));
				var post = await proxy.PostAsync(new Uri(server.Uri, "items"), Encoding.UTF8.GetBytes("<a/>"));
				var put = await proxy.PutAsync(new Uri(server.Uri, "items/1"), Encoding.UTF8.GetBytes("<b/>"), CancellationToken.None);
				var delete = await proxy.DeleteAsync(new Uri(server.Uri, "items/1"));

				Assert.Equal("answer to GET", get.Content);
				Assert.Equal("c9", get.ChannelId);
				Assert.Equal("answer to POST", post.Content);
				Assert.Equal("answer to PUT", put.Content);
				Assert.Equal(HttpStatusCode.NoContent, delete.StatusCode);
				Assert.Equal(string.Empty, delete.Content);
				// GET and DELETE have empty bodies, hence the trailing space in their log entries.
				Assert.Equal(new[] { "GET /items t1 ", "POST /items t1 <a/>", "PUT /items/1 t1 <b/>", "DELETE /items/1 t1 " }, server.Requests);
			}
		}

		[Fact]
		public async Task AFailingStatusIsRetriedUntilAnAnswerNotWorthRetrying()
		{
			var calls = 0;
			// The first call gets 503 and every later call gets 403. Interlocked keeps the count
			// exact across the listener's handler tasks.
			using (var server = new HttpServer(c => HttpServer.Reply(c, Interlocked.Increment(ref calls) == 1 ? 503 : 403, "answer " + calls)))
			{
				var response = await NewProxy().GetAsync(new Uri(server.Uri, "status"));

				// 503 is retried and 403 is not, so exactly two calls are made.
				Assert.Equal(2, calls);
				Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
				Assert.Equal("answer 2", response.Content);
			}
		}

		[Fact]
		public async Task AnUntrustedCertificateIsACertificateError()
		{
			using (var server = new TlsServer(AndroidCoreSetup.SelfSignedCertificate("untrusted")))
			{
				var error = await Assert.ThrowsAsync<CertificateErrorException>(() => NewProxy().GetAsync(server.Uri));

				Assert.Equal(CertificateErrorExceptionCode.CertificateNotVerified, error.Code);
			}
		}

		[Fact]
		public async Task TheInstalledSslValidatorDecidesWhichCertificatesAreTrusted()
		{
			var certificate = AndroidCoreSetup.SelfSignedCertificate("trusted");
			// Trusted is keyed by the certificate's SHA-1 hash in upper-case hex, the form both
			// validator paths look up.
			TestSslValidator.Trusted[certificate.GetCertHashString()] = true;
			using (var server = new TlsServer(certificate))
			{
				var response = await NewProxy().GetAsync(server.Uri);

				Assert.Equal("ok", response.Content);
			}
		}

		[Fact]
		public async Task AStreamIsHandedOverOpenAndClosedOnCancel()
		{
			using (var server = new HttpServer(c =>
			{
				c.Response.SendChunked = true;
				var part = Encoding.ASCII.GetBytes("frame1");
				c.Response.OutputStream.Write(part, 0, part.Length);
				c.Response.OutputStream.Flush();
				// The response stays open after the first frame, so the stream can only end
				// through cancellation.
				Thread.Sleep(5000);
				c.Response.Close();
			}))
			using (var cancel = new CancellationTokenSource())
			{
				var proxy = new NativeHttpStreamingClientProxy { RequestHeaders = Headers(), Timeout = TimeSpan.FromSeconds(5) };
				var response = await proxy.GetAsync(new Uri(server.Uri, "live"), cancel.Token);
				var buffer = new byte[6];
				var read = 0;
				// Read can return fewer bytes than requested, so the loop continues until all six
				// bytes of "frame1" have arrived.
				while (read < buffer.Length)
					read += response.ResponseStream.Read(buffer, read, buffer.Length - read);

				cancel.Cancel();

				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Equal("frame1", Encoding.ASCII.GetString(buffer));
				// This gives the proxy time to close the stream after cancellation, before the
				// next read is expected to fail.
				await Task.Delay(200);
				Assert.ThrowsAny<IOException>(() => response.ResponseStream.Read(buffer, 0, 1));
			}
		}

		[Fact]
		public async Task AStreamRequestWithAnErrorStatusGivesTheStatusAndTheErrorBody()
		{
			using (var server = new HttpServer(c => HttpServer.Reply(c, 404, "no such camera")))
			{
				var proxy = new NativeHttpStreamingClientProxy { RequestHeaders = Headers(), Timeout = TimeSpan.FromSeconds(5) };
				var response = await proxy.GetAsync(new Uri(server.Uri, "live"), CancellationToken.None);

				Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
				// With an error status, the body is still delivered through ResponseStream.
				Assert.Equal("no such camera", new StreamReader(response.ResponseStream).ReadToEnd());
			}
		}
	}
}
