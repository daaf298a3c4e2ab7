using System;
using Android.Content;
using Lantedor.Sollarel.Android.Core;

namespace Lantedor.Sollarel.Android.Phone
{
    public class SollarelConstants : IWhiteLabelConstants
    {
        public string AppCenterAppId { get; }
        public string HockeyAppIp { get; }
        public Uri LocatorServiceUri { get; }
        public string SenderId { get; }
        public string SenderIdDev { get; }
        public string SnapshotSavePath { get; }
        public string STSClientId { get; }
        public string STSClientSecret { get; }
        public string TermsOfServiceUrl { get; }
        public string PrivacyPolicyUrl { get; }

        /// <summary>
        /// ctx is unused; all values are fixed at construction.
        /// </summary>
        public SollarelConstants(Context ctx)
        {
            AppCenterAppId = "YOUR_APPCENTER_APP_ID";
            // A malformed address throws UriFormatException here; the trailing slash keeps the
            // base path when relative URIs resolve against it.
            LocatorServiceUri = new Uri("https://locator.vendor.example/");
            HockeyAppIp = "YOUR_HOCKEYAPP_APP_ID";
            SnapshotSavePath = "/DCIM/Sollarel/";
            SenderId = "YOUR_SENDER_ID";
            SenderIdDev = "YOUR_DEV_SENDER_ID";
            STSClientId = "YOUR_STS_CLIENT_ID";
            STSClientSecret = "YOUR_STS_CLIENT_SECRET";
            TermsOfServiceUrl = "https://www.vendor.example/legal/cloudtos";
            PrivacyPolicyUrl = "https://www.vendor.example/legal/privacy";
        }
    }
}
