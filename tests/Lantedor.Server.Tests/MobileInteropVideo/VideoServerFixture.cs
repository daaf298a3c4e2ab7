using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Lantedor.Mobile.Interop.SecurityCenter;
using Lantedor.Mobile.Interop.Video;
using Lantedor.Mobile.Server;
using Lantedor.Sdk;
using Xunit;

namespace Lantedor.Server.Tests.MobileInteropVideo
{
    /// <summary>
    /// A mobile server with its video workflow, started in this process (REST API on 18200, video streaming
    /// on 18201), and the requests the mobile client sends to it.
    /// </summary>
    public sealed class VideoServerFixture : IDisposable
    {
        public const int RestPort = 18200;
        public const int StreamingPort = 18201;
        public const string ServerId = "b0a7c7a8e1f34d7f9a1e000000000011";
        public static readonly Guid Lobby = new Guid("5f1c0f0e-0000-4000-8000-000000000201");
        public static readonly Guid ParkingPtz = new Guid("5f1c0f0e-0000-4000-8000-000000000202");

        public VideoServerFixture()
        {
            // The configuration's folder is the installation folder (exports, playback cache): one of its own.
            string folder = Path.GetDirectoryName(new Uri(typeof(VideoServerFixture).Assembly.CodeBase).LocalPath);
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "MobileInteropVideo")).FullName, "server.config.xml");
            new XElement("configuration",
                new XElement("MobileServerConfiguration", new XAttribute("SecurityCenterDataFile", "../securitycenter.xml"),
                    new XAttribute("SecurityCenterUserName", "admin"), new XAttribute("SecurityCenterPassword", "admin")),
                new XElement("ServerFarmConfiguration", new XAttribute("InstanceId", ServerId)),
                new XElement("RestApiConfiguration", new XAttribute("Port", RestPort)),
                new XElement("HttpStreamingConfiguration", new XAttribute("Port", StreamingPort), new XAttribute("VideoStreamingTimeline", 0)),
                new XElement("SecurityCenterConfiguration", new XAttribute("UserName", "admin"), new XAttribute("Password", "admin")),
                new XElement("WebServerConfiguration", new XElement("VirtualFolders",
                    Folder("BlackberryOta", 18202), Folder("AndroidOta", 18203), Folder("Monitor", 18204)))).Save(file);

            // The web admin site (always hosted, from the installation folder) loads the server's assemblies from its bin folder.
            string site = Path.Combine(folder, "WebPages", "WebAdmin");
            foreach (string source in Directory.GetFiles(site, "*", SearchOption.AllDirectories))
            {
                // The +1 skips the separator, so a file keeps its path relative to the output
                // folder (WebPages\WebAdmin\...) under the configuration's folder.
                string copy = Path.Combine(Path.GetDirectoryName(file), source.Substring(folder.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                // Overwrites copies left by an earlier run.
                File.Copy(source, copy, true);
            }
            MobileNet.ServerFixture.CopySiteAssemblies(folder, Path.Combine(Path.GetDirectoryName(file), "WebPages", "WebAdmin"));

            Server = new ServerHost(file);
            Server.Start();
            // Reads a private field by name, so renaming m_workflows in ServerHost breaks this
            // fixture. It is enumerated as IEnumerable, so the list's element type doesn't matter.
            var workflows = (IEnumerable)typeof(ServerHost).GetField("m_workflows", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Server);
            Video = workflows.OfType<VideoWorkflow>().FirstOrDefault();
            // Fails here with a clear message rather than with a null reference in every test.
            if (Video == null)
            {
                throw new InvalidOperationException("The server does not run the video workflow (ServerHost's list)");
            }
            // Like m_workflows, this depends on the private field's name in VideoWorkflow.
            var connection = (ISecurityCenterDirectoryConnection)typeof(VideoWorkflow).GetField("m_sdkConnection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Video);
            Engine = connection.SdkMaster;
        }

        public ServerHost Server { get; private set; }

        public VideoWorkflow Video { get; private set; }

        /// <summary>The video workflow's own Security Center connection.</summary>
        public IEngine Engine { get; private set; }

        private static XElement Folder(string name, int port)
        {
            // The three virtual folders differ only in name and port. Their ports must not clash
            // with RestPort or StreamingPort.
            return new XElement(name, new XAttribute("Port", port), new XAttribute("ListeningPort", false), new XAttribute("BaseUri", "/admin/"), new XAttribute("PhysicalPath", "."));
        }

        /// <summary>A session opened in the server's session store by the test (behind the licence check, see MobileNet Api.Session).</summary>
        public string Session(string user)
        {
            return MobileNet.Api.Session(Server, user);
        }

        /// <summary>POSTs to the REST API as the session and gives the answer's status attribute.</summary>
        public static string Post(string path, string body, string session)
        {
            var request = Request("POST", "http://127.0.0.1:" + RestPort + "/gscmapi/" + path);
            request.Headers["Authorization"] = "SessionId " + session;
            byte[] data = Encoding.UTF8.GetBytes(body);
            request.ContentType = "application/xml";
            // HttpWebRequest needs ContentLength set before the request stream is opened.
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // A root element without a status attribute gives null.
                    return (string)XElement.Load(response.GetResponseStream()).Attribute("status");
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return ((HttpWebResponse)ex.Response).StatusCode.ToString();
            }
        }

        /// <summary>Opens a camera stream on the streaming port as the client does (Stream/{type}?version=...).</summary>
        public static HttpWebResponse OpenStream(Guid camera, string session, string query)
        {
            // "N" formats the Guid as 32 hex digits without dashes. This always asks for the mjpeg
            // stream.
            var request = Request("GET", string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/streaming/Cameras/{1}/Stream/mjpeg?{2}", StreamingPort, camera.ToString("N"), query));
            request.Headers["Authorization"] = "SessionId " + session;
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // An error response is handed back so the caller can read its body, such as a
                // status="fail" document.
                return (HttpWebResponse)ex.Response;
            }
        }

        private static HttpWebRequest Request(string method, string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Accept = "application/xml";
            // Timeout covers getting the response. ReadWriteTimeout makes a stalled stream read
            // fail after 20 s instead of hanging the test.
            request.Timeout = 20000;
            request.ReadWriteTimeout = 20000;
            // Each request gets its own connection, so closing a stream's response ends only that
            // stream.
            request.KeepAlive = false;
            return request;
        }

        public void Dispose()
        {
            // Runs once, after every test in the collection.
            Server.Stop();
        }
    }

    /// <summary>
    /// Classes marked [Collection("video011")] share one fixture, so only one server is started on
    /// these fixed ports, and xUnit runs their tests one after another.
    /// </summary>
    [CollectionDefinition("video011")]
    public class VideoServerCollection : ICollectionFixture<VideoServerFixture>
    {
    }
}
