using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Lantedor.Server.Tests.MobileNet
{
    [Collection("server")]
    public class LogOnTests
    {
        private readonly ServerFixture m_server;

        public LogOnTests(ServerFixture server)
        {
            m_server = server;
        }

        [Fact]
        public void StartedServerAnswersOpenEndpoints()
        {
            // Open endpoints: no session or credentials are sent.
            Reply version = Api.Send("GET", "ServerApiVersion");
            Assert.Equal(200, version.Status);
            Assert.Equal("3.2", version.Xml.Element("apiVersion").Value);

            Reply test = Api.Send("GET", "Test", accept: "text/html");
            Assert.Equal(200, test.Status);
            Assert.Contains("Reachable", test.Body);
        }

        [Fact]
        public void LoginWithTheRightPasswordIsRefusedWithoutALicence()
        {
            // The password is right, but no licence is present, so code 5000 is returned. Basic
            // credentials on another command are refused too.
            Reply login = Api.Send("POST", "users?action=login", Api.LoginBody("login-device", "Android", "login-token", 0), basic: "operator:operator");
            Assert.Equal("fail", login.Xml.Attribute("status").Value);
            Assert.Equal("5000", login.Xml.Element("error").Attribute("code").Value);
            Assert.Equal(401, Api.Send("GET", "Root/Entities", basic: "operator:operator").Status);
        }

        [Fact]
        public void LogoutEndsTheSession()
        {
            string session = Api.Session(m_server.Server, "operator");
            Assert.Equal(200, Api.Get("Cameras/" + ServerFixture.Lobby.ToString("N") + "/Info", session).Status);

            // Logout takes an empty body. The same session Id is refused afterwards.
            Assert.Equal(200, Api.Post("users?action=logout", string.Empty, session).Status);
            Assert.Equal(401, Api.Get("Cameras/" + ServerFixture.Lobby.ToString("N") + "/Info", session).Status);
        }

        [Fact]
        public void WrongPasswordMissingSessionAndWrongAcceptAreRefused()
        {
            Reply wrongPassword = Api.Send("POST", "users?action=login", string.Empty, basic: "operator:nope");
            Assert.Equal(401, wrongPassword.Status);
            Assert.Equal("fail", wrongPassword.Xml.Attribute("status").Value);
            Assert.Equal("401", wrongPassword.Xml.Element("error").Attribute("code").Value);

            Reply noSession = Api.Send("GET", "Root/Entities");
            Assert.Equal(401, noSession.Status);
            Assert.Contains("Basic", noSession.Headers["WWW-Authenticate"]);
            // A well-formed Id that no session has is refused the same way.
            Assert.Equal(401, Api.Get("Root/Entities", "0123456789abcdef0123456789abcdef").Status);

            string session = Api.Session(m_server.Server, "operator");
            // An Accept the API cannot produce gives 406 even with a valid session.
            Assert.Equal(406, Api.Send("GET", "Root/Entities", accept: "text/plain", session: session).Status);
        }

        [Fact]
        public void RunOfWrongPasswordsLocksTheUserOutAndIsRecordedInTheSecurityLog()
        {
            Reply reply = null;
            // Five different wrong passwords for one user. Only the fifth reply is checked for the
            // lockout message.
            for (int i = 0; i < 5; i++)
            {
                reply = Api.Send("POST", "users?action=login", string.Empty, basic: "guesser:guess" + i);
            }
            Assert.Equal("Too many logon attempts; try again later.", reply.Xml.Element("error").Element("message").Value);
            var credentials = new Lantedor.Mobile.Net.SDL.GetAllInvalidCredentialsCommand();
            m_server.Server.Ports.Get<Lantedor.Mobile.Net.SDL.GetAllInvalidCredentialsCommand>().Post(credentials);
            credentials.WaitForAnswer();
            // Logon failures on the REST API are recorded with the target "Mobile".
            Assert.Contains(credentials.Result, c => c.User == "guesser" && c.Target == "Mobile");
        }

        [Fact]
        public void JsonIsAnsweredForJsonRequest()
        {
            string session = Api.Session(m_server.Server, "operator");
            Reply reply = Api.Send("GET", "Cameras/" + ServerFixture.Lobby.ToString("N") + "/Info", accept: "application/jsonrequest", session: session);
            // JSON replies cannot be read through Reply.Xml, so the body is checked as text.
            Assert.Equal("application/jsonrequest", reply.ContentType);
            Assert.StartsWith("{\"rsp\": {", reply.Body);
            Assert.Contains("\"canViewLive\":true", reply.Body);

            Reply error = Api.Send("POST", "users?action=login", string.Empty, accept: "application/jsonrequest", basic: "operator:nope");
            Assert.Contains("\"code\":401", error.Body);
        }
    }

    [Collection("server")]
    public class EntityTests
    {
        private readonly string m_session;

        public EntityTests(ServerFixture server)
        {
            m_session = Api.Session(server.Server, "admin");
        }

        [Fact]
        public void RootAndAreaEntitiesAreFilteredPagedAndSearched()
        {
            // The type list ends with a comma. The root holds one area and three cameras directly,
            // and no door.
            XElement root = Api.Get("Root/Entities?count=20&start=0&filter=types:camera,door,area,", m_session).Xml.Element("entities");
            Assert.Equal(new[] { "area", "camera", "camera", "camera" }, root.Elements().Select(e => e.Name.LocalName));

            // total counts every match, while count=2 from start=1 returns two.
            XElement page = Api.Get("Areas/" + ServerFixture.HeadOffice.ToString("N") + "/Entities?count=2&start=1&filter=types:camera,door,area,", m_session).Xml.Element("entities");
            Assert.Equal("4", page.Attribute("total").Value);
            Assert.Equal(2, page.Elements().Count());

            // The name search ignores case: "DOCK" finds "Loading dock".
            XElement found = Api.Get("Root/Entities?count=20&start=0&filter=types:camera,&name=DOCK", m_session).Xml.Element("entities");
            Assert.Equal("Loading dock", found.Element("camera").Element("name").Value);
            Assert.Equal("offline", found.Element("camera").Element("status").Value);
        }

        [Fact]
        public void CameraInfoAndThumbnail()
        {
            XElement info = Api.Get("Cameras/" + ServerFixture.ParkingPtz.ToString("N") + "/Info", m_session).Xml.Element("cameraInfo");
            Assert.Equal("True", info.Element("canExecuteBasicPtzOperations").Value);
            Assert.Equal("True", info.Element("canViewLive").Value);

            XElement thumbnail = Api.Get("Cameras/" + ServerFixture.Lobby.ToString("N") + "/Thumbnail", m_session).Xml.Element("thumbnail");
            // The thumbnail is Base64 text that must decode to at least one byte.
            Assert.NotEmpty(Convert.FromBase64String(thumbnail.Value));
        }
    }
}
