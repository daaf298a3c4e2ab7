using System.Collections.Generic;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    /// <summary>
    /// Service found in Service Description Table
    /// </summary>
    internal class SdtService
    {
        public List<PsiDescriptor> Descriptors { get; set; }
        /// <summary>
        /// Byte count of Descriptors; callers keep it in step with the list.
        /// </summary>
        public ushort DescriptorsLength { get; set; }
        public bool EitPresent { get; set; }
        public bool EitSchedule { get; set; }
        public bool FreeCa { get; set; }
        /// <summary>
        /// Running status as set by the caller; not checked here.
        /// </summary>
        public byte RunningStatus { get; set; }
        /// <summary>
        /// "Service ID"
        /// </summary>
        public ushort ServiceId { get; set; }
    }
}
