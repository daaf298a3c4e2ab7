using System;
using System.IO;
using System.Net;
using System.Xml.Linq;
using Lantedor.Mobile.Server;
using Xunit;

namespace Lantedor.Server.Tests.MobileNet
{
    [Collection("server")]
    public class StartStopTests
    {
        private readonly ServerFixture m_server;

        public StartStopTests(ServerFixture server)
        {
            m_server = server;
        }

        [Fact]
        public void ServerStartsOnItsConfiguredPortAndStops()
        {
            string configuration = Path.Combine(m_server.Folder, "server-startstop.config.xml");
            XDocument document = XDocument.Load(Path.Combine(m_server.Folder, "server-tests.config.xml"));
            // A second server runs alongside the fixture's, so every port moves out of the
            // fixture's 18100–18104 range.
            document.Root.Element("RestApiConfiguration").SetAttributeValue("Port", 18300);
            document.Root.Element("HttpStreamingConfiguration").SetAttributeValue("Port", 18301);
            foreach (XElement folder in document.Root.Element("WebServerConfiguration").Element("VirtualFolders").Elements())
            {
                // 18102–18104 become 18302–18304, matching the ports awaited below.
                folder.SetAttributeValue("Port", (int)folder.Attribute("Port") + 200);
            }
            document.Save(configuration);

            ServerFixture.WaitForFreePorts(18300, 18301, 18302, 18303, 18304);
            var server = new ServerHost(configuration);
            server.Start();
            string url = "http://127.0.0.1:18300/gscmapi/ServerApiVersion";
            using (var response = (HttpWebResponse)Request(url).GetResponse())
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            }

            server.Stop();
            // After Stop the request must fail, either refused or after the 5-second timeout; both
            // raise WebException.
            Assert.Throws<WebException>(() => Request(url).GetResponse().Close());
        }

        private static HttpWebRequest Request(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Accept = "application/xml";
            request.Timeout = 5000;
            return request;
        }
    }
}
