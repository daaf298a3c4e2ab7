using System;
using System.Xml.Serialization;

namespace Lantedor.Mobile.Server
{
    /// <summary>A server of the farm that requests can be routed to.</summary>
    [Serializable]
    public class FarmMember
    {
        [XmlAttribute] public string ServerId { get; set; }
        [XmlAttribute] public string IPAddress { get; set; }
    }

    /// <summary>The server's own settings (section MobileServerConfiguration of the configuration file).</summary>
    [Serializable]
    public class MobileServerConfiguration
    {
        public MobileServerConfiguration()
        {
            SecurityCenterServer = "localhost";
            SessionTimeoutMinutes = 30;
            BlackberryPushListeningPort = 100;
            FarmMembers = new FarmMember[0];
        }

        /// <summary>The data file of the Security Center the server connects to; relative to the installation folder.</summary>
        [XmlAttribute] public string SecurityCenterDataFile { get; set; }
        [XmlAttribute] public string SecurityCenterServer { get; set; }
        /// <summary>The Security Center account the server logs on with.</summary>
        [XmlAttribute] public string SecurityCenterUserName { get; set; }
        [XmlAttribute] public string SecurityCenterPassword { get; set; }

        /// <summary>Minutes a session lives without requests.</summary>
        [XmlAttribute] public int SessionTimeoutMinutes { get; set; }

        /// <summary>Where Android pushes are sent (the GCM send address).</summary>
        [XmlAttribute] public string AndroidPushAddress { get; set; }
        /// <summary>Where Apple pushes are sent; the device token is added to the path.</summary>
        [XmlAttribute] public string ApplePushAddress { get; set; }
        /// <summary>The BlackBerry push gateway (PAP).</summary>
        [XmlAttribute] public string BlackberryPushAddress { get; set; }
        /// <summary>The port BlackBerry devices listen on for pushes.</summary>
        [XmlAttribute] public int BlackberryPushListeningPort { get; set; }


        [XmlArrayItem("FarmMember")]
        public FarmMember[] FarmMembers { get; set; }
    }
}
