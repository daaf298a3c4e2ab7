/*
 * Maps a server's reported API level to the queries it supports. Levels are cumulative: each Can*
 * method returns true when the level is at or above its threshold. A server at level 5 therefore
 * passes the playback-sequence, bookmark, motion-event and resolution checks but not the door-info
 * check.
 */
using Lantedor.ScMobile.Core.Authentication;

namespace Lantedor.ScMobile.Core.RestApi
{
    public static class ScMobileApiLevelHelper
    {
        public const int ApiLevelWithCameraPlaybackSequencesQuery = 1;
        public const int ApiLevelWithBookmarksQuery = 2;
        public const int ApiLevelWithMotionEventsQuery = 3;
        public const int ApiLevelWithTimezoneInfoQuery = 4;
        public const int ApiLevelWithResolutionQuery = 5;
        public const int ApiLevelWithDoorInfoQuery = 6;
        public const int ApiLevelWithIrisFocusPTZQueries = 7;
        public const int ApiLevelWithMonitoringTasksQueries = 8;

        public static bool CanQueryBookmarks(int apiLevel) => apiLevel >= ApiLevelWithBookmarksQuery;
        public static bool CanQueryCameraPlaybackSequences(int apiLevel) => apiLevel >= ApiLevelWithCameraPlaybackSequencesQuery;
        public static bool CanQueryDoorInfo(int apiLevel) => apiLevel >= ApiLevelWithDoorInfoQuery;
        public static bool CanQueryMonitoringTasks(int apiLevel) => apiLevel >= ApiLevelWithMonitoringTasksQueries;
        public static bool CanQueryMotionEvents(int apiLevel) => apiLevel >= ApiLevelWithMotionEventsQuery;
        public static bool CanQueryResolution(int apiLevel) => apiLevel >= ApiLevelWithResolutionQuery;
        public static bool CanUseIrisFocusCommands(int apiLevel) => apiLevel >= ApiLevelWithIrisFocusPTZQueries;


        /// <summary>
        /// Extension form for ServerApiCapabilities. The enum's integer value serves as the minimum
        /// level and is compared with the level stored on the server information.
        /// </summary>
        public static bool IsApiAvailable(this ScMobileServerInformation self, ServerApiCapabilities capability) => self.ApiLevel >= (int)capability;
    }


}
