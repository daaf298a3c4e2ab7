using System;
using Android.App;
using Android.Runtime;
using Android.Content;
using Lantedor.Sollarel.Android.Core;


namespace Lantedor.Sollarel.Android.Phone
{
    [Application(Icon = "@drawable/ic_stratos_launch", Logo = "@drawable/ic_stratos_launch", Label = "@string/ApplicationName", Theme = "@style/Lantedor.Styles.AppTheme", HardwareAccelerated=true, Debuggable = false)]
    public class App : AppBase
    {       
        /// <summary>
        /// Xamarin.Android requires this (IntPtr, JniHandleOwnership) constructor so the runtime
        /// can wrap the Java-side Application instance it creates.
        /// </summary>
        public App(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        /// <summary>
        /// The shared base calls this to get the product branding; this app always supplies the
        /// Sollarel provider.
        /// </summary>
        protected override IWhiteLabelProvider BuildWhiteLabelProvider(Context ctx)
        {
            return new SollarelWhiteLabelProvider(ctx);
        }
    }
}
