using System;
using System.IO;
using System.Linq;
using AndroidHost;
using Lantedor.Tests.P007;
using Xunit;
using static Lantedor.Tests.P007.PartStream;

namespace Lantedor.Tests.P005
{
    [Collection("AndroidHost")]
    public class ScMobileLoggedInTests
    {
        static string AppPath => Path.Combine(AppContext.BaseDirectory, "Lantedor.ScMobile.Android.Phone.dll");

        [Fact]
        public void Explore()
        {
            var log = new System.Text.StringBuilder();
            using var server = new FakeMobileServer();
            server.Xml("GET ServerApiVersion", "<rsp status=\"ok\"><apiVersion>5.10</apiVersion></rsp>");
            server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-42</sessionId><apiVersion>5.10</apiVersion></rsp>");
            server.Routes["GET Root/Entities"] = (c, r) => FakeMobileServer.Reply(c, 200, "application/xml",
                $"<rsp status=\"ok\"><entities total=\"1\">{P007.P007.AreaXml(P007.P007.AreaGuid, "Head office")}</entities></rsp>");
            server.Routes[$"GET Areas/{P007.P007.AreaGuid}/Entities"] = (c, r) => FakeMobileServer.Reply(c, 200, "application/xml",
                $"<rsp status=\"ok\"><entities total=\"1\">{P007.P007.CameraXml(P007.P007.CameraGuid, "Lobby")}</entities></rsp>");
            var stream = new PartStream();
            var cam = P007.P007.CameraGuid;
            var inst = Guid.NewGuid();
            server.Xml($"GET Cameras/{cam}/Info", P007.P007.CameraInfoXml);
            server.Routes[$"GET Cameras/{cam}/Stream/mjpeg"] = (c, r) =>
            {
                c.Response.StatusCode = 302;
                c.Response.RedirectLocation = $"http://{server.Address}/streaming/{cam}";
                c.Response.Close();
            };
            server.Routes[$"GET streaming/{cam}"] = (c, r) => stream.Serve(c, server.Stopping);
            stream.Video("instanceid", Bin(w => Str(w, inst.ToString())));
            stream.Video("serverid", Bin(w => Str(w, "srv-1")));
            stream.Video("camerainfo", Bin(w => { Str(w, "Eastern Standard Time"); w.Write((byte)1); }));
            stream.Video("playerstate", Bin(w => { w.Write((byte)Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video.PlayerState.Streaming); Str(w, ""); }));
            stream.Video("mjpegframe", Frame(DateTime.UtcNow, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 }));
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "p005-" + Guid.NewGuid().ToString("N")));
            var host = Host.Start(AppPath);
            try
            {
                foreach (var cmd in File.ReadAllLines("/tmp/appsc2/cmds.txt"))
                {
                    var c = cmd.Replace("PORT", server.Port.ToString());
                    log.AppendLine(">>> " + c).AppendLine(host.Execute(c));
                }
            }
            finally
            {
                log.AppendLine("REQUESTS: " + string.Join("\n", server.Requests.Select(r => r.Method + " " + r.Path + " " + r.Query)));
                File.WriteAllText("/tmp/appsc2/out.txt", log.ToString());
                host.Stop();
            }
        }
    }
}
