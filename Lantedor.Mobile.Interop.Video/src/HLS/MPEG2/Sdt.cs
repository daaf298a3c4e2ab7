using System.Collections.Generic;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// Service Description Table see DVB-SI EN 300 468
    /// </summary>
    internal class Sdt
    {
        /// <summary>
        /// Current Indicator
        /// </summary>
        public bool CurrentNext { get; set; }

        /// <summary>
        /// Table extension value used in the section header.
        /// </summary>
        public ushort Extension { get; set; }
        public ushort NetworkId { get; set; }
        /// <summary>
        /// Public field, left null until a caller assigns it.
        /// </summary>
        public List<SdtService> ServiceDescriptions;
        public byte TableId { get; set; }
        public byte Version { get; set; }
    }
}
