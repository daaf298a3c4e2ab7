using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Mobile.Core.RestApi;
using Xunit;

namespace Lantedor.Tests.MobileCore
{
    [XmlRoot("door")]
    public class DoorXml
    {
        [XmlElement("name")] public string Name { get; set; }
    }

    [Collection("MobileCore")]
    public class RestApiAndCertificatesTests
    {
        /// <summary>The app's HTTP proxy (003 in the apps): here it answers from a list of replies.</summary>
        private sealed class ScriptedHttpClientProxy : IHttpClientProxy
        {
            /// <summary>
            /// Static, because the container constructs the proxy and the test cannot reach that
            /// instance. Replies are consumed one per request, in order, and Dequeue throws once
            /// they run out.
            /// </summary>
            public static readonly Queue<Func<Uri, HttpResponseInformation>> Replies = new();
            public static readonly List<Uri> Requested = new();
            public TimeSpan Timeout { get; set; }
            public IDictionary<string, IEnumerable<string>> RequestHeaders { get; set; }
            /// <summary>
            /// The uri is recorded before the reply runs, so attempts that throw are still counted.
            /// </summary>
            public Task<HttpResponseInformation> GetAsync(Uri uri) { Requested.Add(uri); return Task.FromResult(Replies.Dequeue()(uri)); }
            public Task<HttpResponseInformation> GetAsync(Uri uri, CancellationToken cancellationToken) => GetAsync(uri);
            /// <summary>
            /// Every verb goes through GetAsync, so all requests draw from the same reply queue.
            /// </summary>
            public Task<HttpResponseInformation> PutAsync(Uri uri, byte[] payload) => GetAsync(uri);
            public Task<HttpResponseInformation> PostAsync(Uri uri, byte[] payload) => GetAsync(uri);
            public Task<HttpResponseInformation> DeleteAsync(Uri uri) => GetAsync(uri);
            public Task<HttpResponseInformation> PutAsync(Uri uri, byte[] payload, CancellationToken cancellationToken) => GetAsync(uri);
            public Task<HttpResponseInformation> PostAsync(Uri uri, byte[] payload, CancellationToken cancellationToken) => GetAsync(uri);
            public Task<HttpResponseInformation> DeleteAsync(Uri uri, CancellationToken cancellationToken) => GetAsync(uri);
            public void Dispose() { }
        }

        private static HttpResponseInformation Reply(HttpStatusCode status, string body) =>
            new(status, new Dictionary<string, IEnumerable<string>> { ["Content-Type"] = new[] { "application/xml; charset=utf-8" } }, body);

        private static RestApiGetCommand<DoorXml> NewCommand() =>
            new(TimeSpan.FromSeconds(5), new Uri("http://127.0.0.1:8100/"), "gscmapi/Doors/1",
                new Dictionary<string, IEnumerable<string>> { ["Channel-Id"] = new Collection<string> { "ch1" } });

        /// <summary>
        /// xUnit creates a new instance for each test, so this runs before every test.
        /// DependencyResolver is process-wide, which is why the collection is serialized.
        /// </summary>
        public RestApiAndCertificatesTests()
        {
            DependencyResolver.Container.RegisterType<IHttpClientProxy, ScriptedHttpClientProxy>();
            DependencyResolver.Container.RegisterInstance<IRestApiRequestFactory>(new DefaultRestApiRequestFactory());
            ScriptedHttpClientProxy.Replies.Clear();
            ScriptedHttpClientProxy.Requested.Clear();
        }

        [Fact]
        public async Task GetCommand_RetriesAfterAnException_AndParsesTheXmlReply()
        {
            // The first attempt throws and the second succeeds, so Requested[1] is the successful
            // attempt.
            ScriptedHttpClientProxy.Replies.Enqueue(_ => throw new HttpException("connection reset"));
            ScriptedHttpClientProxy.Replies.Enqueue(_ => Reply(HttpStatusCode.OK, "<door><name>Lobby</name></door>"));

            var command = NewCommand();
            command.QueryStringParameters.Add("count", "20");
            command.QueryStringParameters.Add("filter", "types:camera,door");
            var result = await command.ExecuteAsync();

            Assert.True(result.Succeeded);
            Assert.Equal("Lobby", result.Result.Name);
            Assert.Equal("ch1", result.ChannelId);
            // Query values are escaped and kept in the order added: "types:camera,door" becomes
            // types%3Acamera%2Cdoor.
            Assert.Equal("http://127.0.0.1:8100/gscmapi/Doors/1?count=20&filter=types%3Acamera%2Cdoor", ScriptedHttpClientProxy.Requested[1].AbsoluteUri);
        }

        [Fact]
        public async Task GetCommand_HttpErrorIsReturnedWithoutRetry()
        {
            ScriptedHttpClientProxy.Replies.Enqueue(_ => Reply(HttpStatusCode.NotFound, "no such door"));

            var result = await NewCommand().ExecuteAsync();

            var error = Assert.IsType<RestApiResponseException>(result.Error);
            Assert.Equal(404, error.ErrorCode);
            Assert.True(error.IsHttpError);
            // A 404 counts as an HTTP error, not a failure to retry, so only one request is made.
            Assert.Single(ScriptedHttpClientProxy.Requested);
        }

        [Fact]
        public async Task GetCommand_WhoseAttemptsAllThrow_ReturnsTheLastAttemptsError()
        {
            // Ten throwing replies. The expected message uses the request count, so the test holds
            // for any attempt limit up to ten. With 3 attempts it expects "connection refused
            // (3)".
            for (var i = 1; i <= 10; i++)
            {
                var attempt = i;
                ScriptedHttpClientProxy.Replies.Enqueue(_ => throw new HttpException($"connection refused ({attempt})"));
            }

            var result = await NewCommand().ExecuteAsync();

            var error = Assert.IsType<HttpException>(result.Error);
            Assert.Equal($"connection refused ({ScriptedHttpClientProxy.Requested.Count})", error.Message);
            Assert.Equal("ch1", result.ChannelId);
        }

        [Fact]
        public void PayloadXml_HasTheXmlRootTheServerReads_WhateverSerializerIsAsked()
        {
            // DataContractSerializer is requested, yet the root must still be the "door" name from
            // XmlRoot.
            var xml = new DoorXml { Name = "Lobby" }.ToXml(SerializerType.DataContractSerializer);

            Assert.Equal("door", xml.Name.LocalName);
            Assert.Equal("Lobby", xml.ToString().ParseXml<DoorXml>().Name);
        }

        /// <summary>The app's persistent store (003 in the apps), kept in memory as data-contract XML.</summary>
        private sealed class MemoryPersistentStore : IPersistentStore
        {
            private readonly Dictionary<string, string> _values = new();
            public IMessageBus MessageBus { get; } = new DefaultMessageBus();

            public void Save<T>(string key, T data)
            {
                var writer = new System.IO.StringWriter();
                // Disposing the XmlWriter flushes it. Without that, writer.ToString() could return
                // incomplete XML.
                using (var xml = System.Xml.XmlWriter.Create(writer))
                    new System.Runtime.Serialization.DataContractSerializer(typeof(T)).WriteObject(xml, data);
                _values[key] = writer.ToString();
            }

            public T Load<T>(string key)
            {
                // A missing key throws KeyNotFoundException rather than returning a default.
                using var xml = System.Xml.XmlReader.Create(new System.IO.StringReader(_values[key]));
                return (T)new System.Runtime.Serialization.DataContractSerializer(typeof(T)).ReadObject(xml);
            }

            /// <summary>
            /// Returns default, not the removed value.
            /// </summary>
            public T Remove<T>(string key) { _values.Remove(key); return default; }
        }

        private sealed class Certificate : ICertificate
        {
            public string Issuer => "CN=nvr";
            public byte[] SerialNumber => new byte[] { 1 };
            public string Subject => "CN=nvr";
            public DateTimeOffset ValidFrom => DateTimeOffset.UtcNow.AddDays(-1);
            public DateTimeOffset ValidTo => DateTimeOffset.UtcNow.AddDays(1);
            public string FriendlyName => "nvr";
            public bool? IssuedForCertificateAuthority => null;
            /// <summary>
            /// Only the thumbprint differs between test certificates, so it is what tells them
            /// apart.
            /// </summary>
            public byte[] Thumbprint { get; init; }
            public bool IsSelfSigned() => true;
        }

        [Fact]
        public void SelfSignedCertificates_OnceIsAcceptedUntilTheOnceEntriesAreCleared()
        {
            var store = new MemoryPersistentStore();
            // Registered before any manager is created, so managers use this store.
            DependencyResolver.Container.RegisterInstance<IPersistentStore>(store);
            var once = new Certificate { Thumbprint = new byte[] { 1, 2 } };
            var always = new Certificate { Thumbprint = new byte[] { 3, 4 } };

            var manager = new SelfSignedCertificateManager();
            // The two host names differ only in case. The later lookups with "nvr.local" and
            // "NVR.LOCAL" show matching ignores case.
            manager.AddUpdateAcceptedCertificate("NVR.local", once, AcceptSelfSignedCertificate.ThisTime);
            manager.AddUpdateAcceptedCertificate("nvr.local", always, AcceptSelfSignedCertificate.Always);

            Assert.True(manager.IsInPersistentStore("nvr.local", once));
            Assert.True(manager.IsInPersistentStore("nvr.local", always));

            manager.RemoveAllOnceAcceptedCertificates();
            // A new manager reads from the store, which shows the removal was persisted and not
            // only kept in memory.
            var reloaded = new SelfSignedCertificateManager();
            Assert.False(reloaded.IsInPersistentStore("nvr.local", once));
            Assert.True(reloaded.IsInPersistentStore("NVR.LOCAL", always));
            // Only the Always entry remains stored under the host.
            Assert.Single(store.Load<AcceptedCertificates>("AcceptedCertificates").GetAcceptedCertificates("nvr.local"));
        }
    }
}
