using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Lantedor.Mobile.Core.Android.Diagnostics;
using Lantedor.Mobile.Core.Android.Http;
using Lantedor.Mobile.Core.Android.Http.Certificates;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Android.Core;
using Lantedor.ScMobile.Android.Core.Common;
using Lantedor.ScMobile.Android.Core.Common.Http;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.StartupParams;
using Lantedor.ScMobile.Core.TilePatterns;
using Lantedor.ScMobile.Core.Tracking;
using Lantedor.ScMobile.Core.ViewModels;
using Lantedor.Mobile.Core.Tracking;
using System;
using System.Net;
using System.Threading;

namespace Lantedor.ScMobile.Android.Phone
{
    /// <summary>
    /// Registers the app's services in the dependency container at startup and picks the phone or
    /// tablet layout from the physical screen size.
    /// </summary>
    public static class AppSetup
    {
        // The real id is not in the repository: a placeholder in the GUID form HockeyAppDataProvider requires.
        private const string HockeyAppId = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// Lower bounds only. Initialize raises the thread pool minimums to these values and never
        /// lowers a larger existing minimum.
        /// </summary>
        private const int MinWorkerThreadCount = 12;
        private const int MinIOThreadCount = 6;

        private const string KeyForCrashSendStateFlagInPreferences = "Lantedor.ScMobile.Android.Core.TrackerServiceManager.FatalCrashesPersistenceKey";
        /// <summary>
        /// 300000 ms is 5 minutes before the first crash report retry. The next constant, 21600000
        /// ms, caps retrying at 6 hours.
        /// </summary>
        private const int FirstCrashMessageRetryDelayInMs = 300000;
        private const int FirstCrashMessageRetryMaxDurationInMs = 21600000;

        /// <summary>
        /// Classifies the device by its physical diagonal, not by pixel count or density bucket.
        /// For example, 1080x1920 at 400 dpi gives 2.7 by 4.8 inches, about 5.5 inches, so Phone.
        /// 1200x1920 at 213 dpi gives about 10.6 inches, so Tablet.
        /// </summary>
        public static DeviceSizeType GetDeviceType()
        {
            var displayMetrics = new DisplayMetrics();
            var windowManager = Application.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            windowManager.DefaultDisplay.GetMetrics(displayMetrics);

            // Each axis uses its own physical dpi, so screens with non-square pixels still give
            // the right inch size.
            float yInches = displayMetrics.HeightPixels / displayMetrics.Ydpi;
            float xInches = displayMetrics.WidthPixels / displayMetrics.Xdpi;
            double screenInches = Math.Sqrt((xInches * xInches) + (yInches * yInches));

            // The bound is inclusive, so a diagonal of exactly 6.5 inches counts as a tablet.
            if (screenInches >= 6.5)
            {
                return DeviceSizeType.Tablet;
            }
            else
            {
                return DeviceSizeType.Phone;
            }
        }

        public static void Initialize(Context ctx)
        {
            // Here we check the min threads of the thread pool to make sure they are big enough.
            // The default min can be smaller hence the check.
            // In the following, we don't want to lower a bigger value if there are some
            bool needChange = false;
            // Example: current minimums of 4 workers and 4 IO threads become 12 and 6. Current
            // minimums of 16 and 4 become 16 and 6, because the larger worker value is kept.
            int minWorkerThreads, minIOThreads;
            ThreadPool.GetMinThreads(out minWorkerThreads, out minIOThreads);

            if (minWorkerThreads < MinWorkerThreadCount)
            {
                needChange = true;
                minWorkerThreads = MinWorkerThreadCount;
            }

            if (minIOThreads < MinIOThreadCount)
            {
                needChange = true;
                minIOThreads = MinIOThreadCount;
            }

            if (needChange)
            {
                // Both values are always passed, so the one that was already large enough is
                // written back unchanged.
                ThreadPool.SetMinThreads(minWorkerThreads, minIOThreads);
            }

            Lantedor.Mobile.Core.Diagnostics.Logger.CurrentTraceLevel = Lantedor.Mobile.Core.Diagnostics.LogType.Verbose;

            // Built before registration because deviceInfoStr is also needed for the key store
            // trace line near the end.
            var deviceInfo = new Lantedor.ScMobile.Core.Android.DeviceInfo(Application.Context) as IScMobileDeviceInfo;
            string deviceInfoStr = $"Android version: {deviceInfo.OsVersion}, Model: {deviceInfo.Model}, Software version: {deviceInfo.VersionName}";

            //Register a common view provider
            DependencyResolver.Container.RegisterInstance<ICommonViewsProvider>(new CommonViewsProvider());

            // We create the store that will be used to persist data
            DependencyResolver.Container.RegisterInstance<Lantedor.Mobile.Core.Android.Data.IAndroidStore>(new Lantedor.Mobile.Core.Android.Data.AndroidStore(Application.Context));

            //Register a logger
            var traceDataReceiver = new Lantedor.Mobile.Core.Android.Diagnostics.Logger(Application.Context);
            // The concrete logger is kept in a local so the key store trace line can be written
            // through it directly.
            DependencyResolver.Container.RegisterInstance<ILogger>(traceDataReceiver);

            //Register a Device info
            DependencyResolver.Container.RegisterInstance<IScMobileDeviceInfo>(deviceInfo);

            //Register a rest api request factory
            DependencyResolver.Container.RegisterInstance<Mobile.Core.RestApi.IRestApiRequestFactory>(new Mobile.Core.RestApi.DefaultRestApiRequestFactory());

            //Register an authentication provider
            DependencyResolver.Container.RegisterInstance<IAuthenticationProvider>(new AuthenticationProvider());

            //Register startup param provider
            DependencyResolver.Container.RegisterInstance<IStartupParamProvider>(new StartupParamProvider());

            //Register tile patterns storage
            DependencyResolver.Container.RegisterInstance<ITilePatternsStorage>(new TilePatternsStorage(ctx.Assets, AppSetup.GetDeviceType()));

            //Register our message bus
            DependencyResolver.Container.RegisterType<IMessageBus, DefaultMessageBus>();

            //Register a persistent store
            DependencyResolver.Container.RegisterInstance<Mobile.Core.Data.IPersistentStore>(new Mobile.Core.Android.Data.PersistentStore());

            //Register a thumbnail provider
            DependencyResolver.Container.RegisterInstance<IThumbnailProvider>(new AndroidThumbnailProvider());

            //Register our object relay
            DependencyResolver.Container.RegisterInstance<IObjectRelay>(new ObjectRelay());

            //Register a legacy data contracts map
            DependencyResolver.Container.RegisterInstance<ILegacyDataContractsMap>(new AndroidLegacyDataContractsMap());

            //Register the security center persistent store
            var securityCenterPersistentStore = new Lantedor.ScMobile.Core.SecurityCenterPersistentStore();
            // The store is kept in a local so the device id can be checked and set right after
            // registration.
            DependencyResolver.Container.RegisterInstance<ISecurityCenterPersistentStore>(securityCenterPersistentStore);

            //Generate and save an unique id for the device that will be sent in the login packets
            if (string.IsNullOrEmpty(securityCenterPersistentStore.DeviceUniqueId))
            {
                // Only generated when the store holds no id, so an existing id is never replaced
                // by a new one.
                securityCenterPersistentStore.DeviceUniqueId = Guid.NewGuid().ToString();
            }

            DependencyResolver.Container.RegisterInstance<IFavoritesProvider>(new DefaultFavoritesProvider());

            //Register storage for saved tile layouts
            DependencyResolver.Container.RegisterInstance<ISavedTileLayoutsProvider>(new DefaultSavedTileLayoutsProvider());

            //Register network reachability
            DependencyResolver.Container.RegisterType<Mobile.Core.Network.INetworkReachability, Mobile.Core.Android.Network.DefaultNetworkReachability>();

            //Register http proxy
            DependencyResolver.Container.RegisterType<IHttpClientProxy, NativeHttpClientProxy>();

            //Register http streaming proxy
            DependencyResolver.Container.RegisterType<IHttpStreamingClientProxy, NativeHttpStreamingClientProxy>();

            //Register timezone adjustment rules provider
            DependencyResolver.Container.RegisterInstance<ITimeZonesAdjustmentRulesProvider>(new TimeZoneRulesProvider());

            //Register the aes provider depending on the Android version
            bool useRsaProvider = false;
            // Records which provider was registered. The flag is reported later as "RSA" or "AES".
            if (Mobile.Core.Android.Security.KeyStoreProviderEncryptionProvider.IsSupportedByCurrentApiLevel())
            {
                DependencyResolver.Container.RegisterType<Mobile.Core.Security.IAesProvider, Mobile.Core.Android.Security.KeyStoreProviderEncryptionProvider>();
                useRsaProvider = true;
            }
            else
            {
                DependencyResolver.Container.RegisterType<Mobile.Core.Security.IAesProvider, Mobile.Core.Android.Security.AndroidAesProvider>();
            }

            //Register the self signed certificate manager
            DependencyResolver.Container.RegisterInstance<ISelfSignedCertificateManager>(new SelfSignedCertificateManager());

            //Register AndroidSslValidator
            var androidSslValidator = new ScMobileAndroidSslValidator();
            // The validator is kept in a local because the crash reporter host is added to it
            // further down, after the reporter exists.
            DependencyResolver.Container.RegisterInstance<IAndroidSslValidator>(androidSslValidator);

            //Register TileViewFactory
            DependencyResolver.Container.RegisterInstance<ITileViewFactory>(new TileViewFactory());

            // Flags 0 requests only the basic package info; the version code is all that is read
            // from it.
            var info = ctx.PackageManager.GetPackageInfo(ctx.PackageName,0);
            
            // HockeyApp
            var hockeyAppDataProvider = new HockeyAppDataProvider(HockeyAppId, ctx.PackageName,
                info.VersionCode.ToString(), Build.VERSION.Release, Build.Manufacturer, Build.Model, KeyForCrashSendStateFlagInPreferences, FirstCrashMessageRetryDelayInMs, FirstCrashMessageRetryMaxDurationInMs);
            DependencyResolver.Container.RegisterInstance<IHockeyAppDataProvider>(hockeyAppDataProvider);

            // Scmobile tracker
            DependencyResolver.Container.RegisterInstance<IScMobileTracker>(new DefaultScMobileTracker());

            // Tracker service manager
            TrackerServiceManager androidTrackerManager = new TrackerServiceManager();
            DependencyResolver.Container.RegisterInstance<ITrackerServiceManager>(androidTrackerManager);

            // HockeyApp crash reporter
            HockeyAppCrashReporter hockeyAppCrashReporter = new HockeyAppCrashReporter(androidTrackerManager);
            // The crash reporter must be built before its URL can be read for the host check
            // below.
            DependencyResolver.Container.RegisterInstance<ICrashReporter>(hockeyAppCrashReporter);

            // Add the HockeyApp crash URL to the trusted urls
            Uri hockeyAppCrashUrl = new Uri(hockeyAppCrashReporter.HockeyAppCrashUrl);
            androidSslValidator.AddStrictlyVerifiedHostname(hockeyAppCrashUrl.Host);

            // Set the connection limit to 100000
            ServicePointManager.DefaultConnectionLimit = 100000;

            // Set the default api timeout to 2 minutes
            ScMobileApiHelper.DefaultCommandTimeoutInSecs = TimeSpan.FromMinutes(2);

            ScreenUtils.Initialize(ctx.Resources);

            // Must run after the tracker manager and crash reporter are created, because both are
            // passed in. The logger resolved here is the instance registered above.
            HockeyAppUnhandledExceptionsHandler.Initialize(Application.Context, DependencyResolver.Container.Resolve<ILogger>(), false, androidTrackerManager, hockeyAppCrashReporter);

            string keyStoreImpl = useRsaProvider ? "RSA" : "AES";

            // The tracking event is sent only while tracking is enabled. The trace line below is
            // written either way.
            if (androidTrackerManager.IsEnabled)
            {
                androidTrackerManager.SendEvent("KeyStoreImplementation", keyStoreImpl, "", 0);
            }

            traceDataReceiver.TraceInformation("KeyStoreImplementation is {0} on {1}", new object[] { keyStoreImpl, deviceInfoStr });

            DependencyResolver.Container.RegisterType<IEntityListCache, EntityListCache>();

            Mobile.Core.Android.MainThreadHelper.Initialize(ctx);
        }
    }
}
