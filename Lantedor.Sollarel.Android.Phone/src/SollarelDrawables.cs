/*
 * Loads this app's branding images once, when constructed, from its drawable resources through the
 * support library's ContextCompat, and exposes them through the IWhiteLabelDrawables properties;
 * the notification icon stays a resource id and the title logo override is left null.
 */
using Android.Content;
using Android.Graphics.Drawables;

using Lantedor.Sollarel.Android.Core;

namespace Lantedor.Sollarel.Android.Phone
{
    public class SollarelDrawables : IWhiteLabelDrawables
    {
        /// <summary>
        /// All properties are get-only, so each value is set in the constructor and never changes
        /// for the lifetime of the instance.
        /// </summary>
        public Drawable AboutLogo { get; }
        public Drawable BaseTitleLogoOverride { get; }
        public int NotificationLogoId { get; }
        public Drawable LoginTitleLogo { get; }
        public Drawable Site { get; }
        public Drawable SiteInactive { get; }
        public Drawable SiteSuspended { get; }
        public Drawable SplashScreenLogo { get; }

        /// <summary>
        /// Resource ids are this app's generated Resource.Drawable constants.
        /// </summary>
        public SollarelDrawables(Context ctx)
        {
            // Each drawable is resolved through ctx, so the resource variant chosen follows that
            // context's configuration.
            SplashScreenLogo = global::Android.Support.V4.Content.ContextCompat.GetDrawable(ctx, Resource.Drawable.title_stratos);
            // Kept as an id; no drawable is loaded for it.
            NotificationLogoId = Resource.Drawable.notification;
            AboutLogo = global::Android.Support.V4.Content.ContextCompat.GetDrawable(ctx, Resource.Drawable.ic_stratos_launch);
            Site = global::Android.Support.V4.Content.ContextCompat.GetDrawable(ctx, Resource.Drawable.sollarel_site);
            SiteSuspended = global::Android.Support.V4.Content.ContextCompat.GetDrawable(ctx, Resource.Drawable.sollarel_site_suspended);
            SiteInactive = global::Android.Support.V4.Content.ContextCompat.GetDrawable(ctx, Resource.Drawable.sollarel_site_inactive);
            LoginTitleLogo = global::Android.Support.V4.Content.ContextCompat.GetDrawable(ctx, Resource.Drawable.title_stratos_small);
            // Null; readers must treat it as no override.
            BaseTitleLogoOverride = null;
        }
    }
}
