/*
 * Supporting types and setup for the mobile core tests. FakeMobileServer is an HttpListener on a
 * free loopback port; it records each request and dispatches it to a route keyed by method and
 * path. PartStream writes queued parts as a multipart response, and TestHttpClientProxy sends
 * requests through HttpClient and maps failures to the core's connection exceptions. In-memory
 * implementations of the persistent store, file storage, thumbnails, AES and device info fill the
 * phone's services. ScMobileSetup.Setup registers all of these in a new global container;
 * LoggedInServer needs it run first, since it logs in through LoginViewModel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Xunit;

namespace Lantedor.Tests.ScMobileCore
{
    /// <summary>All 007 tests share DependencyResolver.Container, so they run one at a time.</summary>
    [CollectionDefinition("ScMobileCore", DisableParallelization = true)]
    public class ScMobileCoreCollection { }

    /// <summary>One request as the server saw it.</summary>
    public sealed class SeenRequest
    {
        /// <summary>
        /// Body holds the whole request body read as UTF-8, and is empty when nothing was sent.
        /// </summary>
        public string Method, Path, Body;
        /// <summary>
        /// Query and Headers are the listener's collections for the request; their indexers give
        /// null for a missing name.
        /// </summary>
        public NameValueCollection Query;
        public NameValueCollection Headers;
    }

    /// <summary>
    /// The mobile server's REST API on 127.0.0.1 as far as a test needs it: each test sets the answer of the paths
    /// it calls (key "METHOD path", path after /gscmapi/, any case); every request is kept in Requests.
    /// </summary>
    public sealed class FakeMobileServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        /// <summary>
        /// Cancelled by Dispose to end the accept loop; Stopping hands the same token to
        /// long-running handlers such as PartStream.Serve.
        /// </summary>
        private readonly CancellationTokenSource m_stop = new CancellationTokenSource();
        /// <summary>
        /// Keys are "METHOD path" and compared ignoring case, for example "get root/entities"
        /// matches "GET Root/Entities".
        /// </summary>
        public readonly Dictionary<string, Action<HttpListenerContext, SeenRequest>> Routes =
            new Dictionary<string, Action<HttpListenerContext, SeenRequest>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Every request is queued before routing, including those answered 404, so Seen counts
        /// unrouted calls too.
        /// </summary>
        public readonly ConcurrentQueue<SeenRequest> Requests = new ConcurrentQueue<SeenRequest>();
        public int Port { get; }
        public string Address => "127.0.0.1:" + Port;
        public CancellationToken Stopping => m_stop.Token;

        public FakeMobileServer()
        {
            Port = FreePort();
            m_listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            m_listener.Start();
            // The accept loop runs in the background; the listener is already started, so clients
            // can connect as soon as the constructor returns.
            Task.Run(Loop);
        }

        /// <summary>
        /// Binding port 0 lets the system choose a free loopback port. The port is read, then
        /// released so the HttpListener can bind it.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// The method is compared with its case and the path without it. The result is a snapshot
        /// of the queue in arrival order.
        /// </summary>
        public SeenRequest[] Seen(string method, string path) =>
            Requests.Where(r => r.Method == method && string.Equals(r.Path, path, StringComparison.OrdinalIgnoreCase)).ToArray();

        /// <summary>
        /// Overwrites any route with the same key, which is how a test changes an answer such as
        /// the login reply.
        /// </summary>
        public void Xml(string key, string xml) => Routes[key] = (c, r) => Reply(c, 200, "application/xml", xml);

        /// <summary>Answers the camera's stream request as the mobile server does: a redirect to streaming/{camera}.</summary>
        public void RedirectStream(Guid camera) => Routes[$"GET Cameras/{camera}/Stream/mjpeg"] = (c, r) =>
        {
            // The proxy has AllowAutoRedirect off, so the code under test sees this 302 and its
            // Location itself.
            c.Response.StatusCode = 302;
            c.Response.RedirectLocation = $"http://{Address}/streaming/{camera}";
            c.Response.Close();
        };

        /// <summary>
        /// Answers the camera's recordings with one sequence each day, from 1 to 2 a.m. EST; today's answer waits until
        /// another day is asked for, which sets the returned event.
        /// </summary>
        public ManualResetEventSlim HoldTodaysSequencesUntilAnotherDay(Guid camera, DateTime today)
        {
            // One event shared by every sequences request for this camera.
            var anotherDayAsked = new ManualResetEventSlim();
            Routes[$"GET Cameras/{camera}/Playback/Sequences"] = (c, r) =>
            {
                // Compared with today to the tick, so only a startTime exactly equal to today
                // holds its reply.
                var start = DateTime.Parse(r.Query["startTime"]);
                // Today's request blocks its handler's task for up to 30 seconds, until a request
                // for another day sets the event. It replies afterwards either way.
                if (start == today)
                    anotherDayAsked.Wait(TimeSpan.FromSeconds(30));
                else
                    anotherDayAsked.Set();
                // One sequence from one to two hours after the asked start, in sortable format,
                // with a -300 minute offset and EST. Example: a start at 00:00 gives 01:00 to
                // 02:00.
                Reply(c, 200, "application/xml", $"<rsp status=\"ok\"><videoSequences><sequence><timeRange><start>{start.AddHours(1):s}</start><end>{start.AddHours(2):s}</end>" +
                    "<offsetInMinutes>-300</offsetInMinutes><abbreviation>EST</abbreviation></timeRange></sequence></videoSequences></rsp>");
            };
            return anotherDayAsked;
        }

        public static void Reply(HttpListenerContext c, int status, string contentType, string body)
        {
            // Content length is the UTF-8 byte count, not the string length, so non-ASCII bodies
            // are sent whole.
            var bytes = Encoding.UTF8.GetBytes(body);
            c.Response.StatusCode = status;
            c.Response.ContentType = contentType;
            c.Response.ContentLength64 = bytes.Length;
            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            // Closing ends the response, so a handler must not write to it afterwards.
            c.Response.Close();
        }

        private async Task Loop()
        {
            while (!m_stop.IsCancellationRequested)
            {
                HttpListenerContext c;
                // GetContextAsync throws once the listener is stopped; the catch ends the loop,
                // and Dispose relies on this.
                try { c = await m_listener.GetContextAsync(); } catch { return; }
                // Each request runs on its own task, so a handler that holds, such as today's
                // sequences or a stream, does not block other requests.
                _ = Task.Run(() => Handle(c));
            }
        }

        private void Handle(HttpListenerContext c)
        {
            try
            {
                var path = c.Request.Url.AbsolutePath;
                // Strips the "/gscmapi/" prefix, so route keys use the API-relative path. Other
                // paths only lose their leading slash, so "/streaming/x" becomes "streaming/x".
                path = path.StartsWith("/gscmapi/") ? path.Substring(9) : path.TrimStart('/');
                var seen = new SeenRequest
                {
                    Method = c.Request.HttpMethod, Path = path, Query = c.Request.QueryString, Headers = c.Request.Headers,
                    Body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd()
                };
                Requests.Enqueue(seen);
                // Unmatched keys get a 404 "no route" answer.
                if (Routes.TryGetValue(seen.Method + " " + path, out var route))
                    route(c, seen);
                else
                    Reply(c, 404, "text/plain", "no route");
            }
            catch (Exception) { try { c.Response.Abort(); } catch { } }
        }

        public void Dispose()
        {
            // Cancelling first means the loop stops when GetContextAsync throws on the stopped
            // listener.
            m_stop.Cancel();
            try { m_listener.Stop(); m_listener.Close(); } catch { }
        }
    }

    /// <summary>
    /// A multipart stream as the streaming server writes it: parts are queued by the test and written in order;
    /// Finish() ends the response.
    /// </summary>
    public sealed class PartStream
    {
        /// <summary>
        /// Used both in the response Content-Type and as the opening line of each part.
        /// </summary>
        public const string Boundary = "--p007boundary";
        /// <summary>
        /// The test adds parts and Serve consumes them in the same order.
        /// </summary>
        private readonly BlockingCollection<byte[]> m_parts = new BlockingCollection<byte[]>();
        /// <summary>
        /// Completed once the response headers are flushed, so a test can wait for the client
        /// before queuing parts.
        /// </summary>
        public readonly TaskCompletionSource<bool> Connected = new TaskCompletionSource<bool>();

        /// <summary>
        /// A video part carries an Event-Type header, its length, a blank line and the payload. The
        /// CRLF trailer is added only when the payload is not empty.
        /// </summary>
        public void Video(string eventType, byte[] payload) =>
            Add($"{Boundary}\r\nEvent-Type:{eventType}\r\nContent-Length: {payload.Length}\r\n\r\n", payload, payload.Length > 0 ? "\r\n" : "");

        /// <summary>
        /// Door parts carry XML with an explicit content type and no trailer after the payload.
        /// </summary>
        public void Door(string xml)
        {
            var payload = Encoding.UTF8.GetBytes(xml);
            Add($"{Boundary}\r\nContent-Type: application/xml\r\nContent-Length: {payload.Length}\r\n\r\n", payload, "");
        }

        private void Add(string header, byte[] payload, string trailer) =>
            m_parts.Add(Encoding.ASCII.GetBytes(header).Concat(payload).Concat(Encoding.ASCII.GetBytes(trailer)).ToArray());

        /// <summary>
        /// After CompleteAdding, Serve's loop ends once the queued parts are written, and the
        /// response is closed normally.
        /// </summary>
        public void Finish() => m_parts.CompleteAdding();

        public void Serve(HttpListenerContext c, CancellationToken stopping)
        {
            // Chunked because the length is unknown. Flushing the headers before any part lets the
            // client see the 200 at once.
            c.Response.SendChunked = true;
            c.Response.ContentType = "multipart/x-mixed-replace;boundary=" + Boundary;
            c.Response.StatusCode = 200;
            c.Response.OutputStream.Flush();
            Connected.TrySetResult(true);
            try
            {
                // Blocks while the queue is empty. A cancelled stopping token throws, and the
                // catch then aborts the response.
                foreach (var part in m_parts.GetConsumingEnumerable(stopping))
                {
                    c.Response.OutputStream.Write(part, 0, part.Length);
                    c.Response.OutputStream.Flush();
                }
                c.Response.Close();
            }
            catch (Exception) { try { c.Response.Abort(); } catch { } }
        }

        // Binary payloads of the video stream events (little endian, as BinaryWriter writes them).
        public static byte[] Bin(Action<BinaryWriter> write)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                // The writer is flushed before ToArray, so every written value is in the returned
                // bytes.
                write(w);
                w.Flush();
                return ms.ToArray();
            }
        }

        public static void Str(BinaryWriter w, string s)
        {
            // A null string is written as an empty one. The encoding is a 4-byte little-endian
            // byte count followed by the UTF-8 bytes.
            var b = Encoding.UTF8.GetBytes(s ?? "");
            w.Write(b.Length);
            w.Write(b);
        }

        public static void Time(BinaryWriter w, DateTime utc) =>
            w.Write((long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);

        /// <summary>
        /// Frame layout: time, the offset -300 as an int, "EST", the JPEG length as an int, then
        /// the JPEG bytes.
        /// </summary>
        public static byte[] Frame(DateTime utc, byte[] jpeg) => Bin(w => { Time(w, utc); w.Write(-300); Str(w, "EST"); w.Write(jpeg.Length); w.Write(jpeg); });
    }

    /// <summary>
    /// The platform's HTTP client (003 on the phone) over HttpClient, no redirects; a TLS failure comes back as
    /// CertificateErrorException and any other connection failure as ConnectionErrorException, as the phone's
    /// client reports them.
    /// </summary>
    public class TestHttpClientProxy : IHttpClientProxy, IHttpStreamingClientProxy
    {
        /// <summary>
        /// The certificate callback accepts only when there are no policy errors. A bad certificate
        /// therefore fails the TLS handshake and comes back from Send as CertificateErrorException.
        /// </summary>
        private readonly HttpClient m_client = new HttpClient(new HttpClientHandler
        {
            AllowAutoRedirect = false,
            ServerCertificateCustomValidationCallback = (m, cert, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None
        });

        /// <summary>
        /// Applied to each request through a linked cancellation source in Send.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan ReadWriteTimeout { get; set; }
        /// <summary>
        /// Copied onto every request Send makes.
        /// </summary>
        public IDictionary<string, IEnumerable<string>> RequestHeaders { get; set; } = new Dictionary<string, IEnumerable<string>>();

        public Task<HttpResponseInformation> GetAsync(Uri uri) => GetAsync(uri, CancellationToken.None);
        /// <summary>
        /// A GET is read as a stream only when this instance is a TestStreamingClientProxy; every
        /// other verb is buffered.
        /// </summary>
        public Task<HttpResponseInformation> GetAsync(Uri uri, CancellationToken ct) => Send(HttpMethod.Get, uri, null, ct, this is TestStreamingClientProxy);
        public Task<HttpResponseInformation> PostAsync(Uri uri, byte[] payload) => PostAsync(uri, payload, CancellationToken.None);
        public Task<HttpResponseInformation> PostAsync(Uri uri, byte[] payload, CancellationToken ct) => Send(HttpMethod.Post, uri, payload, ct, false);
        public Task<HttpResponseInformation> PutAsync(Uri uri, byte[] payload) => PutAsync(uri, payload, CancellationToken.None);
        public Task<HttpResponseInformation> PutAsync(Uri uri, byte[] payload, CancellationToken ct) => Send(HttpMethod.Put, uri, payload, ct, false);
        public Task<HttpResponseInformation> DeleteAsync(Uri uri) => DeleteAsync(uri, CancellationToken.None);
        public Task<HttpResponseInformation> DeleteAsync(Uri uri, CancellationToken ct) => Send(HttpMethod.Delete, uri, null, ct, false);
        public Task<IHttpMultipartRequest> PostAsync(Uri uri) => throw new NotSupportedException();
        public Task<IHttpMultipartRequest> PostAsync(Uri uri, CancellationToken ct) => throw new NotSupportedException();
        /// <summary>
        /// An IOException or an ObjectDisposedException counts as a closed connection.
        /// </summary>
        public bool IsClosedError(Exception ex) => ex is IOException || ex is ObjectDisposedException;

        private async Task<HttpResponseInformation> Send(HttpMethod method, Uri uri, byte[] payload, CancellationToken ct, bool stream)
        {
            var request = new HttpRequestMessage(method, uri);
            if (payload != null)
                request.Content = new ByteArrayContent(payload);
            // Headers the request rejects, such as content headers, go to the content instead.
            // Without a payload there is no content, and such headers are dropped.
            foreach (var h in RequestHeaders)
                if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // Timeout and the caller's token both cancel the send. That cancellation is not
                // caught here, so it surfaces as it is.
                timeout.CancelAfter(Timeout);
                HttpResponseMessage response;
                try
                {
                    response = await m_client.SendAsync(request, stream ? HttpCompletionOption.ResponseHeadersRead : HttpCompletionOption.ResponseContentRead, timeout.Token);
                }
                catch (HttpRequestException e)
                {
                    // Walks the inner exceptions. Any AuthenticationException means TLS failed;
                    // any other HttpRequestException becomes a ConnectionErrorException.
                    for (Exception inner = e; inner != null; inner = inner.InnerException)
                        if (inner is System.Security.Authentication.AuthenticationException)
                            throw new CertificateErrorException(CertificateErrorExceptionCode.CertificateNotVerified, e.Message, e);
                    throw new ConnectionErrorException(e.Message, e);
                }
                // The header values as sent (HttpClient would re-format a parsed Content-Type).
                var headers = response.Headers.NonValidated.Concat(response.Content.Headers.NonValidated)
                    .ToDictionary(h => h.Key, h => (IEnumerable<string>)h.Value.ToArray());
                // For a stream, only the headers have been read; the open response stream is
                // returned so parts can be read as they arrive.
                if (stream)
                    return new HttpResponseInformation(response.StatusCode, headers, await response.Content.ReadAsStreamAsync());
                return new HttpResponseInformation(response.StatusCode, headers, await response.Content.ReadAsStringAsync());
            }
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Exists so its type check in GetAsync streams responses; Setup registers it for
    /// IHttpStreamingClientProxy.
    /// </summary>
    public class TestStreamingClientProxy : TestHttpClientProxy { }

    /// <summary>The phone's key-value store (003's PersistentStore: primitives as is, classes as DataContract XML).</summary>
    public sealed class MemoryPersistentStore : IPersistentStore
    {
        /// <summary>
        /// Strings are stored as they are; other values are stored as their DataContract XML.
        /// </summary>
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        /// <summary>
        /// Resolved from the current container on each access, so it follows the one Setup made
        /// last.
        /// </summary>
        public IMessageBus MessageBus => DependencyResolver.Container.Resolve<IMessageBus>();

        public void Save<T>(string key, T data) =>
            Values[key] = data is string s ? s : Helper("ToXml", typeof(T)).Invoke(null, new object[] { data, SerializerType.DataContractXml }).ToString();

        /// <summary>
        /// Picks the public method with this name and two parameters and closes it over t; Single
        /// throws if none or several match.
        /// </summary>
        private static System.Reflection.MethodInfo Helper(string name, Type t) =>
            typeof(SerializationHelper).GetMethods().Single(m => m.Name == name && m.GetParameters().Length == 2).MakeGenericMethod(t);

        public T Load<T>(string key)
        {
            if (!Values.TryGetValue(key, out var v))
                return typeof(T) == typeof(string) ? default(T) : Activator.CreateInstance<T>();
            if (typeof(T) == typeof(string))
                return (T)(object)v;
            return (T)Helper("ParseXml", typeof(T)).Invoke(null, new object[] { v, SerializerType.DataContractXml });
        }

        public T Remove<T>(string key)
        {
            // Goes through Load, so removing a missing key returns the same fallback value Load
            // gives.
            var value = Load<T>(key);
            Values.Remove(key);
            return value;
        }
    }

    /// <summary>The phone's file storage, in memory (no encryption here).</summary>
    public sealed class MemoryFileStorage : IFileStorageProvider
    {
        /// <summary>
        /// Keyed by path. Save always reports success, and the encryption methods store and return
        /// plain bytes.
        /// </summary>
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        public bool Save(string path, byte[] data) { Files[path] = data; return true; }
        public bool SaveWithEncryption(string path, byte[] data) => Save(path, data);
        public byte[] Load(string path) => Files.TryGetValue(path, out var d) ? d : null;
        public byte[] LoadAndDecrypt(string path) => Load(path);
        public bool Remove(string path) => Files.TryRemove(path, out _);
    }

    /// <summary>
    /// A fixed device description registered as IScMobileDeviceInfo.
    /// </summary>
    public sealed class TestDeviceInfo : IScMobileDeviceInfo
    {
        public string Type => "android";
        public string OsVersion => "14";
        public string UniqueId => "device-007";
        public string Model => "Pixel";
        public string Name => "test phone";
        public string PushToken => "";
        public string PhoneNumber => "";
        public int AppType => 0;
        public string SoftwareVersion => "5.10.0";
        public string VersionName => "5.10.0";
    }

    /// <summary>The phone's key store AES (003/004), with a key made for the test run.</summary>
    public sealed class TestAesProvider : Lantedor.Mobile.Core.Security.IAesProvider
    {
        /// <summary>
        /// One AES instance with a key and IV generated by Aes.Create, shared by all instances for
        /// the process. Data encrypted through one provider therefore decrypts through another.
        /// </summary>
        private static readonly System.Security.Cryptography.Aes Key = System.Security.Cryptography.Aes.Create();
        /// <summary>
        /// CBC with the same IV every time and the default PKCS7 padding.
        /// </summary>
        public byte[] EncryptBytes(byte[] data) => Key.EncryptCbc(data, Key.IV);
        public byte[] DecryptBytes(byte[] data) => Key.DecryptCbc(data, Key.IV);
        /// <summary>
        /// Strings are encoded as UTF-8, encrypted, then written as Base64; DecryptString reverses
        /// these steps.
        /// </summary>
        public string EncryptString(string data) => Convert.ToBase64String(EncryptBytes(Encoding.UTF8.GetBytes(data)));
        public string DecryptString(string data) => Encoding.UTF8.GetString(DecryptBytes(Convert.FromBase64String(data)));
        public void Dispose() { }
    }

    /// <summary>The app's thumbnail cache (005 keeps them as files), in memory.</summary>
    public sealed class TestThumbnails : IThumbnailProvider
    {
        /// <summary>
        /// Keyed by entity id only, since serverId is ignored. Deleting for any server clears every
        /// thumbnail.
        /// </summary>
        public readonly ConcurrentDictionary<Guid, byte[]> Thumbnails = new ConcurrentDictionary<Guid, byte[]>();
        public bool TryAddUpdateThumbnail(Guid serverId, Guid entityId, byte[] thumbnail) { Thumbnails[entityId] = thumbnail; return true; }
        public bool TryDeleteAllThumbnailsForServer(Guid serverId) { Thumbnails.Clear(); return true; }
        public byte[] GetThumbnail(Guid serverId, Guid entityId) => Thumbnails.TryGetValue(entityId, out var t) ? t : null;
        public IMessageBus MessageBus => DependencyResolver.Container.Resolve<IMessageBus>();
    }

    /// <summary>The registrations the ScMobile app makes at start (005 AppSetup) for the 007 services.</summary>
    public static class ScMobileSetup
    {
        /// <summary>
        /// Fixed ids, so route paths built from them match the guids written in the entity XML.
        /// </summary>
        public static readonly Guid CameraGuid = new Guid("11111111-0000-0000-0000-000000000001");
        public static readonly Guid AreaGuid = new Guid("22222222-0000-0000-0000-000000000002");
        public static readonly Guid DoorGuid = new Guid("33333333-0000-0000-0000-000000000003");

        /// <summary>
        /// Each call makes a new container and installs it as DependencyResolver.Container, so no
        /// registration carries over from an earlier test.
        /// </summary>
        public static IDependencyContainer Setup(bool withEntityCache = false)
        {
            var c = new DependencyContainer();
            DependencyResolver.Container = c;
            c.RegisterInstance<IMessageBus>(new DefaultMessageBus());
            c.RegisterInstance<IScMobileDeviceInfo>(new TestDeviceInfo());
            c.RegisterInstance<IRestApiRequestFactory>(new DefaultRestApiRequestFactory());
            // The HTTP proxies and AES are registered as types; every other service is an instance
            // created here.
            c.RegisterType<IHttpClientProxy, TestHttpClientProxy>();
            c.RegisterType<IHttpStreamingClientProxy, TestStreamingClientProxy>();
            c.RegisterInstance<IPersistentStore>(new MemoryPersistentStore());
            c.RegisterInstance<IFileStorageProvider>(new MemoryFileStorage());
            c.RegisterInstance<ILegacyDataContractsMap>(new AndroidLegacyDataContractsMap());
            c.RegisterInstance<ISecurityCenterPersistentStore>(new SecurityCenterPersistentStore());
            c.RegisterInstance<IAuthenticationProvider>(new AuthenticationProvider());
            c.RegisterInstance<IFavoritesProvider>(new DefaultFavoritesProvider());
            c.RegisterInstance<ISavedTileLayoutsProvider>(new DefaultSavedTileLayoutsProvider());
            c.RegisterInstance<IThumbnailProvider>(new TestThumbnails());
            c.RegisterType<Lantedor.Mobile.Core.Security.IAesProvider, TestAesProvider>();
            // Entity cache services are registered only on request, so other tests run without the
            // cache.
            if (withEntityCache)
            {
                c.RegisterInstance<IEntityListCacheRepository>(new EntityListCacheRepository());
                c.RegisterInstance<IEntityListCacheManager>(new EntityListCacheManager());
            }
            return c;
        }

        /// <summary>
        /// Casts the registered authentication provider; it is only valid after Setup has run.
        /// </summary>
        public static IScMobileAuthenticationProvider Auth => (IScMobileAuthenticationProvider)DependencyResolver.Container.Resolve<IAuthenticationProvider>();

        /// <summary>Answers login as the server does and logs in through the login screen's view model.</summary>
        public static async Task<FakeMobileServer> LoggedInServer()
        {
            var server = new FakeMobileServer();
            // The login answer gives session S-42, which later requests send in their
            // Authorization header.
            server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-42</sessionId><apiVersion>5.10</apiVersion></rsp>");
            var login = await new Lantedor.ScMobile.Core.ViewModels.LoginViewModel { Server = server.Address, Username = "admin", Password = "pw" }.LoginAsync(false);
            // On failure, the assertion message is the login error's text.
            Assert.True(login.Succeeded, login.Error?.ToString());
            return server;
        }

        /// <summary>
        /// Bools print as "True" or "False", so the default ptz writes isPtz="True".
        /// </summary>
        public static string CameraXml(Guid guid, string name, bool ptz = true) =>
            $"<camera guid=\"{guid}\" isPtz=\"{ptz}\" isGhost=\"False\"><name>{name}</name><status>online</status><streamingTypes>mjpeg</streamingTypes>" +
            "<isSynchronized>False</isSynchronized><isShared>False</isShared><isSharedOverride>False</isSharedOverride></camera>";

        public static string AreaXml(Guid guid, string name) =>
            $"<area guid=\"{guid}\"><name>{name}</name><isFederatedDirectory>False</isFederatedDirectory><roleType>none</roleType>" +
            "<isSynchronized>False</isSynchronized><isShared>False</isShared><isSharedOverride>False</isSharedOverride></area>";

        /// <summary>
        /// Every door is named "Front door", whatever its guid.
        /// </summary>
        public static string DoorXml(Guid guid, bool locked, bool maintenance = false) =>
            $"<door guid=\"{guid}\" isLocked=\"{locked}\" isOpen=\"False\"><name>Front door</name><status>online</status><maintenanceMode>{maintenance}</maintenanceMode>" +
            "<isSynchronized>False</isSynchronized><isShared>False</isShared><isSharedOverride>False</isSharedOverride></door>";

        /// <summary>
        /// A camera info answer with every permission set to true.
        /// </summary>
        public const string CameraInfoXml = "<rsp status=\"ok\"><cameraInfo><canAddBookmark>true</canAddBookmark><canExecuteBasicPtzOperations>true</canExecuteBasicPtzOperations>" +
            "<canRecordManually>true</canRecordManually><canUsePresets>true</canUsePresets><canUseSpecificCommands>true</canUseSpecificCommands>" +
            "<canViewPlayback>true</canViewPlayback><canViewLive>true</canViewLive><canCenterOnClick>true</canCenterOnClick></cameraInfo></rsp>";

        /// <summary>
        /// Polls every 20 ms and fails the assertion once the given seconds have passed without the
        /// condition becoming true.
        /// </summary>
        public static async Task Until(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "condition not met in time");
                await Task.Delay(20);
            }
        }
    }
}
