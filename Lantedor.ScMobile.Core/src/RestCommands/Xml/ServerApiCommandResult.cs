using System;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    [XmlRoot("rsp", IsNullable = false)]
    public class ServerApiCommandResult
    {
        /// <summary>
        /// Api version in the form 02.01
        /// </summary>
        [XmlElement("apiVersion", typeof(string), IsNullable = false)]
        public string ApiVersion { get; set; }

        /// <summary>
        /// Version of the Security Center in format 5.3.3630.3
        /// </summary>
        [XmlElement("fullVersion", typeof(string), IsNullable = true)]
        public string FullVersion { get; set; }

        /// <summary>
        /// Missing element leaves zero, which the constructor also sets explicitly.
        /// </summary>
        [XmlElement("apiLevel", typeof(int))]
        public int ApiLevel { get; set; }

        /// <summary>
        /// Defaults apply when a server reply omits fullVersion or apiLevel.
        /// </summary>
        public ServerApiCommandResult()
        {
            // Empty rather than null, so callers can parse without a null check when the element
            // is absent.
            FullVersion = string.Empty;
            ApiLevel = 0;
        }
    }
}
