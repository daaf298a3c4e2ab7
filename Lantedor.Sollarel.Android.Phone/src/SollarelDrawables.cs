using Android.Content;
using Android.Graphics.Drawables;

using Lantedor.Sollarel.Android.Core;

namespace Lantedor.Sollarel.Android.Phone
{
    public class SollarelDrawables : IWhiteLabelDrawables
    {
        public Drawable AboutLogo { get; }
        public Drawable BaseTitleLogoOverride { get; }
        public int NotificationLogoId { get; }
        public Drawable LoginTitleLogo { get; }
        public Drawable Site { get; }
        public Drawable SiteInactive { get; }
        public Drawable SiteSuspended { get; }
        public Drawable SplashScreenLogo { get; }

        /// <summary>
        /// Resource ids are literals, so they must match this build's generated resources;
        /// regenerating resources can shift them and load the wrong image.
        /// </summary>
        public SollarelDrawables(Context ctx)
        {
            SplashScreenLogo = global::Android.Support.V4.Content.ContextCompat.GetDrawable(ctx, 2131100079);
            // Kept as an id; no drawable is loaded for it.
            NotificationLogoId = 2131100010;
            AboutLogo = global::Android.Support.V4.Content.ContextCompat.GetDrawable(ctx, 2131099976);
            Site = global::Android.Support.V4.Content.ContextCompat.GetDrawable(ctx, 2131100053);
            SiteSuspended = global::Android.Support.V4.Content.ContextCompat.GetDrawable(ctx, 2131100055);
            SiteInactive = global::Android.Support.V4.Content.ContextCompat.GetDrawable(ctx, 2131100054);
            LoginTitleLogo = global::Android.Support.V4.Content.ContextCompat.GetDrawable(ctx, 2131100080);
            // Null; readers must treat it as no override.
            BaseTitleLogoOverride = null;
        }
    }
}
