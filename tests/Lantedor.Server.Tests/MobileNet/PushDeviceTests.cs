using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Net;
using Lantedor.Mobile.Net.SDL;
using Xunit;

namespace Lantedor.Server.Tests.MobileNet
{
    [Collection("server")]
    public class PushAndDeviceTests
    {
        private readonly ServerFixture m_server;

        public PushAndDeviceTests(ServerFixture server)
        {
            m_server = server;
        }

        private T Run<T>(T action) where T : class
        {
            m_server.Server.Ports.Get<T>().Post(action);
            action.GetType().GetMethod("WaitForAnswer").Invoke(action, null);
            return action;
        }

        private DeviceInfo Device(string id)
        {
            return Run(new GetAllDevicesAction()).Result.FirstOrDefault(d => d.Id == id);
        }

        [Fact]
        public void EachPlatformsPushIsSentWhenAnAlarmIsRaised()
        {
            Api.Session(m_server.Server, "operator", Api.Device("push-phone", MobileDeviceType.Android, "fcm-token-1", PushNotificationTypes.MissedAlarms));
            Api.Session(m_server.Server, "operator", Api.Device("push-iphone", MobileDeviceType.iOS, "apns-token-1", PushNotificationTypes.MissedAlarms));
            Api.Session(m_server.Server, "operator", Api.Device("push-blackberry", MobileDeviceType.BlackBerry, "2100000A", PushNotificationTypes.MissedAlarms));

            m_server.Server.SecurityCenter.Engine.AlarmManager.TriggerAlarm(ServerFixture.ForcedDoorAlarm, ServerFixture.MainEntrance);

            var received = new List<KeyValuePair<string, string>>();
            KeyValuePair<string, string> push;
            while (!(received.Any(p => p.Key == "/gcm/send" && p.Value.Contains("registration_id=fcm-token-1&"))
                && received.Any(p => p.Key == "/3/device/apns-token-1") && received.Any(p => p.Key == "/pap" && p.Value.Contains("2100000A"))))
            {
                Assert.True(m_server.Pushes.TryTake(out push, TimeSpan.FromSeconds(10)));
                received.Add(push);
            }
            Assert.Contains("Forced+door", received.First(p => p.Key == "/gcm/send" && p.Value.Contains("registration_id=fcm-token-1&")).Value);
            Assert.Contains("\"alert\":\"Forced door\"", received.First(p => p.Key == "/3/device/apns-token-1").Value);
            Assert.StartsWith("--OfDJwwYmBxdzItfR\r\n", received.First(p => p.Key == "/pap" && p.Value.Contains("2100000A")).Value, StringComparison.Ordinal);
        }

        [Fact]
        public void PushesStillGoOutAfterBlackBerryPushes()
        {
            Api.Session(m_server.Server, "operator", Api.Device("stall-phone", MobileDeviceType.Android, "fcm-token-2", PushNotificationTypes.MissedAlarms));
            Api.Session(m_server.Server, "operator", Api.Device("stall-blackberry", MobileDeviceType.BlackBerry, "2100000B", PushNotificationTypes.MissedAlarms));
            for (int i = 0; i < 3; i++)
            {
                m_server.Server.SecurityCenter.Engine.AlarmManager.TriggerAlarm(ServerFixture.ForcedDoorAlarm, ServerFixture.MainEntrance);
                KeyValuePair<string, string> push;
                do
                {
                    Assert.True(m_server.Pushes.TryTake(out push, TimeSpan.FromSeconds(10)), "Android push of alarm " + i);
                }
                while (!push.Value.Contains("registration_id=fcm-token-2&"));
            }
        }

        [Fact]
        public void SetNotificationsStoresTheTokenAndTypes()
        {
            string session = Api.Session(m_server.Server, "operator", Api.Device("notify-phone", MobileDeviceType.Android, "old-token"));
            Reply reply = Api.Post("users?action=setnotifications", "<pushnotificationtypes token=\"new-token\">1</pushnotificationtypes>", session);
            Assert.Equal("ok", reply.Xml.Attribute("status").Value);

            DeviceInfo device = Device("notify-phone");
            Assert.Equal("new-token", device.Token);
            Assert.Equal(PushNotificationTypes.MissedAlarms, device.PushNotificationTypes);
        }

        [Fact]
        public void BannedDeviceCannotLogOnUntilUnbannedAndDeletedDeviceIsGone()
        {
            string body = Api.LoginBody("banned-phone", "Android", "banned-token", 0);
            string session = Api.Session(m_server.Server, "operator", Api.Device("banned-phone", MobileDeviceType.Android, "banned-token"));

            m_server.Server.Ports.Get<BanDeviceNotification>().Post(new BanDeviceNotification("banned-phone"));
            Assert.True(Device("banned-phone").IsBanned);
            Assert.Equal(401, Api.Get("Root/Entities", session).Status);
            Reply refused = Api.Send("POST", "users?action=login", body, basic: "operator:operator");
            Assert.Equal("1000", refused.Xml.Element("error").Attribute("code").Value);
            Assert.Contains(Run(new GetBannedDevicesAction()).Result, d => d.Id == "banned-phone");

            m_server.Server.Ports.Get<UnbanDeviceNotification>().Post(new UnbanDeviceNotification("banned-phone"));
            Reply allowed = Api.Send("POST", "users?action=login", body, basic: "operator:operator");
            Assert.Equal("5000", allowed.Xml.Element("error").Attribute("code").Value);

            Assert.True(Run(new DeleteDeviceAction("banned-phone")).Result);
            Assert.Null(Device("banned-phone"));
        }

        [Fact]
        public void StreamUploadGoesToTheDeviceUnit()
        {
            string withoutUnit = Api.Session(m_server.Server, "operator", Api.Device("upload-phone", MobileDeviceType.Android, "upload-token"));
            Assert.Equal("fail", Api.Get("StreamUploadRequest", withoutUnit).Xml.Attribute("status").Value);

            var unit = Guid.NewGuid();
            DeviceInfo device = Device("upload-phone");
            device.SecurityCenterUnitId = unit;
            Run(new UpdateDevicesAction(new List<DeviceInfo> { device }) { UpdateSecurityCenterUnitId = true });
            string session = Api.Session(m_server.Server, "operator", Api.Device("upload-phone", MobileDeviceType.Android, "upload-token"));
            string redirect = Api.Get("StreamUploadRequest", session).Xml.Element("redirectUrl").Value;
            Assert.EndsWith("/gscmapi/StreamUpload", redirect);

            var request = (HttpWebRequest)WebRequest.Create(redirect);
            request.Method = "POST";
            request.Accept = "application/xml";
            request.ContentType = "multipart/x-mixed-replace;boundary=--jYTmUnGxUKjudOos";
            request.Headers["Authorization"] = "SessionId " + session;
            request.Timeout = 2000;
            byte[] video = Encoding.ASCII.GetBytes("----jYTmUnGxUKjudOos\r\nContent-Type: video/mp4\r\n\r\nframes");
            request.ContentLength = video.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(video, 0, video.Length);
            }
            try
            {
                request.GetResponse().Close();
            }
            catch (WebException)
            {
                // The upload handler writes no reply.
            }
            string folder = Path.Combine(m_server.Folder, "Uploads", unit.ToString("N"));
            Assert.True(Directory.Exists(folder) && Directory.GetFiles(folder).Any(f => File.ReadAllText(f).EndsWith("frames")));
        }
    }

    [Collection("server")]
    public class ServerServicesTests
    {
        private readonly ServerFixture m_server;

        public ServerServicesTests(ServerFixture server)
        {
            m_server = server;
        }

        [Fact]
        public void SdlKeepsHttpErrorsAndInvalidCredentials()
        {
            Assert.Equal(404, Api.Send("GET", "NoSuchCommand").Status);
            var errors = new GetAllHttpErrorsCommand();
            m_server.Server.Ports.Get<GetAllHttpErrorsCommand>().Post(errors);
            errors.WaitForAnswer();
            Assert.Contains(errors.Result, e => e.StatusCode == 404 && e.Target == "/gscmapi/NoSuchCommand" && e.Source == "127.0.0.1");

            string page = AdminPage("user=intruder&password=guess", null);
            Assert.Contains("Invalid user name or password.", page);
            var credentials = new GetAllInvalidCredentialsCommand();
            m_server.Server.Ports.Get<GetAllInvalidCredentialsCommand>().Post(credentials);
            credentials.WaitForAnswer();
            Assert.Contains(credentials.Result, c => c.User == "intruder" && c.Target == "Web admin");
        }

        [Fact]
        public void WebAdminLogsOnAndShowsTheServer()
        {
            var cookies = new CookieContainer();
            Assert.Contains("<form", AdminPage(null, cookies));
            string page = AdminPage("user=admin&password=secret", cookies);
            Assert.Contains("id=\"state\"", page);
            Assert.Contains("<td>RestApiPort</td><td>Good</td>", page);
            Assert.Contains("REST API sessions", AdminPage(null, cookies));
        }

        private static string AdminPage(string form, CookieContainer cookies)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + ServerFixture.AdminPort + "/admin/main/");
            request.CookieContainer = cookies ?? new CookieContainer();
            request.Timeout = 60000;
            if (form != null)
            {
                request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + ServerFixture.AdminPort + "/admin/Default.aspx");
                request.CookieContainer = cookies ?? new CookieContainer();
                request.Timeout = 60000;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.ASCII.GetBytes(form);
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                string page = reader.ReadToEnd();
                // The folder's default document refers the browser to the admin page, as a browser resolves it.
                return page.Contains("url=../Default.aspx") ? AdminPage(null, cookies, new Uri(response.ResponseUri, "../Default.aspx").AbsolutePath) : page;
            }
        }

        private static string AdminPage(string form, CookieContainer cookies, string path)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + ServerFixture.AdminPort + path);
            request.CookieContainer = cookies ?? new CookieContainer();
            request.Timeout = 60000;
            using (WebResponse response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void SelfSignedCertificateIsCreatedAndStored()
        {
            var action = new CreateSelfSignedCertificateAction();
            m_server.Server.Ports.Get<CreateSelfSignedCertificateAction>().Post(action);
            action.WaitForAnswer();
            X509Certificate2 certificate = action.Result;
            Assert.Equal("CN=Lantedor Mobile Test Certificate", certificate.Subject);
            Assert.True(certificate.IsSelfSigned());
            Assert.True(certificate.HasPrivateKey);

            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            Assert.Contains(store.Certificates.Cast<X509Certificate2>(), c => c.Thumbprint == certificate.Thumbprint);
            store.Remove(certificate);
            store.Close();
        }

        [Theory]
        [InlineData(ServerFixture.AndroidOtaPort, "Mozilla/5.0 (Linux; Android 2.3.4; Nexus S)", "/5.4.1/2.0/", "apk 5.4.1")]
        [InlineData(ServerFixture.BlackberryOtaPort, "BlackBerry9700/5.0.0.351", "/5.0.0/4.6.1/", "jad 5.0.0")]
        public void OtaFoldersGiveTheNewestPackage(int port, string userAgent, string folder, string package)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/");
            request.UserAgent = userAgent;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Assert.EndsWith(folder, response.ResponseUri.AbsolutePath);
                Assert.Equal(package, reader.ReadToEnd());
            }
        }

        [Fact]
        public void RequestWithRouteToIsProxiedToTheOtherServer()
        {
            string session = Api.Session(m_server.Server, "operator");
            Reply reply = Api.Get("Root/Entities?count=5&routeto=" + ServerFixture.SecondServerId, session);
            Assert.Equal("second", reply.Xml.Element("server").Value);
            Assert.Equal(ServerFixture.ServerId, reply.Headers["Mobile-RequestRouter"]);

            string forwarded;
            Assert.True(m_server.SecondServerRequests.TryTake(out forwarded, TimeSpan.FromSeconds(5)));
            Assert.StartsWith("GET /gscmapi/Root/Entities?count=5 HTTP/1.1", forwarded);
            Assert.Contains("Authorization: SessionId " + session, forwarded);
        }
    }
}
