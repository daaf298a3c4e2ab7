/*
 * Carries a camera's time zone identifier and its online state, built by StreamEventDecoder from a
 * "camerainfo" payload whose flag byte is reduced to the single IsOnline bit.
 */
using System;

namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public class CameraInfoStreamEvent : StreamEventBase
    {
        [Flags]
        public enum CameraInfoFlags : byte
        {
            IsOnline = 1,
        }

        public const string TypeName = "camerainfo";

        public override string EventTypeName
        {
            get { return TypeName; }
        }

        public bool IsOnline { get; private set; }

        public string TimeZoneId { get; private set; }

        public CameraInfoStreamEvent(string timeZoneId, bool isOnline)
        {
            TimeZoneId = timeZoneId;
            IsOnline = isOnline;
        }
    }
}
