/*
 * Registers the Android application's label, icon, theme and hardware acceleration, and gives
 * AppBase a white-label provider built from a context.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Lantedor.Sollarel.Android.Core;
using System;

namespace Lantedor.Dralevo.Android.Phone
{
    [Application(
        Label = "@string/ApplicationName",
        Logo = "@drawable/app_logo",
        Theme = "@style/Lantedor.Styles.AppTheme",
        HardwareAccelerated = true,
        Icon = "@drawable/app_logo",
        Debuggable = false)]
    public class App : AppBase
    {
        /// <summary>
        /// Xamarin.Android runtime constructor for wrapping the existing Java application object;
        /// it only forwards to AppBase.
        /// </summary>
        public App(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        protected override IWhiteLabelProvider BuildWhiteLabelProvider(Context ctx)
        {
            // Builds a new provider on each call.
            return new DralevoWhiteLabelProvider(ctx);
        }
    }
}
