using System;
using System.IO;
using System.Linq;
using AndroidHost;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using Lantedor.Sollarel.Android.Core;
using Lantedor.Tests.P007;
using Lantedor.Tests.P010;
using Xunit;
using static Lantedor.Tests.P007.PartStream;

namespace Lantedor.Tests.P008
{
    /// <summary>The entity browser and a live tile of the Sollarel app, against the cloud stand-in and a fake mobile server.</summary>
    [Collection("AndroidHost")]
    public class SollarelBrowseTests : IDisposable
    {
        static readonly Guid Camera = P007.P007.CameraGuid;
        readonly SollarelCloudFixture m_cloud = new SollarelCloudFixture();
        Host m_host;

        public SollarelBrowseTests()
        {
            var server = m_cloud.MobileServer;
            server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-8</sessionId><apiVersion>5.10</apiVersion></rsp>");
            server.Xml("GET Root/Entities", $"<rsp status=\"ok\"><entities total=\"1\">{P007.P007.CameraXml(Camera, "Dock camera", false)}</entities></rsp>");
        }

        public void Dispose()
        {
            if (m_host != null)
                SollarelAppTests.Stop(m_host);
            m_cloud.Dispose();
        }

        void SignIn(string email, string key)
        {
            m_host = SollarelAppTests.StartSollarel(m_cloud.Url.ToString().TrimEnd('/'));
            SollarelAppTests.WaitFor(m_host, "== Lantedor.Sollarel.Android.Core.LoginActivity");
            m_host.Execute("tap Cancel");
            m_host.Execute("type UsernameEditText " + email);
            m_host.Execute("type MobileKeyEditText " + key);
            m_host.Execute("tap LoginButton");
        }

        /// <summary>Taps the entity browser's row that shows the text.</summary>
        void TapRow(string text) => SollarelAppTests.OnUiThread(() =>
        {
            var views = new System.Collections.Generic.List<global::Android.Views.View> { m_host.CurrentActivity.FindViewById(Resource.Id.EntityBrowserRefresher) };
            for (int i = 0; i < views.Count; i++)
                if (views[i] is global::Android.Views.ViewGroup group)
                    views.AddRange(Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt));
            var row = views.OfType<global::Android.Widget.TextView>().First(t => t.Text == text).Parent;
            return row.FindViewById(Resource.Id.EntityBrowserItemLayout).PerformClick();
        });

        [Fact]
        public void ASite_ThenAnAccount_OpenWithTheirEntities()
        {
            SignIn(P010.P010.Bruno, P010.P010.BrunoKey);
            SollarelAppTests.WaitFor(m_host, "[1] Keller home");

            TapRow("Northwind Integration");
            SollarelAppTests.WaitFor(m_host, "[1] Warehouse West");
            TapRow("Keller home");

            SollarelAppTests.WaitFor(m_host, "[0] Dock camera");
        }

        [Fact]
        public void ALiveTile_StartingWithBuffering_Streams()
        {
            var server = m_cloud.MobileServer;
            server.Routes[$"GET Cameras/{Camera}/Stream/mjpeg"] = (c, r) =>
            {
                c.Response.StatusCode = 302;
                c.Response.RedirectLocation = $"http://{server.Address}/streaming/{Camera}";
                c.Response.Close();
            };
            server.Routes[$"GET streaming/{Camera}"] = (c, r) =>
            {
                var stream = new PartStream();
                // The mobile server's first player state is Buffering.
                stream.Video("playerstate", Bin(w => { w.Write((byte)PlayerState.Buffering); Str(w, ""); }));
                stream.Video("mjpegframe", Frame(DateTime.UtcNow, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }));
                stream.Serve(c, server.Stopping);
            };
            SignIn(P010.P010.Alice, P010.P010.AliceKey);
            SollarelAppTests.WaitFor(m_host, "[0] Dock camera");

            TapRow("Dock camera");

            // Streaming: the tile's progress message is gone and its snapshot button enabled, at the first request.
            SollarelAppTests.WaitFor(m_host, "SnapshotButton ImageButton" + Environment.NewLine);
            Assert.Single(server.Seen("GET", $"Cameras/{Camera}/Stream/mjpeg"));
        }
    }
}
