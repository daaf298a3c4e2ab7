using System;
using System.Xml.Serialization;
using Lantedor.Mobile.Common.Security;

namespace Lantedor.Mobile.Common.Configuration
{
    /// <summary>The REST API listener (section RestApiConfiguration).</summary>
    [Serializable]
    public class RestApiConfiguration
    {
        /// <summary>
        /// XmlSerializer calls this constructor before reading, so these values stay for any
        /// attribute missing from the file. The default listener ports in this file run from 8100
        /// to 8105, one per listener, and a new default should not reuse one.
        /// </summary>
        public RestApiConfiguration()
        {
            ListeningPort = true;
            Port = 8100;
        }

        [XmlAttribute] public bool ListeningPort { get; set; }
        [XmlAttribute] public int Port { get; set; }
        [XmlAttribute] public bool UseSsl { get; set; }
    }

    [Serializable]
    public class GeneralOptionsConfiguration
    {
        [XmlAttribute] public bool ForcePasswordCheckUponLogon { get; set; }

        /// <summary>
        /// Equality rests only on ForcePasswordCheckUponLogon. A new property must be added here
        /// and in GetHashCode together, or equal objects could hash differently.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as GeneralOptionsConfiguration;
            return other != null && other.ForcePasswordCheckUponLogon == ForcePasswordCheckUponLogon;
        }

        public override int GetHashCode()
        {
            return ForcePasswordCheckUponLogon.GetHashCode();
        }
    }

    /// <summary>The video streaming listener.</summary>
    [Serializable]
    public class HttpStreamingConfiguration
    {
        public HttpStreamingConfiguration()
        {
            ListeningPort = true;
            Port = 8101;
            MaximumConcurrentVideoStreams = 50;
            MaximumFramesPerSecond = 8;
            VideoStreamingTimeline = 5;
        }

        [XmlAttribute] public bool ListeningPort { get; set; }
        [XmlAttribute] public int Port { get; set; }
        [XmlAttribute] public bool UseSsl { get; set; }
        [XmlAttribute] public int MaximumConcurrentVideoStreams { get; set; }
        [XmlAttribute] public int MaximumFramesPerSecond { get; set; }
        /// <summary>Minutes a stream may last (0: no limit).</summary>
        [XmlAttribute] public double VideoStreamingTimeline { get; set; }
        [XmlAttribute] public bool DisableH264Streaming { get; set; }
        [XmlAttribute] public bool DisableMjpegStreaming { get; set; }
    }

    public enum ServerFarmMode
    {
        Standalone,
        LoadBalancing,
        FaultTolerantCluster
    }

    /// <summary>This server's place among the servers of the farm.</summary>
    [Serializable]
    public class ServerFarmConfiguration
    {
        public ServerFarmConfiguration()
        {
            // The "N" format writes 32 hex digits with no hyphens or braces.
            InstanceId = Guid.Empty.ToString("N");
        }

        [XmlAttribute] public string InstanceId { get; set; }
        [XmlAttribute] public ServerFarmMode FarmMode { get; set; }
    }

    /// <summary>A folder served over HTTP.</summary>
    [Serializable]
    public class VirtualFolderConfiguration
    {
        /// <summary>Characters never accepted in the path of a request.</summary>
        public static readonly char[] BadUrlPathChars = { '*', '?', '<', '>', '|', '"', ':', '\0' };

        /// <summary>
        /// Port is left at 0 here, and every folder built in this file sets its own.
        /// </summary>
        public VirtualFolderConfiguration()
        {
            ListeningPort = true;
            BaseUri = "/";
        }

        [XmlAttribute] public int Port { get; set; }
        [XmlAttribute] public bool UseSsl { get; set; }
        [XmlAttribute] public bool ListeningPort { get; set; }
        [XmlAttribute] public string BaseUri { get; set; }
        [XmlAttribute] public string PhysicalPath { get; set; }
    }

    [Serializable]
    public class WebServerVirtualFolders
    {
        public WebServerVirtualFolders()
        {
            // Object initializers run after the constructor, so Port and PhysicalPath replace its
            // values and each folder gets its own port.
            BlackberryOta = new VirtualFolderConfiguration { Port = 8102, BaseUri = "/", PhysicalPath = "Ota/BlackBerry" };
            AndroidOta = new VirtualFolderConfiguration { Port = 8103, BaseUri = "/", PhysicalPath = "Ota/Android" };
            Monitor = new VirtualFolderConfiguration { Port = 8104, BaseUri = "/", PhysicalPath = "WebPages/WebAdmin" };
        }

        public VirtualFolderConfiguration BlackberryOta { get; set; }
        public VirtualFolderConfiguration AndroidOta { get; set; }
        public VirtualFolderConfiguration Monitor { get; set; }
    }

    [Serializable]
    public class AdminAccount
    {
        [XmlAttribute] public string Name { get; set; }

        /// <summary>The password as written in the file.</summary>
        [XmlAttribute("Password")] public string PasswordText { get; set; }

        [XmlIgnore]
        public PasswordString Password
        {
            // A new PasswordString is built from PasswordText on each read, so a change to
            // PasswordText shows on the next read.
            get { return new PasswordString(PasswordText, false); }
        }
    }

    /// <summary>The OTA download folders and the web admin site.</summary>
    [Serializable]
    public class WebServerConfiguration
    {
        public WebServerConfiguration()
        {
            // The sections start filled, so a file without these elements still gives non-null
            // objects.
            VirtualFolders = new WebServerVirtualFolders();
            AdminAccount = new AdminAccount();
        }

        public WebServerVirtualFolders VirtualFolders { get; set; }
        public AdminAccount AdminAccount { get; set; }
    }

    [Serializable]
    public class WebClientConfiguration
    {
        public WebClientConfiguration()
        {
            // Unlike the other folders, this one starts with ListeningPort false. BaseUri keeps
            // "/" from the folder constructor because the initializer does not set it.
            VirtualFolder = new VirtualFolderConfiguration { Port = 8105, ListeningPort = false, PhysicalPath = "WebPages/WebClient" };
        }

        public VirtualFolderConfiguration VirtualFolder { get; set; }
    }

    [Serializable]
    public class SslCertificatesConfiguration
    {
        /// <summary>The certificate bound to the SSL ports; empty for none.</summary>
        [XmlAttribute] public string CertificateThumbprint { get; set; }
    }

    /// <summary>The feedback service that reports dead push tokens.</summary>
    [Serializable]
    public class FeedbackRestApiConfiguration
    {
        [XmlAttribute] public string GfsHostName { get; set; }
        /// <summary>
        /// There is no constructor, so Port is 0 and GfsHostName is null until the file sets them.
        /// </summary>
        [XmlAttribute] public int Port { get; set; }
        [XmlAttribute] public bool UseSsl { get; set; }
    }

    /// <summary>The mobile devices and their push notifications.</summary>
    [Serializable]
    public class DeviceManagerConfiguration
    {
        public DeviceManagerConfiguration()
        {
            // A file without the attribute keeps push on.
            PushEnabled = true;
        }

        [XmlAttribute] public bool PushEnabled { get; set; }
    }
}
