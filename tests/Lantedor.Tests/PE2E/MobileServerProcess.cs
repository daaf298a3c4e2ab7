using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AndroidHost;
using Xunit;

namespace Lantedor.Tests.PE2E
{
    /// <summary>
    /// The mobile server behind the licence check: the test harness (tests/Lantedor.Server.Harness: 014's ServerHost
    /// with the shipped configuration, each logon's session opened through the session store's OpenLicensed) under
    /// mono on free ports, started once for a test class and stopped after it.
    /// </summary>
    public sealed class MobileServerProcess : IDisposable
    {
        // tests/Lantedor.Tests/bin/CONFIG/net10.0/ -> the repository root and the build configuration.
        internal static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        internal static readonly string Configuration = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "..")).Name;
        readonly Process m_server;
        readonly StringBuilder m_output = new StringBuilder();

        public MobileServerProcess()
        {
            var listeners = Enumerable.Range(0, 6).Select(_ => new TcpListener(IPAddress.Loopback, 0)).ToList();
            listeners.ForEach(l => l.Start());
            var ports = listeners.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToList();
            listeners.ForEach(l => l.Stop());
            Address = "127.0.0.1:" + ports[0];
            var harness = Path.Combine(Root, "tests", "Lantedor.Server.Harness", "bin", Configuration, "net48", "Lantedor.Server.Harness.exe");
            var arguments = $"\"{harness}\" --rest {ports[0]} --streaming {ports[1]} --blackberry-ota {ports[2]} --android-ota {ports[3]} --admin {ports[4]} --push {ports[5]}";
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
    }
}
