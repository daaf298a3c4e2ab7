/*
 * Prepares the Android app at startup: it raises the thread pool's minimum thread counts, sets the
 * log level, and fills the global DependencyResolver container with the networking, storage,
 * authentication, notification, security and tracking services that the rest of the app resolves.
 * Most services are registered as prebuilt instances and a few as types. Several objects are kept
 * in locals so that the same instance can be registered and also used during setup. Order matters
 * in places: the locator URI is stored before the proxy that reads it is built, and the tracker
 * manager is started before the crash reporter wraps it.
 */
using System;
using System.Threading;
using Android.Content;
using Lantedor.Mobile.Core.Android.Http;
using Lantedor.Mobile.Core.Android.Network;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.Tracking;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.StartupParams;
using Lantedor.ScMobile.Core.TilePatterns;
using Lantedor.ScMobile.Core.Tracking;
using Lantedor.Sollarel.Android.Core.Notifications;
using Lantedor.Sollarel.Android.Core.Tracking;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.RestApi.V2;
using Android.OS;
using Lantedor.Mobile.Core.Android.Security;
using Lantedor.Mobile.Core.Security;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Provides helpers methods to quickly setup the application.
    /// </summary>
    public static class AppSetup
    {
        /// <summary>
        /// Initializes the application.
        /// </summary>
        /// <param name="ctx">The android context.</param>
        /// <param name="whiteLabelProvider">The active white label provider.</param>
        public static void Initialize(Context ctx, IWhiteLabelProvider whiteLabelProvider)
        {
            // Raises the pool minimums to at least 12 worker and 6 I/O completion threads and
            // keeps any higher existing values. For example, current minimums of 4 and 8 become 12
            // and 8.
            bool hasChanged = false;
            ThreadPool.GetMinThreads(out int workerThread, out int iocpThreads);
            if (workerThread < 12)
            {
                hasChanged = true;
                workerThread = 12;
            }

            if (iocpThreads < 6)
            {
                hasChanged = true;
                iocpThreads = 6;
            }

            // SetMinThreads is called only when at least one minimum was raised, so the pool is
            // left untouched when both are already high enough.
            if (hasChanged)
            {
                ThreadPool.SetMinThreads(workerThread, iocpThreads);
            }

            // The trace level is set before any service is registered, so logging from everything
            // built below runs at DEBUG.
            Lantedor.Mobile.Core.Diagnostics.Logger.CurrentTraceLevel = LogType.DEBUG;

            // The location service proxy registered further down reads this setting's AbsoluteUri,
            // so it must be assigned first.
            SollarelSettings.WhiteLabelLocatorServiceUri = whiteLabelProvider.Constants.LocatorServiceUri;

            // Register the Network reachability implementation.
            DependencyResolver.Container.RegisterType<INetworkReachability, DefaultNetworkReachability>();

            //Regiser the Android Http implementation.
            DependencyResolver.Container.RegisterType<IHttpClientProxy, NativeHttpClientProxy>();
            // These are registered as types, unlike the prebuilt instances that follow, so the
            // container builds these implementations itself.
            DependencyResolver.Container.RegisterType<IHttpStreamingClientProxy, NativeHttpStreamingClientProxy>();

            // The generic type is inferred from the parameter, so the provider is registered under
            // IWhiteLabelProvider.
            DependencyResolver.Container.RegisterInstance(whiteLabelProvider);
            DependencyResolver.Container.RegisterInstance<ICommonViewsProvider>(new CommonViewsProvider());

            // These stores use the application context rather than ctx. ctx is used only for
            // assets, package info and resources.
            DependencyResolver.Container.RegisterInstance<Lantedor.Mobile.Core.Android.Data.IAndroidStore>(new Lantedor.Mobile.Core.Android.Data.AndroidStore(global::Android.App.Application.Context));
            DependencyResolver.Container.RegisterInstance<INotificationChannelManager>
                (new NotificationChannelManager(global::Android.App.Application.Context));

            var logger = new Lantedor.Mobile.Core.Android.Diagnostics.Logger(global::Android.App.Application.Context);
            DependencyResolver.Container.RegisterInstance<ILogger>(logger);
            DependencyResolver.Container.RegisterType<IMessageBus, DefaultMessageBus>();

            DependencyResolver.Container.RegisterInstance<Lantedor.Mobile.Core.Data.IPersistentStore>(new Lantedor.Mobile.Core.Android.Data.PersistentStore());

            // Register anonymous web service proxies.
            DependencyResolver.Container.RegisterInstance<ILocationServiceProxy>(new Lantedor.Sollarel.Mobile.Core.RestApi.LocationServiceProxy(
                SollarelSettings.WhiteLabelLocatorServiceUri.AbsoluteUri));

            // Register an instance of the endpoint provider
            DependencyResolver.Container.RegisterInstance<IEndPointProvider>(new EndPointProvider());

            // The client id and secret come from the active white label's constants.
            DependencyResolver.Container.RegisterInstance<IIdentityService>(
                new IdentityService(whiteLabelProvider.Constants.STSClientId, whiteLabelProvider.Constants.STSClientSecret));

            DependencyResolver.Container.RegisterInstance<IScMobileDeviceInfo>(new DeviceInfo(global::Android.App.Application.Context));

            DependencyResolver.Container.RegisterInstance<IRestApiRequestFactory>(new DefaultRestApiRequestFactory());
            DependencyResolver.Container.RegisterInstance<IPortalApiProvider>(new PortalApiProvider());

            // A single object is registered under both authentication interfaces, so resolving
            // either one returns the same provider.
            var authenticationProvider = new SollarelAuthenticationProviderNexGen();
            DependencyResolver.Container.RegisterInstance<IAuthenticationProvider>(authenticationProvider);
            DependencyResolver.Container.RegisterInstance<ISollarelAuthenticationProvider>(authenticationProvider);

            // Register Notifications Handling classes
            DependencyResolver.Container.RegisterInstance<INotificationFilterFrontEndProxy>(
                new NotificationFilterFrontEndProxy());
            DependencyResolver.Container.RegisterInstance<INotificationService>(
                new NotificationService());
            // The helper is kept in a local so the instance that is registered is also the one
            // subscribed to successful logins.
            var notificationFeatureFlagUpdateHelper = new NotificationFeatureFlagUpdateHelper();
            DependencyResolver.Container.RegisterInstance<INotificationFeatureFlagUpdateHelper>(
                notificationFeatureFlagUpdateHelper);
            // Every successful login from the shared authentication provider now reaches the
            // notification feature flag helper.
            authenticationProvider.LoginSuccessfulHandler +=
                notificationFeatureFlagUpdateHelper.LoginSuccessfulEventHandler;

            //Register Mobile Push classes
            DependencyResolver.Container.RegisterInstance<IMobilePushFrontEndProxy>(
                new MobilePushFrontEndProxy());

            DependencyResolver.Container.RegisterInstance<IRetryHelper>(new DefaultRetryHelper());
            DependencyResolver.Container.RegisterInstance<IDeviceRegistrationHelper>(new DefaultDeviceRegistrationHelper());

            DependencyResolver.Container.RegisterInstance<IStartupParamProvider>(
                new StartupParamProvider());

            // Register The default Tile Patterns Provider
            DependencyResolver.Container.RegisterInstance<ITilePatternsStorage>(
                new TilePatternsStorage(ctx.Assets, "tilepatterns.xml"));

            // Register the application's instance of the object relay
            DependencyResolver.Container.RegisterInstance<IObjectRelay>(new ObjectRelay());

            // Register Legacy Data Contracts map
            DependencyResolver.Container.RegisterInstance<ILegacyDataContractsMap>(
                new AndroidLegacyDataContractsMap());

            // The store is kept in a local so the device id check below runs on the same
            // registered instance.
            var securityCenterPersistentStore = new SecurityCenterPersistentStore();
            DependencyResolver.Container.RegisterInstance<ISecurityCenterPersistentStore>(
                securityCenterPersistentStore);

            // On upgrade form application version 6.5, field DeviceUniqueId will be empty.
            // We need to generate a GUID for the device.
            if (string.IsNullOrEmpty(securityCenterPersistentStore.DeviceUniqueId))
            {
                // The id is generated only when it is null or empty, so an existing id stays the
                // same across launches.
                securityCenterPersistentStore.DeviceUniqueId = Guid.NewGuid().ToString();
            }

            // Register a favorite provider that uses the persistent store to keep the information.
            DependencyResolver.Container.RegisterInstance<IFavoritesProvider>(
                new DefaultFavoritesProvider());

            // The cast makes the generic type ITimeZonesAdjustmentRulesProvider rather than the
            // concrete class.
            DependencyResolver.Container.RegisterInstance(new TimeZoneRulesProvider() as ITimeZonesAdjustmentRulesProvider);

            // The AES implementation is chosen by API level. UpgradeMobileKeyEncryption makes the
            // same check before it re-encrypts mobile keys.
            if (KeyStoreProviderEncryptionProvider.IsSupportedByCurrentApiLevel())
            {
                DependencyResolver.Container.RegisterType<IAesProvider, KeyStoreAesProvider>();
            }
            else
            {
                DependencyResolver.Container.RegisterType<IAesProvider, AndroidAesProvider>();
            }

            DependencyResolver.Container.RegisterInstance<IThumbnailProvider>(new AndroidThumbnailProvider());
            DependencyResolver.Container.RegisterInstance<ITileViewFactory>(new TileViewFactory());

            // The installed version code is read from the package info and passed as text to the
            // data provider.
            var info = ctx.PackageManager.GetPackageInfo(ctx.PackageName, 0);
            // The provider receives the white label id, package name, version code, OS release,
            // manufacturer and model, along with a persistence key and two numeric arguments that
            // are passed unchanged.
            var hockeyAppDataProvider = new HockeyAppDataProvider(
                whiteLabelProvider.Constants.HockeyAppId,
                ctx.PackageName,
                info.VersionCode.ToString(),
                Build.VERSION.Release,
                Build.Manufacturer,
                Build.Model,
                "Lantedor.Sollarel.Android.Tracking.TrackerServiceManager.FatalCrashesPersistenceKey",
                300000,
                21600000);

            DependencyResolver.Container.RegisterInstance<IHockeyAppDataProvider>(hockeyAppDataProvider);

            DependencyResolver.Container.RegisterInstance<IScMobileTracker>(new DefaultScMobileTracker());

            // The manager is created with the data provider's UserId and started before it is
            // registered.
            AppCenterTrackerServiceManager appCenterTrackerServiceManager = new AppCenterTrackerServiceManager(hockeyAppDataProvider.UserId);
            appCenterTrackerServiceManager.StartTracking();
            DependencyResolver.Container.RegisterInstance<ITrackerServiceManager>(appCenterTrackerServiceManager);

            // The crash reporter wraps the same started tracker manager that was registered just
            // above.
            var crashReporter = new HockeyAppCrashReporter(appCenterTrackerServiceManager);

            DependencyResolver.Container.RegisterInstance<ICrashReporter>(crashReporter);

            // Make sure we allow a large number of connections.
            System.Net.ServicePointManager.DefaultConnectionLimit = 100000;
            // Sets the default command timeout used by ScMobileApiHelper to two minutes.
            ScMobileApiHelper.DefaultCommandTimeoutInSecs = TimeSpan.FromMinutes(2);
            // Screen utilities are initialized last, from the resources of the supplied context.
            ScreenUtils.Initialize(ctx.Resources); 
        }
    }
}
