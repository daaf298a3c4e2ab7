using System;
using Lantedor.Mobile.Core.Attributes;

namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
    // This enum was created before Obsoleting restCommand. Its only used when a new version of the application is using an older version of the backend.
    [Ignore]
    [Flags]
    public enum SollarelServerApiCapabilities
    {
        /// <summary>
        /// Although marked Flags, the values are not powers of two: MotionEventsQuery (3) equals
        /// CameraPlaybackSequencesQuery | BookmarksQuery, and ResolutionQuery (5) equals 1 | 4.
        /// </summary>
        CameraPlaybackSequencesQuery = 1,
        BookmarksQuery               = 2,
        MotionEventsQuery            = 3,
        TimezoneInfoQuery            = 4,
        ResolutionQuery              = 5
    }
}
