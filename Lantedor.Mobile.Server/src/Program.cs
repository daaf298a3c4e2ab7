using System;
using System.IO;
using System.Threading;

namespace Lantedor.Mobile.Server
{
    /// <summary>
    /// Starts the mobile server: <c>mono Lantedor.Mobile.Server.exe [configuration file]</c> (default: the
    /// Lantedor.Mobile.Server.config.xml beside the program). It runs until "quit" is typed or the process is
    /// stopped.
    /// </summary>
    public static class Program
    {
        public const string DefaultConfigurationFile = "Lantedor.Mobile.Server.config.xml";

        public static int Main(string[] args)
        {
            string configurationFile = args.Length > 0
                ? args[0]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultConfigurationFile);
            // A missing configuration file ends the program with exit code 1 before any server is
            // created.
            if (!File.Exists(configurationFile))
            {
                Console.Error.WriteLine("Configuration file not found: " + configurationFile);
                return 1;
            }
            using (var server = new ServerHost(configurationFile))
            {
                server.Start();
                Console.WriteLine("Mobile server started. Type quit to stop.");
                var stopped = new ManualResetEvent(false);
                // Cancelling the default termination keeps the process alive, so Main leaves the
                // using block and the server is still disposed.
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stopped.Set();
                };
                // This is a background thread, so it never keeps the process alive. If input ends
                // (ReadLine returns null), the event is not set and the server keeps running until
                // Ctrl+C.
                var input = new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                    {
                    }
                    if (line != null)
                    {
                        stopped.Set();
                    }
                }) { IsBackground = true };
                input.Start();
                stopped.WaitOne();
            }
            return 0;
        }
    }
}
