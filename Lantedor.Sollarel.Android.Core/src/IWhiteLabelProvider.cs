using System;
using Android.Graphics.Drawables;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// What a branded phone app (Sollarel, or a white label of it) gives the shared UI: its
    /// service constants, its artwork and its branded texts.
    /// </summary>
    public interface IWhiteLabelProvider
    {
        IWhiteLabelConstants Constants { get; }
        IWhiteLabelDrawables Drawables { get; }
        IWhiteLabelStrings Strings { get; }
    }

    /// <summary>
    /// The cloud services and push sender ids of a brand.
    /// </summary>
    public interface IWhiteLabelConstants
    {
        string AppCenterAppId { get; }
        string HockeyAppId { get; }
        Uri LocatorServiceUri { get; }
        string SenderId { get; }
        string SenderIdDev { get; }
        string STSClientId { get; }
        string STSClientSecret { get; }
        string SnapshotSavePath { get; }
        string TermsOfServiceUrl { get; }
        string PrivacyPolicyUrl { get; }
        string DoNotSellPersonalInfoUrl { get; }
    }

    /// <summary>
    /// The artwork of a brand. BaseTitleLogoOverride may be null (the default title logo stays).
    /// </summary>
    public interface IWhiteLabelDrawables
    {
        Drawable AboutLogo { get; }
        Drawable BaseTitleLogoOverride { get; }
        int NotificationLogoId { get; }
        Drawable LoginTitleLogo { get; }
        Drawable Site { get; }
        Drawable SiteInactive { get; }
        Drawable SiteSuspended { get; }
        Drawable SplashScreenLogo { get; }
    }

    /// <summary>
    /// The texts that name the brand. LoginStateCannotContactServer is a format with the server as {0}.
    /// </summary>
    public interface IWhiteLabelStrings
    {
        string LabelCreateMobileKey { get; }
        string LoginStateCannotContactServer { get; }
        string LoginStateContacting { get; }
        string MessageConfirmationExit { get; }
        string SubjectEngLogsEmail { get; }
    }
}
