using Lantedor.Mobile.Common;

namespace Lantedor.Mobile.Resources
{
    /// <summary>
    /// Named language resources of the video workflows. A name stands for its resource id: it
    /// converts to the id (StringManager.GetString) and to a <see cref="LanguageResourceInfo"/>
    /// (exceptions).
    /// </summary>
    public sealed class StringId
    {
        public static readonly StringId CameraNotFound = new StringId(12);
        public static readonly StringId VideoAdaptive = new StringId(2100);
        public static readonly StringId PlaybackNoLaterArchiveAvailable = new StringId(2101);
        public static readonly StringId ActivityTrailLiveVideoSourceDescription = new StringId(2102);
        public static readonly StringId ActivityTrailPlaybackDescription = new StringId(2103);

        private StringId(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }

        public static implicit operator int(StringId stringId)
        {
            return stringId.Id;
        }

        public static implicit operator LanguageResourceInfo(StringId stringId)
        {
            return new LanguageResourceInfo(stringId.Id);
        }
    }

    /// <summary>Language resource ids of the video sources' errors and activity trail.</summary>
    public enum LanguageResourceEnum
    {
        CameraNotFound = 12,
        AccessDenied = 2110,
        AccessDeniedForPlayback = 2111,
        EngineNotConnected = 2112,
        ExceptionMessage = 2113,
        VideoSourceMobileId = 2114
    }

    /// <summary>Language resource ids used directly as numbers.</summary>
    public static class LanguageResource
    {
        public const int VideoErrorSourceNotFound = 2115;
    }
}

namespace Lantedor.Mobile.Common.Messages
{
    /// <summary>Language resource ids of the privilege errors.</summary>
    public enum PrivilegesErrorType
    {
        CameraPtz = 2120
    }
}
