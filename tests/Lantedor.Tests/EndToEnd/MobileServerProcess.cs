using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.Graphics.Drawables;
using Bitmap = Android.Graphics.Bitmap;
using Android.OS;
using Android.Widget;
using AndroidHost;
using Xunit;

namespace Lantedor.Tests.EndToEnd
{
    /// <summary>
    /// The mobile server behind the licence check: the test harness (tests/Lantedor.Server.Harness: 014's ServerHost
    /// with the shipped configuration, each logon's session opened through the session store's OpenLicensed) under
    /// mono on free ports, started once for a test class and stopped after it.
    /// </summary>
    public class MobileServerProcess : IDisposable
    {
        // tests/Lantedor.Tests/bin/CONFIG/net10.0/ -> the repository root and the build configuration.
        internal static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        internal static readonly string Configuration = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "..")).Name;
        readonly Process m_server;
        readonly StringBuilder m_output = new StringBuilder();
        readonly string m_configuration;

        public MobileServerProcess() : this(true)
        {
        }

        /// <param name="licensed">false: 014's own start on a copy of the shipped configuration with the ports
        /// changed, written beside it (its paths are relative to its folder); the licence check refuses every log-on.</param>
        protected MobileServerProcess(bool licensed)
        {
            var listeners = Enumerable.Range(0, 6).Select(_ => new TcpListener(IPAddress.Loopback, 0)).ToList();
            listeners.ForEach(l => l.Start());
            var ports = listeners.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToList();
            listeners.ForEach(l => l.Stop());
            Address = "127.0.0.1:" + ports[0];
            var harness = Path.Combine(Root, "tests", "Lantedor.Server.Harness", "bin", Configuration, "net48", "Lantedor.Server.Harness.exe");
            var arguments = $"\"{harness}\" --rest {ports[0]} --streaming {ports[1]} --blackberry-ota {ports[2]} --android-ota {ports[3]} --admin {ports[4]} --push {ports[5]}";
            if (!licensed)
            {
                var bin = Path.Combine(Root, "Lantedor.Mobile.Server", "bin", Configuration, "net48");
                var configuration = XDocument.Load(Path.Combine(bin, "Lantedor.Mobile.Server.config.xml"));
                configuration.Root.Element("RestApiConfiguration").SetAttributeValue("Port", ports[0]);
                configuration.Root.Element("HttpStreamingConfiguration").SetAttributeValue("Port", ports[1]);
                foreach (var (folder, port) in new[] { ("BlackberryOta", ports[2]), ("AndroidOta", ports[3]), ("Monitor", ports[4]) })
                    configuration.Root.Descendants(folder).Single().SetAttributeValue("Port", port);
                m_configuration = Path.Combine(bin, "pe2e-" + ports[0] + ".config.xml");
                configuration.Save(m_configuration);
                arguments = $"\"{Path.Combine(bin, "Lantedor.Mobile.Server.exe")}\" \"{m_configuration}\"";
            }
            var started = new ManualResetEventSlim();
            m_server = new Process { StartInfo = new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true } };
            m_server.OutputDataReceived += (s, e) => { lock (m_output) m_output.AppendLine(e.Data); if (e.Data == null || e.Data.StartsWith("Mobile server started")) started.Set(); };
            m_server.ErrorDataReceived += (s, e) => { lock (m_output) m_output.AppendLine(e.Data); };
            m_server.Start();
            m_server.BeginOutputReadLine();
            m_server.BeginErrorReadLine();
            if (!started.Wait(TimeSpan.FromSeconds(60)) || m_server.HasExited)
            {
                Dispose();
                throw new InvalidOperationException("the mobile server did not start:\n" + Output);
            }
        }

        /// <summary>The REST API's address as a user types it in ScMobile (host:port).</summary>
        public string Address { get; }

        public string Output { get { lock (m_output) return m_output.ToString(); } }

        public void Dispose()
        {
            if (!m_server.HasExited)
            {
                try
                {
                    m_server.StandardInput.WriteLine("quit");
                }
                catch (IOException)
                {
                }
                if (!m_server.WaitForExit(10000))
                    m_server.Kill(true);
            }
            m_server.Dispose();
            if (m_configuration != null)
                File.Delete(m_configuration);
        }

        /// <summary>Waits until the screen shows the text; fails with the screen and the server's output.</summary>
        public string WaitFor(Host host, string text, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            var screen = host.Screen();
            while (!screen.Contains(text) && DateTime.UtcNow < until)
                screen = host.Execute("wait 0.2");
            Assert.True(screen.Contains(text), "not found: " + text + "\n" + screen + "\nserver:\n" + Output);
            return screen;
        }

        public void WaitForOutput(string text, int seconds = 20)
        {
            for (var until = DateTime.UtcNow.AddSeconds(seconds); !Output.Contains(text) && DateTime.UtcNow < until;)
                Thread.Sleep(200);
            Assert.True(Output.Contains(text), "the server did not write: " + text + "\n" + Output);
        }

        /// <summary>Asks the harness what Security Center holds of the camera (PTZ position, bookmarks) until the answer has the text.</summary>
        public void WaitForCamera(string camera, string text, int seconds = 20)
        {
            string answer = null;
            for (var until = DateTime.UtcNow.AddSeconds(seconds); answer?.Contains(text) != true && DateTime.UtcNow < until;)
            {
                m_server.StandardInput.WriteLine("camera " + camera);
                Thread.Sleep(500);
                answer = Output.Split('\n').LastOrDefault(l => l.StartsWith("camera " + camera + ":"));
            }
            Assert.True(answer?.Contains(text) == true, "camera " + camera + ", expected: " + text + "\nserver:\n" + Output);
        }

        /// <summary>Frames arrive in the front activity's video view (the first view of that id): the picture it shows changes.</summary>
        public static void FramesArrive(Host host, int videoView)
        {
            var activity = host.CurrentActivity;
            var frames = new HashSet<Bitmap>();
            for (var until = DateTime.UtcNow.AddSeconds(10); frames.Count < 2 && DateTime.UtcNow < until; Thread.Sleep(100))
            {
                var frame = OnUiThread(() => (activity.FindViewById<ImageView>(videoView)?.Drawable as BitmapDrawable)?.Bitmap);
                if (frame != null)
                    frames.Add(frame);
            }
            Assert.True(frames.Count >= 2, "no frames in " + activity + "'s video view\n" + host.Screen());
        }

        /// <summary>
        /// On a tile's seek screen (ScMobile's and Sollarel's have the same views), chooses an hour before the time the
        /// screen opens at (just after midnight: the day's start) and seeks: gives the time chosen.
        /// </summary>
        public TimeSpan SeekAnHourBack(Host host)
        {
            host.Execute("tap PlaybackSeek");
            var seek = WaitFor(host, "SeekButton Button");
            var shown = TimeSpan.Parse(Regex.Match(seek, "TextTime Button \"([^\"]+)\"").Groups[1].Value);
            var chosen = shown.Hours > 0 ? shown - TimeSpan.FromHours(1) : TimeSpan.Zero;
            host.Execute("tap TextTime");
            host.Execute("type HourPicker " + chosen.Hours);
            host.Execute("type MinutePicker " + chosen.Minutes);
            host.Execute("type SecondPicker " + chosen.Seconds);
            host.Execute("tap DoneButton");
            host.Execute("tap SeekButton");
            return chosen;
        }

        /// <summary>The time of day the playback tile shows (once it shows one).</summary>
        public TimeSpan PlaybackTime(Host host)
        {
            Match time = null;
            for (var until = DateTime.UtcNow.AddSeconds(20); time?.Success != true && DateTime.UtcNow < until;)
                time = Regex.Match(host.Execute("wait 0.2"), "PlaybackTimestamp TextView \"\\S+ (\\S+)");
            Assert.True(time.Success, "no playback time\n" + host.Screen() + "\nserver:\n" + Output);
            return TimeSpan.Parse(time.Groups[1].Value);
        }

        /// <summary>Runs the app's code on the UI thread and gives its result.</summary>
        public static T OnUiThread<T>(Func<T> function)
        {
            using var done = new ManualResetEventSlim();
            T result = default;
            Exception error = null;
            new Handler(Looper.MainLooper).Post(() =>
            {
                try { result = function(); } catch (Exception e) { error = e; } finally { done.Set(); }
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            if (error != null)
                throw error;
            return result;
        }
    }
}
