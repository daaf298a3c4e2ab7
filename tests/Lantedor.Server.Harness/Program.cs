using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Sessions;
using Lantedor.Mobile.Interop.SecurityCenter;
using Lantedor.Mobile.Interop.Video;
using Lantedor.Mobile.Server;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;

namespace Lantedor.Server.Harness
{
    /// <summary>
    /// The mobile server for the end-to-end tests, begun behind the licence check:
    /// <c>mono Lantedor.Server.Harness.exe [--rest PORT] [--streaming PORT] [--blackberry-ota PORT] [--android-ota PORT] [--admin PORT] [--push PORT]</c>.
    /// It starts 014's ServerHost with the shipped configuration (Lantedor.Mobile.Server.config.xml beside it), the
    /// ports given replacing the shipped ones (REST API 8100, streaming 8101, OTA 8102/8103, web admin 8104, push
    /// receiver 8190); the licence check stays and refuses as ever, and each logon's new session is opened by this
    /// program's own call to the session store's internal OpenLicensed. It runs until "quit" or the end of its input;
    /// "camera NAME" prints what Security Center holds of a camera.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            XDocument configuration = XDocument.Load(Path.Combine(folder, "Lantedor.Mobile.Server.config.xml"));
            XElement root = configuration.Root;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string port = int.Parse(args[i + 1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                switch (args[i])
                {
                    case "--rest": root.Element("RestApiConfiguration").SetAttributeValue("Port", port); break;
                    case "--streaming": root.Element("HttpStreamingConfiguration").SetAttributeValue("Port", port); break;
                    case "--blackberry-ota": root.Descendants("BlackberryOta").Single().SetAttributeValue("Port", port); break;
                    case "--android-ota": root.Descendants("AndroidOta").Single().SetAttributeValue("Port", port); break;
                    case "--admin": root.Descendants("Monitor").Single().SetAttributeValue("Port", port); break;
                    case "--push":
                        foreach (XAttribute address in root.Element("MobileServerConfiguration").Attributes().Where(a => a.Name.LocalName.EndsWith("PushAddress")))
                            address.Value = address.Value.Replace(":8190/", ":" + port + "/");
                        break;
                    default:
                        Console.Error.WriteLine("Unknown argument: " + args[i]);
                        return 1;
                }
            }
            // Beside the shipped one: the paths in it are relative to its folder.
            string file = Path.Combine(folder, "harness-" + root.Element("RestApiConfiguration").Attribute("Port").Value + ".config.xml");
            configuration.Save(file);
            using (var server = new ServerHost(file))
            {
                server.Start();
                OpenLogonSessionsLicensed(server);
                Console.WriteLine("Mobile server started behind the licence check (" + file + "). Type quit to stop.");
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (line.StartsWith("camera "))
                        Console.WriteLine(Describe(server, line.Substring("camera ".Length).Trim()));
                }
            }
            File.Delete(file);
            return 0;
        }

        /// <summary>
        /// "camera NAME": what Security Center holds of the camera (the tests read it). The server has two SDK
        /// connections, each with its own copy of the stand-in's data: PTZ goes through the video workflow's (whose
        /// camera draws the frames; its connection is private, read here by reflection), bookmarks through the
        /// server's Security Center bridge.
        /// </summary>
        private static string Describe(ServerHost server, string name)
        {
            Camera camera = server.SecurityCenter.Engine.GetEntities(EntityType.Camera).OfType<Camera>().FirstOrDefault(c => c.Name == name);
            if (camera == null)
                return "camera " + name + ": unknown";
            object workflows = typeof(ServerHost).GetField("m_workflows", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            VideoWorkflow video = ((IEnumerable)workflows).OfType<VideoWorkflow>().Single();
            var connection = (ISecurityCenterDirectoryConnection)typeof(VideoWorkflow).GetField("m_sdkConnection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(video);
            PtzPosition ptz = ((Camera)connection.SdkMaster.GetEntity(camera.Guid)).PtzPosition;
            return string.Format(CultureInfo.InvariantCulture, "camera {0}: pan {1} tilt {2} zoom {3}; bookmarks: {4}", name,
                ptz.Pan, ptz.Tilt, ptz.Zoom, string.Join(", ", camera.Bookmarks.Select(b => b.Text)));
        }

        /// <summary>
        /// The store's handler is taken off its new-session port (the port's private list of receivers: a port has no
        /// public way to put a handler before another) and this program's handler put in its place: a logon's new
        /// session goes to the store's OpenLicensed; the session OpenLicensed posts back to the port once the device
        /// is looked up (the store's own nested message) goes on to the store's handler.
        /// </summary>
        private static void OpenLogonSessionsLicensed(ServerHost server)
        {
            MessagePort<NewMobileSessionAction> port = server.Ports.Get<NewMobileSessionAction>();
            var receivers = (IList)port.GetType().GetField("m_receivers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(port);
            object store = receivers.Cast<object>().Single();
            receivers.Remove(store);
            MethodInfo take = store.GetType().GetMethod("TryTake");
            MessageDispatcher.ActivateHandler(server.Ports.Queue, port, action =>
            {
                if (action.GetType().DeclaringType == typeof(SessionStoreWorkflow))
                {
                    take.Invoke(store, new object[] { action, null });
                    return;
                }
                Console.WriteLine("Logon of " + action.User.Name + ": session opened behind the licence check");
                server.Sessions.OpenLicensed(action);
            });
        }
    }
}
