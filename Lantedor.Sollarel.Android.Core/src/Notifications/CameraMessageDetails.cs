/*
 * Carries camera notification data as a plain settable record: an account id, a camera Guid and a
 * UTC playback seek time.
 */
using System;
using System.Xml.Serialization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Sollarel.Android.Core;
using Lantedor.Sollarel.Mobile.Core.Common;


namespace Lantedor.Sollarel.Android.Core.Notifications
{
    public class CameraMessageDetails
    {
        public int AccountId { get; set; }

        public Guid CameraId { get; set; }
        
        public DateTime PlaybackSeekTimestampUtc { get; set; }

    }
}
