/*
 * Internal string constants naming HTTP query parameters and values, such as "Bin" for the binary
 * type.
 */
using System;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    static class HttpQueries
    {
        public const String BinaryType = "Bin";
        public const String WebCommand = "WebCommand";
        /// <summary>
        /// Only this key is all lowercase, so any case-sensitive comparison must match it exactly.
        /// </summary>
        public const String JsonpCallback = "callback";
        public const String ContainerId = "ContainerId";
        public const String FrameId = "FrameId";
        public const String InstanceId = "InstanceId";
        public const String SessionId = "SessionId";
    }
}
