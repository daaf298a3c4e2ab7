/*
 * Supplies this brand's fixed configuration values through IWhiteLabelConstants. Each property is
 * get-only and gets its value once in the constructor, so an instance never changes after it is
 * built. Any property the constructor leaves unassigned stays null.
 */
using System;
using Android.Content;
using Lantedor.Sollarel.Android.Core;

namespace Lantedor.Sollarel.Android.Phone
{
    public class SollarelConstants : IWhiteLabelConstants
    {
        public string AppCenterAppId { get; }
        public string HockeyAppId { get; }
        public Uri LocatorServiceUri { get; }
        public string SenderId { get; }
        public string SenderIdDev { get; }
        public string SnapshotSavePath { get; }
        public string STSClientId { get; }
        public string STSClientSecret { get; }
        public string TermsOfServiceUrl { get; }
        public string PrivacyPolicyUrl { get; }
        // Not set: Sollarel hides the do-not-sell link (BaseDialog.IsPackageNameSollarel).
        public string DoNotSellPersonalInfoUrl { get; }

        public SollarelConstants(Context ctx)
        {
            AppCenterAppId = "YOUR_APPCENTER_APP_ID";
            // Built as a Uri rather than kept as a string, so a malformed address throws
            // UriFormatException here during construction, not later when the locator service is
            // contacted.
            LocatorServiceUri = new Uri("https://locator.vendor.example/");
            HockeyAppId = "00000000-0000-0000-0000-000000000000"; // placeholder in GUID form (HockeyAppDataProvider requires a GUID)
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
