using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Lantedor.Sollarel.Android.Core;

namespace Lantedor.Dralevo.Android.Phone
{
    /// <summary>
    /// Dralevo constants.
    /// </summary>
    public class DralevoConstants : IWhiteLabelConstants
    {
        /// <summary>
        /// The App Center app id for the beta tester app.
        /// </summary>
        public string AppCenterAppId { get; }

        /// <summary>
        /// Uri here is System.Uri, from the using System directive, not Android.Net.Uri.
        /// </summary>
        public Uri LocatorServiceUri { get; }

        public string HockeyAppId { get; }

        /// <summary>
        /// The snapshop save path.
        /// </summary>
        public string SnapshotSavePath { get; }

        /// <summary>
        /// GCM sender id
        /// </summary>
        public string SenderId { get; }

        /// <summary>
        /// GCM sender id for Dev
        /// </summary>
        public string SenderIdDev { get; }

        /// <summary>
        /// STS client id.
        /// </summary>
        public string STSClientId { get; }

        /// <summary>
        /// STS client secret.
        /// </summary>
        public string STSClientSecret { get; }

        public string TermsOfServiceUrl { get; }

        public string PrivacyPolicyUrl { get; }

        public string DoNotSellPersonalInfoUrl { get; }

        /// <summary>
        /// Every value is assigned once here and exposed through get-only properties, so none can
        /// change for the life of the instance.
        /// </summary>
        public DralevoConstants(Context ctx)
        {
            AppCenterAppId = "<APP_CENTER_APP_ID>";
            // System.Uri rejects a malformed string with UriFormatException, so a bad address
            // fails when the provider is built rather than on first use.
            LocatorServiceUri = new Uri("https://locatorservice.example");
            HockeyAppId = "00000000-0000-0000-0000-000000000000"; // placeholder in GUID form (HockeyAppDataProvider requires a GUID)
            SnapshotSavePath = "/DCIM/SmartOffice/";
            SenderId = "<GCM_SENDER_ID>";
            SenderIdDev = "<GCM_SENDER_ID_DEV>";
            STSClientId = "<STS_CLIENT_ID>";
            STSClientSecret = "<STS_CLIENT_SECRET>";
            // These three links stay plain strings and, unlike LocatorServiceUri, are not parsed,
            // so a malformed value is not caught at construction.
            TermsOfServiceUrl = "https://business.example/terms-conditions-smb";
            PrivacyPolicyUrl = "https://www.provider.example/privacy/policy";
            DoNotSellPersonalInfoUrl = "https://www.provider.example/privacy/manage-preference";
        }
    }

    /// <summary>
    /// Dralevo drawables.
    /// </summary>
    public class DralevoDrawables : IWhiteLabelDrawables
    {
        /// <summary>
        /// The logo of the about page.
        /// </summary>
        public Drawable AboutLogo { get; }


        /// <summary>
        /// The base title logo override
        /// </summary>
        public Drawable BaseTitleLogoOverride { get; }


        /// <summary>
        /// The notification logo id.
        /// </summary>
        public int NotificationLogoId { get; }

        /// <summary>
        /// The logo showed on the login page.
        /// </summary>
        public Drawable LoginTitleLogo { get; }

        /// <summary>
        /// The image showed on site picker.
        /// </summary>
        public Drawable Site { get; }

        /// <summary>
        /// The image showed on site picker.
        /// </summary>
        public Drawable SiteInactive { get; }

        /// <summary>
        /// The image showed on site picker.
        /// </summary>
        public Drawable SiteSuspended { get; }

        /// <summary>
        /// The logo of the splash screen.
        /// 
        /// Image should be white or at least with a white stroke for dark backgrounds.
        /// </summary>
        public Drawable SplashScreenLogo { get; }

        /// <summary>
        /// Each drawable is loaded once, and the same instance is handed to every reader. Changing
        /// its bounds, tint or alpha affects every place that shows it unless the caller works on a
        /// mutated copy. A missing resource id makes this constructor throw.
        /// </summary>
        public DralevoDrawables(Context ctx)
        {
            SplashScreenLogo = ContextCompat.GetDrawable(ctx, Resource.Drawable.dralevo_splash);

            // Kept as an id rather than a Drawable, the form in which notification small icons are
            // set. The same resource backs AboutLogo, but as a separately loaded Drawable.
            NotificationLogoId = Resource.Drawable.logo_white;

            AboutLogo = ContextCompat.GetDrawable(ctx, Resource.Drawable.logo_white);

            Site = ContextCompat.GetDrawable(ctx, Resource.Drawable.ic_site);
            SiteSuspended = ContextCompat.GetDrawable(ctx, Resource.Drawable.suspended_site);
            SiteInactive = ContextCompat.GetDrawable(ctx, Resource.Drawable.inactive_site);

            LoginTitleLogo = ContextCompat.GetDrawable(ctx, Resource.Drawable.logo_login);

            BaseTitleLogoOverride = ContextCompat.GetDrawable(ctx, Resource.Drawable.logo_color);
        }
    }

    /// <summary>
    /// Dralevo strings.
    /// </summary>
    public class DralevoStrings : IWhiteLabelStrings
    {
        public string LabelCreateMobileKey { get; }
        public string LabelLogicalViewActivityTitle { get; }
        public string LoginStateCannotContactServer { get; }
        public string LoginStateContacting { get; }

        /// <summary>
        /// Display the message "Are you sure you wish to exit?" when the user tries to close the app.
        /// </summary>
        public string MessageConfirmationExit { get; }

        /// <summary>
        /// Subject of the email sent to the chosen email address.
        /// </summary>
        public string SubjectEngLogsEmail { get; }

        /// <summary>
        /// The title of the dialog that appears if the device is experiencing issues with the server.
        /// </summary>
        public string TitleServerError { get; }

        public string LabelConsentPersonalUserInformation { get; }

        /// <summary>
        /// Texts are resolved in the context's current locale when this runs. A later language
        /// change is not reflected until a new instance is made, and a missing string id makes this
        /// constructor throw.
        /// </summary>
        public DralevoStrings(Context ctx)
        {
            LabelCreateMobileKey = ctx.Resources.GetString(Resource.String.LabelCreateMobileKey);
            LoginStateContacting = ctx.Resources.GetString(Resource.String.LoginStateContacting);
            LoginStateCannotContactServer = ctx.Resources.GetString(Resource.String.LoginStateCannotContactServer);
            TitleServerError = ctx.Resources.GetString(Resource.String.TitleServerError);
            SubjectEngLogsEmail = ctx.Resources.GetString(Resource.String.SubjectEngLogsEmail);
            MessageConfirmationExit = ctx.Resources.GetString(Resource.String.MessageConfirmationExit);
            LabelConsentPersonalUserInformation = ctx.Resources.GetString(Resource.String.LabelConsentPersonalUserInformation);
        }
    }

    /// <summary>
    /// The white label provider for Dralevo.
    /// </summary>
    public class DralevoWhiteLabelProvider : IWhiteLabelProvider
    {
        public IWhiteLabelConstants Constants { get; }
        public IWhiteLabelDrawables Drawables { get; }
        public IWhiteLabelStrings Strings { get; }

        /// <summary>
        /// Builds all three eagerly, so any missing string or drawable resource throws from here.
        /// None of the three reads another, so their order does not matter.
        /// </summary>
        public DralevoWhiteLabelProvider(Context ctx)
        {
            Constants = new DralevoConstants(ctx);
            Strings = new DralevoStrings(ctx);
            Drawables = new DralevoDrawables(ctx);
        }
    }
}
