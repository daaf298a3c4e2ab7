using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Lantedor.Mobile.Server;
using Xunit;

namespace Lantedor.Server.Tests.MobileNet
{
    /// <summary>
    /// One mobile server for the tests, started in this process from a configuration written beside the tests
    /// (REST API on 18100), with a push receiver on 18190 (GCM, APNs and PAP requests) and a second farm member on [::1]:18100.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const int RestPort = 18100;
        public const int StreamingPort = 18101;
        public const int BlackberryOtaPort = 18102;
        public const int AndroidOtaPort = 18103;
        public const int AdminPort = 18104;
        public const int PushPort = 18190;
        /// <summary>
        /// Written as the server's InstanceId; SecondServerId is the farm member entry's ServerId.
        /// </summary>
        public const string ServerId = "b0a7c7a8e1f34d7f9a1e000000000001";
        public const string SecondServerId = "b0a7c7a8e1f34d7f9a1e000000000002";
        public static readonly Guid Lobby = new Guid("5f1c0f0e-0000-4000-8000-000000000201");
        public static readonly Guid ParkingPtz = new Guid("5f1c0f0e-0000-4000-8000-000000000202");
        public static readonly Guid HeadOffice = new Guid("5f1c0f0e-0000-4000-8000-000000000100");
        public static readonly Guid MainEntrance = new Guid("5f1c0f0e-0000-4000-8000-000000000301");
        public static readonly Guid ForcedDoorAlarm = new Guid("5f1c0f0e-0000-4000-8000-000000000401");

        private readonly HttpListener m_pushListener = new HttpListener();
        /// <summary>
        /// The configuration gives the farm member only the address "[::1]", and this listener
        /// answers there on RestPort.
        /// </summary>
        private readonly TcpListener m_secondServer = new TcpListener(IPAddress.IPv6Loopback, RestPort);

        public ServerFixture()
        {
            // Every file the fixture writes goes beside the test assembly, and the configuration's
            // relative paths resolve from there.
            Folder = Path.GetDirectoryName(new Uri(typeof(ServerFixture).Assembly.CodeBase).LocalPath);
            // The data file and configuration must exist before ServerHost is constructed, because
            // the configuration names securitycenter-tests.xml.
            WriteDataFile();
            string configuration = WriteConfiguration();
            CopySiteAssemblies(Folder, Path.Combine(Folder, "WebPages", "WebAdmin"));
            WriteOtaFolders();

            // Runs before the push listener and the farm member bind PushPort and RestPort, so a
            // lingering earlier run fails here rather than at Start.
            WaitForFreePorts(RestPort, StreamingPort, BlackberryOtaPort, AndroidOtaPort, AdminPort, PushPort);
            m_pushListener.Prefixes.Add(string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", PushPort));
            m_pushListener.Start();
            // Starts a receive loop: each OnPush call re-arms the next receive.
            m_pushListener.BeginGetContext(OnPush, null);
            m_secondServer.Start();
            m_secondServer.BeginAcceptTcpClient(OnSecondServer, null);

            // Started last so the push receiver and the farm member already accept when the server
            // first contacts them.
            Server = new ServerHost(configuration);
            Server.Start();
        }

        public string Folder { get; private set; }

        /// <summary>Connections closed by an earlier run hold their port for a while (TIME_WAIT): waits until each can be bound.</summary>
        internal static void WaitForFreePorts(params int[] ports)
        {
            // One 90-second deadline covers all ports together, not each one in turn.
            DateTime end = DateTime.UtcNow.AddSeconds(90);
            foreach (int port in ports)
            {
                while (true)
                {
                    // The probe binds IPAddress.Any and is stopped at once. Once the deadline
                    // passes, the exception filter no longer matches and the SocketException
                    // escapes to the caller.
                    var probe = new TcpListener(IPAddress.Any, port);
                    try
                    {
                        probe.Start();
                        probe.Stop();
                        break;
                    }
                    catch (SocketException) when (DateTime.UtcNow < end)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        public ServerHost Server { get; private set; }

        /// <summary>The push requests received: path, then body.</summary>
        public BlockingCollection<KeyValuePair<string, string>> Pushes { get; } = new BlockingCollection<KeyValuePair<string, string>>();

        /// <summary>The requests the second farm member received (request line and headers).</summary>
        public BlockingCollection<string> SecondServerRequests { get; } = new BlockingCollection<string>();

        /// <summary>The stand-in data file with a thumbnail on the Lobby camera.</summary>
        private void WriteDataFile()
        {
            // First throws if no camera element is named Lobby.
            XDocument data = XDocument.Load(Path.Combine(Folder, "securitycenter.xml"));
            string thumbnail;
            // A blank 8×6 PNG, base64-encoded into the Thumbnail custom field's value.
            using (var bitmap = new Bitmap(8, 6))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                thumbnail = Convert.ToBase64String(stream.ToArray());
            }
            XElement lobby = data.Descendants("camera").First(c => (string)c.Attribute("name") == "Lobby");
            lobby.Add(new XElement("customField", new XAttribute("name", "Thumbnail"), new XAttribute("value", thumbnail)));
            // Saved under a new name, so securitycenter.xml keeps no thumbnail from run to run.
            data.Save(Path.Combine(Folder, "securitycenter-tests.xml"));
        }

        private string WriteConfiguration()
        {
            string file = Path.Combine(Folder, "server-tests.config.xml");
            // OnPush chooses its answer from these paths: "/gcm" prefix, exactly "/pap", anything
            // else.
            string push = "http://127.0.0.1:" + PushPort;
            new XElement("configuration",
                new XElement("MobileServerConfiguration",
                    new XAttribute("SecurityCenterDataFile", "securitycenter-tests.xml"),
                    new XAttribute("SecurityCenterUserName", "admin"),
                    new XAttribute("SecurityCenterPassword", "admin"),
                    new XAttribute("AndroidPushAddress", push + "/gcm/send"),
                    new XAttribute("ApplePushAddress", push + "/3/device"),
                    new XAttribute("BlackberryPushAddress", push + "/pap"),
                    new XElement("FarmMembers", new XElement("FarmMember", new XAttribute("ServerId", SecondServerId), new XAttribute("IPAddress", "[::1]")))),
                new XElement("ServerFarmConfiguration", new XAttribute("InstanceId", ServerId)),
                new XElement("RestApiConfiguration", new XAttribute("Port", RestPort)),
                new XElement("HttpStreamingConfiguration", new XAttribute("Port", StreamingPort)),
                new XElement("WebServerConfiguration",
                    new XElement("VirtualFolders",
                        VirtualFolder("BlackberryOta", BlackberryOtaPort, "./Ota/BlackBerry"),
                        VirtualFolder("AndroidOta", AndroidOtaPort, "./Ota/Android"),
                        VirtualFolder("Monitor", AdminPort, "./WebPages/WebAdmin", "/admin/")),
                    new XElement("AdminAccount", new XAttribute("Name", "admin"), new XAttribute("Password", "secret")))).Save(file);
            return file;
        }

        /// <summary>
        /// BaseUri defaults to "/"; only Monitor is mounted under "/admin/".
        /// </summary>
        private static XElement VirtualFolder(string name, int port, string path, string baseUri = "/")
        {
            return new XElement(name, new XAttribute("Port", port), new XAttribute("BaseUri", baseUri), new XAttribute("PhysicalPath", path));
        }

        /// <summary>The OTA downloads: version folders holding the Android 2.0 package and the BlackBerry 4.6.1 descriptor.</summary>
        private void WriteOtaFolders()
        {
            // Layout is Ota/<platform>/<app version>/<device version>/file. Each file's text
            // carries its version, so a test can tell which download came back.
            string blackberry = Path.Combine(Folder, "Ota", "BlackBerry", "5.0.0", "4.6.1");
            Directory.CreateDirectory(blackberry);
            File.WriteAllText(Path.Combine(blackberry, "ScMobile.jad"), "jad 5.0.0");
            // Two Android app versions, 5.3.0 and 5.4.1, both for 2.0.
            foreach (string version in new[] { "5.3.0", "5.4.1" })
            {
                string folder = Path.Combine(Folder, "Ota", "Android", version, "2.0");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "ScMobile.apk"), "apk " + version);
            }
        }

        /// <summary>The web admin site's domain loads the server's assemblies from the site's bin folder.</summary>
        internal static void CopySiteAssemblies(string from, string site)
        {
            string bin = Path.Combine(site, "bin");
            Directory.CreateDirectory(bin);
            foreach (string name in new[] { "Lantedor.Mobile.Common.dll", "Lantedor.Mobile.Net.dll", "Lantedor.Sdk.dll", "BouncyCastle.Crypto.dll" })
            {
                // Overwrites, so a rerun over an existing bin folder does not throw.
                File.Copy(Path.Combine(from, name), Path.Combine(bin, name), true);
            }
        }

        /// <summary>The push services: GCM answers with a message id, PAP with the gateway's push response, APNs with 200.</summary>
        private void OnPush(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                // After Dispose closes the listener, EndGetContext throws and the catch ends the
                // loop without re-arming. The next receive is armed before handling, so a push
                // arriving meanwhile is not missed.
                context = m_pushListener.EndGetContext(result);
                m_pushListener.BeginGetContext(OnPush, null);
            }
            catch (Exception)
            {
                return;
            }
            // Body read as UTF-8 without a BOM.
            string body = new StreamReader(context.Request.InputStream, new UTF8Encoding(false), false).ReadToEnd();
            // Recorded before the answer is written, so a test may take the push before its sender
            // has the response.
            Pushes.Add(new KeyValuePair<string, string>(context.Request.Url.AbsolutePath, body));
            string path = context.Request.Url.AbsolutePath;
            // "/gcm/send" gets "id=1:42", "/pap" gets the XML with code 1001, and "/3/device" gets
            // "ok". No status is set, so each answer goes out with HttpListener's default 200.
            byte[] answer = Encoding.ASCII.GetBytes(path.StartsWith("/gcm", StringComparison.Ordinal) ? "id=1:42" : path == "/pap" ? "<?xml version=\"1.0\"?><pap><push-response push-id=\"1\"><response-result code=\"1001\" desc=\"Accepted for processing\"/></push-response></pap>" : "ok");
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        /// <summary>The second server of the farm: answers every request with its own text.</summary>
        private void OnSecondServer(IAsyncResult result)
        {
            TcpClient client;
            try
            {
                // Same loop shape as OnPush; once Dispose stops the listener, the catch ends the
                // accept loop.
                client = m_secondServer.EndAcceptTcpClient(result);
                m_secondServer.BeginAcceptTcpClient(OnSecondServer, null);
            }
            catch (Exception)
            {
                return;
            }
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var request = new StringBuilder();
                string line;
                // Stops at the blank line that ends the headers, or at end of stream. A request
                // body is never read.
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    request.AppendLine(line);
                }
                SecondServerRequests.Add(request.ToString());
                // Content-Length is the UTF-8 byte count of this body, 46. "Connection: close"
                // matches the client being disposed right after.
                byte[] body = Encoding.UTF8.GetBytes("<rsp status=\"ok\"><server>second</server></rsp>");
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/xml\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        public void Dispose()
        {
            // The server is stopped before its fakes, so it does not find them gone while still
            // running.
            Server.Stop();
            m_pushListener.Close();
            m_secondServer.Stop();
        }
    }

    /// <summary>
    /// xUnit gives every test class marked [Collection("server")] the same ServerFixture instance,
    /// created once and disposed after the last of them.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
