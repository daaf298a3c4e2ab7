/*
 * Gates client features on the server's reported API level, where a feature is available once the
 * level reaches its fixed threshold, so higher levels include all lower ones. Checks take either a
 * raw level or, through an extension method, the server information's level.
 */
using Lantedor.ScMobile.Core.Authentication;

namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
    public static class SollarelApiLevelHelper
    {
        /// <summary>
        /// Thresholds ascend. For example, level 3 allows playback sequences, bookmarks and motion
        /// events, but not resolution queries.
        /// </summary>
        public const int ApiLevelWithCameraPlaybackSequencesQuery = 1;
        public const int ApiLevelWithBookmarksQuery = 2;
        public const int ApiLevelWithMotionEventsQuery = 3;
        public const int ApiLevelWithTimezoneInfoQuery = 4;
        public const int ApiLevelWithResolutionQuery = 5;

        public static bool IsApiAvailable(this ScMobileServerInformation self, SollarelServerApiCapabilities capability)
        {
            // The capability's numeric enum value is used as its minimum level.
            return self.ApiLevel >= (int)capability;
        }

        public static bool CanQueryBookmarks(int apiLevel)
        {
            return apiLevel >= ApiLevelWithBookmarksQuery;
        }

        public static bool CanQueryCameraPlaybackSequences(int apiLevel)
        {
            return apiLevel >= ApiLevelWithCameraPlaybackSequencesQuery;
        }

        public static bool CanQueryMotionEvents(int apiLevel)
        {
            return apiLevel >= ApiLevelWithMotionEventsQuery;
        }

        public static bool CanQueryResolution(int apiLevel)
        {
            return apiLevel >= ApiLevelWithResolutionQuery;
        }
    }
}
