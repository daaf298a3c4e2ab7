using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.Security;
using Lantedor.Mobile.Common.Sessions;
using Lantedor.Mobile.Net;
using Lantedor.Mobile.Server;

namespace Lantedor.Server.Tests.MobileNet
{
    /// <summary>
    /// One HTTP reply as Send reads it, whatever its status, with the body kept as text.
    /// </summary>
    internal sealed class Reply
    {
        public int Status;
        public string Body;
        public WebHeaderCollection Headers;
        public string ContentType;

        /// <summary>
        /// Parses the body again on each access and throws when the body is not XML, as with JSON
        /// replies.
        /// </summary>
        public XElement Xml
        {
            get { return XElement.Parse(Body); }
        }
    }

    /// <summary>Requests as the ScMobile client sends them (Accept, Accept-Language, SessionId or Basic authorization).</summary>
    internal static class Api
    {
        public static string Url(string path)
        {
            return "http://127.0.0.1:" + ServerFixture.RestPort + "/gscmapi/" + path;
        }

        public static Reply Send(string method, string path, string body = null, string accept = "application/xml", string session = null, string basic = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url(path));
            request.Method = method;
            request.Accept = accept;
            // A 302 must reach the test with its Location header, not be followed.
            request.AllowAutoRedirect = false;
            request.Timeout = 20000;
            request.Headers["Accept-Language"] = "en";
            if (session != null)
            {
                request.Headers["Authorization"] = "SessionId " + session;
            }
            // Basic replaces SessionId when both are given, so only one Authorization header goes
            // out.
            if (basic != null)
            {
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(basic));
            }
            if (method == "POST")
            {
                // A null body goes out as zero-length content.
                byte[] data = Encoding.UTF8.GetBytes(body ?? string.Empty);
                request.ContentType = "application/xml";
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            HttpWebResponse response;
            // Statuses of 400 and above throw a WebException that still carries the response, so
            // they come back as a Reply. Failures without a response, such as a timeout,
            // propagate.
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return new Reply { Status = (int)response.StatusCode, Headers = response.Headers, ContentType = response.ContentType, Body = reader.ReadToEnd() };
            }
        }

        public static Reply Get(string path, string session)
        {
            return Send("GET", path, session: session);
        }

        public static Reply Post(string path, string body, string session)
        {
            return Send("POST", path, body, session: session);
        }

        /// <summary>The login body of the client: a device, its push token and the notifications it wants.</summary>
        public static string LoginBody(string deviceId, string type, string token, int pushNotificationTypes)
        {
            // Values are concatenated without escaping, so callers must pass text that is already
            // valid inside XML.
            return "<login><device id=\"" + deviceId + "\" model=\"Pixel 7\" type=\"" + type + "\"><osversion>14</osversion>"
                + "<pushnotificationtypes>" + pushNotificationTypes + "</pushnotificationtypes><softwareversion apptype=\"0\">5.4.1</softwareversion>"
                + "<token>" + token + "</token></device><security passwordcheck=\"false\" /></login>";
        }

        /// <summary>
        /// A session the test opens itself in the server's session store (its internal OpenLicensed, where a licensed
        /// logon goes on): the tests begin behind the licence check. A device is then stored as a logon stores it.
        /// </summary>
        public static string Session(ServerHost server, string user, DeviceInfo device = null)
        {
            // The user is resolved first because the device needs its Id before the session is
            // opened and the device stored.
            var authenticated = new GetAuthenticatedUserAction(user, new PasswordString(user, false), false, SecurityCenterApplicationType.Mobile);
            server.Ports.Get<GetAuthenticatedUserAction>().Post(authenticated);
            authenticated.WaitForAnswer();
            if (device != null)
            {
                device.UserId = authenticated.Result.Id;
            }
            var session = new NewMobileSessionAction(authenticated.Result, "::1", device);
            server.Sessions.OpenLicensed(session);
            session.WaitForAnswer();
            if (device != null)
            {
                // Stored only after the session opened, as a logon does.
                var update = new UpdateDevicesAction(new List<DeviceInfo> { device });
                server.Ports.Get<UpdateDevicesAction>().Post(update);
                update.WaitForAnswer();
            }
            // This Id is what callers put after "SessionId " in the Authorization header.
            return session.Result.Id;
        }

        public static DeviceInfo Device(string id, MobileDeviceType type, string token, PushNotificationTypes types = PushNotificationTypes.None)
        {
            return new DeviceInfo(id, type, MobileAppType.SecurityCenter, "Pixel 7", token, "14", "5.4.1") { PushNotificationTypes = types };
        }
    }
}
