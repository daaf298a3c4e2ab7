/*
 * Wires the app's core services into the dependency container and sets process-wide Json.NET
 * defaults when UseMobileCore runs on the MAUI builder. Registration runs in two stages: Android
 * implementations of native interfaces go in first, then the shared services, events and
 * aggregations. Most entries bind an interface to a class, either as a shared singleton or as a
 * plain registration. Decorators wrap several services, and aggregation entries collect several
 * implementations under one interface. The serialization step swaps the global JsonConvert
 * defaults for one shared settings object.
 */
using Lantedor.FeedbackLoop;
using Lantedor.Mobile.Core.Biometrics;
using Lantedor.Mobile.Core.Cache;
using Lantedor.Mobile.Core.Container;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Events;
using Lantedor.Mobile.Core.Geolocation;
using Lantedor.Mobile.Core.Helpers;
using Lantedor.Mobile.Core.Logging;
using Lantedor.Mobile.Core.Medias;
using Lantedor.Mobile.Core.Modules;
using Lantedor.Mobile.Core.Mvvm;
using Lantedor.Mobile.Core.Navigation;
using Lantedor.Mobile.Core.Network;
using Lantedor.Mobile.Core.Notifications;
using Lantedor.Mobile.Core.Permissions;
using Lantedor.Mobile.Core.Platforms.Android.WebRtc;
using Lantedor.Mobile.Core.Services;
using Lantedor.Mobile.Core.Services.AntiDebugging;
using Lantedor.Mobile.Core.Services.Commands;
using Lantedor.Mobile.Core.Services.DataMigration;
using Lantedor.Mobile.Core.Services.Environments;
using Lantedor.Mobile.Core.Services.Environments.PreProcessorSymbols;
using Lantedor.Mobile.Core.Services.Environments.PreProcessorSymbols.Detectors;
using Lantedor.Mobile.Core.Services.FeatureFlags;
using Lantedor.Mobile.Core.Services.SecureStorage;
using Lantedor.Mobile.Core.Services.SerializationConverters;
using Lantedor.Mobile.Core.Services.ValueProviderOverriders;
using Lantedor.Mobile.Core.Services.WebRtc;
using Lantedor.Mobile.Core.Timers;
using Lantedor.Mobile.Core.Validators;
using Lantedor.Mobile.Core.WebRtc;
using Lantedor.Mobile.Core.LegacySecureStorage;
using Lantedor.Mobile.Core.Services.Analytics;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using ErrorEventArgs = Newtonsoft.Json.Serialization.ErrorEventArgs;
using ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling;
using BackwardCompatibleVersionConverter = Lantedor.Mobile.Core.Services.SerializationConverters.BackwardCompatibleVersionConverter;
using Microsoft.Maui.Hosting;

namespace Lantedor.Mobile.Core;

/// <summary>
/// MauiAppBuilder extension methods
/// </summary>
public static class AppBuilderExtensions
{
    /// <summary>
    /// Initializes the core app.
    /// </summary>
    /// <param name="builder"><see cref="MauiAppBuilder"/></param>
    /// <param name="containerRegistry"><see cref="IContainerRegistry"/></param>
    public static MauiAppBuilder UseMobileCore(this MauiAppBuilder builder, IContainerRegistry containerRegistry)
    {
        // Fills the container before the Json.NET defaults change, and returns the same builder so
        // calls can be chained.
        RegisterMobileCore(containerRegistry);
        // Changes static global state for the whole process: each call installs a fresh settings
        // object, and the last call wins.
        ConfigureGlobalSerializationSettings();
        return builder;
    }

    /// <summary>
    /// Register classes on the container.
    /// </summary>
    /// <param name="containerRegistry"><see cref="IContainerRegistry"/></param>
    private static void RegisterMobileCore(IContainerRegistry containerRegistry)
    {
        // Android types for the native interfaces are registered first, ahead of the shared
        // services that follow.
        PlatformRegisterMobileCore(containerRegistry);

        //Utilities with state
        containerRegistry.RegisterSingleton<IKeyboardService, KeyboardService>();
        containerRegistry.RegisterSingleton<IToastPresenter, ToastPresenter>();
        containerRegistry.RegisterSingleton<INativePageDialogService, NativePageDialogService>();
        containerRegistry.RegisterSingleton<ISecureBackgroundService, SecureBackgroundService>();

        //Utilities without state
        containerRegistry.Register<IRootCheckService, RootCheckService>();
        containerRegistry.Register<IDeviceFeedbackService, DeviceFeedbackService>();
        containerRegistry.Register<IToastNotificator, ToastNotification>();
        containerRegistry.Register<IImageCompressingServiceNative, ImageCompressingServiceNative>();
        containerRegistry.Register<INativeLocaleProvider, LocaleProvider>();

        containerRegistry.RegisterSingleton<IApplicationBootstrapService, ApplicationBootstrapService>();

        containerRegistry.Register<IWebRtcMicrophoneTrackCreatorService, WebRtcMicrophoneTrackCreatorService>();
        containerRegistry.Register<IWebRtcCameraTrackCreatorService, WebRtcCameraTrackCreatorService>();

        containerRegistry.RegisterSingleton<IAudioCallModeManager, AudioCallModeManager>();

        // The speakerphone controller is resolved by casting the IAudioCallModeManager singleton,
        // so both interfaces refer to the same manager instance; if the manager does not implement
        // ISpeakerphoneController, the `as` cast yields null.
        containerRegistry.RegisterDelegate<ISpeakerphoneController>((containerProvider) => containerProvider.Resolve(typeof(IAudioCallModeManager)) as ISpeakerphoneController);

        // Adds the audio call mode manager to the IAppCallStateListener aggregation; with
        // IfUnresolved.ReturnDefault, a failed resolve gives null instead of throwing, and a
        // failed cast also gives null.
        containerRegistry.RegisterForAggregation<IAppCallStateListener>((containerProvider) => containerProvider.Resolve(typeof(IAudioCallModeManager), IfUnresolved.ReturnDefault) as IAppCallStateListener);

        containerRegistry.RegisterSingleton<IWebRtcPeerConnectionFactoryService, WebRtcPeerConnectionFactoryService>();
        containerRegistry.RegisterSingleton<IVoIPPushNotificationHandler, VoIPPushNotificationHandler>();

        // One prebuilt IMemoryCache instance is registered, so every consumer that resolves
        // IMemoryCache gets this single size-limited cache.
        containerRegistry.RegisterInstance(CreateGlobalCache());
        containerRegistry.Register<ICache, InMemoryCache>();
        containerRegistry.Register<IStaticPropertiesValueProvider, StaticPropertiesValueProvider>();

        containerRegistry.Register<IEventAggregator, EventAggregator>();
        containerRegistry.Register<ILogger, LegacyLogger>();
        // Open generic mapping: any closed ILogger<T> resolves to LegacyLogger<T>, for example
        // ILogger<Foo> to LegacyLogger<Foo>.
        containerRegistry.Register(typeof(ILogger<>), typeof(LegacyLogger<>));
        containerRegistry.Register<ILoggerFactory, LegacyLoggerFactory>();

        containerRegistry.Register<ICommandBuilder, CommandBuilder>();
        containerRegistry.Register<IServiceLocator, ServiceLocator>();

        // The aggregated-service-added event is registered for broadcasting next to the open
        // generic IServiceAggregator<> mapping below, which covers every T.
        containerRegistry.RegisterForEventBroadcasting<AggregatedServiceAddedEvent>();
        containerRegistry.Register(typeof(IServiceAggregator<>), typeof(AggregatedService<>));
        containerRegistry.Register<ISerializationService, SerializationService>();

        containerRegistry.RegisterSingleton<IPreferencesService, PreferencesService>();

        containerRegistry.RegisterSingleton<IPersistentStorageService, PersistentStorageService>();

        containerRegistry.Register(typeof(IValueProviderOverrider<>), typeof(ValueProviderOverrider<>));

        // Three preprocessor symbol detectors are collected under IPreProcessorSymbolDetector
        // rather than one replacing another; all three pass the same false flag.
        containerRegistry.RegisterForAggregation<IPreProcessorSymbolDetector, DebugPreProcessorSymbolDetector>(false);
        containerRegistry.RegisterForAggregation<IPreProcessorSymbolDetector, ProductionPreProcessorSymbolDetector>(false);
        containerRegistry.RegisterForAggregation<IPreProcessorSymbolDetector, ReleasePreProcessorSymbolDetector>(false);

        // CurrentCallStateService is registered once as a singleton under ICurrentCallStateService
        // and also joins the IAppCallStateListener aggregation, beside the audio call mode manager
        // entry above.
        containerRegistry.RegisterSingletonForAggregation<ICurrentCallStateService, IAppCallStateListener, CurrentCallStateService>();

        containerRegistry.Register<IPreProcessorSymbolService, PreProcessorSymbolService>();
        // The symbol service is wrapped by an overrider. The line after it wraps the matching
        // IValueProviderOverrider with a persister, and the feature flag and enforced settings
        // services repeat this pattern.
        containerRegistry.Decorate<IPreProcessorSymbolService, PreProcessorSymbolServiceOverrider>();

        containerRegistry.Decorate<IValueProviderOverrider<IPreProcessorSymbolService>, ValueProviderOverriderPersister<IPreProcessorSymbolService>>();

        containerRegistry.Register<IEnvironmentService, EnvironmentService>();

        containerRegistry.Register<IDataMigratorBuilderFactory, DataMigratorBuilderFactory>();

        containerRegistry.Register<IResourcesProviderService, ResourcesProviderService>();

        containerRegistry.Register<IAppSanityService, AppSanityService>();
        containerRegistry.Register<IAntiDebuggingService, AntiDebuggingService>();

        containerRegistry.Register<ICloudConfigService, LDCloudConfigService>();

        containerRegistry.Register<IThreadService, ThreadService>();
        containerRegistry.Register<ILaunchDarklyRequestService, LaunchDarklyRequestService>();
        containerRegistry.Register<IFeatureFlagService, FeatureFlagService>();
        // Two decorators are layered over FeatureFlagService, in the order written here. Any
        // change to that order changes which wrapper sits outermost.
        containerRegistry.Decorate<IFeatureFlagService, FeatureFlagOverrider>();
        containerRegistry.Decorate<IFeatureFlagService, ForceUseNewClientFeatureFlag>();
        containerRegistry.Decorate<IValueProviderOverrider<IFeatureFlagService>, ValueProviderOverriderPersister<IFeatureFlagService>>();

        containerRegistry.RegisterSingleton<IAnalyticsService, ApplicationInsightsService>();
        // The analytics singleton is wrapped by a singleton decorator, so callers resolving
        // IAnalyticsService get AnalyticsAdditionalEventInfoAggregator around
        // ApplicationInsightsService.
        containerRegistry.DecorateSingleton<IAnalyticsService, AnalyticsAdditionalEventInfoAggregator>();

        // Device and session information providers are both collected under
        // IAnalyticsEventInformationProvider, each registered with the true flag.
        containerRegistry.RegisterForAggregation<IAnalyticsEventInformationProvider, AnalyticsDeviceInformationProvider>(true);
        containerRegistry.RegisterForAggregation<IAnalyticsEventInformationProvider, AnalyticsSessionInformationProvider>(true);

        containerRegistry.Register(typeof(IExternalModuleActionService<>), typeof(ExternalModuleActionService<>));

        containerRegistry.Register<IAppCallStateService, AppCallStateService>();

        containerRegistry.RegisterSingleton<IViewLocatorService, ViewLocatorService>();

        containerRegistry.Register<IPermissionsService, PermissionsService>();

        containerRegistry.Register<ILocalNotificationService, LocalNotificationService>();

        containerRegistry.Register<ISignalProcessingService, SignalProcessingService>();

        containerRegistry.RegisterSingleton<IBiometricsService, BiometricsService>();

        containerRegistry.RegisterSingleton<IGenFontService, GenFontService>();

        containerRegistry.RegisterSingleton<IGeolocationService, GeolocationService>();
        containerRegistry.RegisterSingleton<ICompassService, CompassService>();

        containerRegistry.RegisterSingleton<IOidcClientSignInService, OidcClientSignInService>();
        containerRegistry.RegisterSingleton<IDeviceService, DeviceService>();
        containerRegistry.RegisterSingleton<IToastMessageService, ToastMessageService>();

        containerRegistry.RegisterSingleton<IEnforcedSettingsService, EnforcedSettingsService>();
        containerRegistry.Decorate<IValueProviderOverrider<IEnforcedSettingsService>, ValueProviderOverriderPersister<IEnforcedSettingsService>>();

        containerRegistry.RegisterSingleton<IGlobalToolbarService, GlobalToolbarService>();

        containerRegistry.RegisterSingleton<IDeviceDisplayInfoService, DeviceDisplayInfoService>();

        containerRegistry.Register<IHttpsRequestService, HttpsRequestService>();

        containerRegistry.Register<IBrowserService, BrowserService>();
        containerRegistry.Register<IBrowserServiceImplementation, BrowserServiceImplementation>();

        containerRegistry.RegisterSingleton<INavigationService, GenNavigationService>();

        containerRegistry.Register<IEmailService, EmailService>();

        containerRegistry.Register<IDevicePhotoMediaService, DevicePhotoMediaService>();
        // Photo media requests pass through DevicePhotoMediaResizer, which decorates
        // DevicePhotoMediaService.
        containerRegistry.Decorate<IDevicePhotoMediaService, DevicePhotoMediaResizer>();

        containerRegistry.Register<IDeviceVideoMediaService, DeviceVideoMediaService>();

        containerRegistry.Register<IConnectivityService, ConnectivityService>();

        containerRegistry.Register<IIconResolverService, IconResolverService>();

        containerRegistry.Register<IPasswordStrengthService, PasswordStrengthService>();

        containerRegistry.Register<ISecureStorageService, SecureStorageService>();
        containerRegistry.Register<ILegacySecureStorage, Services.SecureStorage.LegacySecureStorage>();
        // The SecureStorageMigrator decorator goes over ISecureStorageService only after the base
        // service and ILegacySecureStorage are registered.
        containerRegistry.Decorate<ISecureStorageService, SecureStorageMigrator>();

        containerRegistry.Register<IAppInfoService, AppInfoService>();

        containerRegistry.Register<IValidatorFactory, ValidatorFactory>();
        containerRegistry.Register<IValidationService, ValidationService>();

        containerRegistry.Register<IValidator<MediaItem>, MediaItemValidator>();

        containerRegistry.Register<IFeedbackLoopBuilder, Lantedor.FeedbackLoop.FeedbackLoopBuilder>();

        containerRegistry.Register<IImageProcessingService, ImageProcessingService>();

        containerRegistry.Register<ITimer, TimerWrapper>();
        containerRegistry.Register<ITimeProvider, TimeProvider>();

        containerRegistry.Register<IExecutionScopeService, ExecutionScopeService>();

        containerRegistry.Register<IPageFactory, PageFactory>();
        // The same PageRegistration class backs both IPageInformation and IPageRegistration.
        containerRegistry.Register<IPageInformation, PageRegistration>();
        containerRegistry.Register<IPageRegistration, PageRegistration>();
        containerRegistry.RegisterSingleton<IGenNavigation, GenNavigation>();

        // Two lifecycle delegates, one for plain pages and one for tabbed pages, are collected
        // under INavigationPageLifeCycleDelegate next to NavigationPageLifeCycleService.
        containerRegistry.RegisterForAggregation<INavigationPageLifeCycleDelegate, PageViewModelNavigationCallForwarding>(false);
        containerRegistry.RegisterForAggregation<INavigationPageLifeCycleDelegate, TabbedPageViewModelNavigationCallForwarding>(false);
        containerRegistry.Register<INavigationPageLifeCycleService, NavigationPageLifeCycleService>();

        containerRegistry.Register<IMemoryLeakMonitor, MemoryLeakMonitor>();
        containerRegistry.Register<IGarbageCollectorScheduler, GarbageCollectorScheduler>();
        containerRegistry.Register<ICultureService, CultureService>();

        containerRegistry.Register<IClipboardService, ClipboardService>();
        containerRegistry.Register<IDeviceInfoService, DeviceInfoService>();
        containerRegistry.RegisterSingleton<IApplicationProvider, ApplicationProvider>();

        containerRegistry.RegisterSingleton<IPageDialogService, PageDialogService>();
        containerRegistry.Register<IBadgeService, BadgeService>();

        containerRegistry.Register<IBitmapService, SKBitmapService>();

        containerRegistry.Register<IViewModelBuilder, ViewModelBuilder>();
        containerRegistry.RegisterSingleton<IModuleInitializer, ModuleInitializer>();
        containerRegistry.RegisterSingleton<IModuleManager, ModuleManager>();

        // Each event type listed here is registered for broadcasting.
        containerRegistry.RegisterForEventBroadcasting<CustomUrlSchemeCallbackEvent>();
        containerRegistry.RegisterForEventBroadcasting<DeviceDisplayInfoChangedEvent>();
        containerRegistry.RegisterForEventBroadcasting<Lantedor.SecurityCenterMobile.Common.Events.OpenedAppFromLinkEvent>();
        containerRegistry.RegisterForEventBroadcasting<TraceFromNativeRequestedEvent>();
        containerRegistry.RegisterForEventBroadcasting<ThreatLevelRequestEvent>();
        containerRegistry.RegisterForEventBroadcasting<KillAppRequestEvent>();
        containerRegistry.RegisterForEventBroadcasting<AppLifeCycleEvent>();
        containerRegistry.RegisterForEventBroadcasting<PermissionGrantedEvent>();
        containerRegistry.RegisterForEventBroadcasting<RegisterPushTokenEvent>();
        containerRegistry.RegisterForEventBroadcasting<SupportedOrientationsChangeEvent>();

        containerRegistry.Register<ISingleThreadTaskQueue, SingleThreadTaskQueue>();
        containerRegistry.Register<IImageSourceProvider, ImageSourceProvider>();
        containerRegistry.Register<IPropertiesObserver, PropertiesObserver>();
    }

    /// <summary>
    /// Builds the shared cache with a size limit. Under Microsoft.Extensions.Caching.Memory, once
    /// SizeLimit is set, every entry must declare a Size or adding it throws
    /// InvalidOperationException. Example: entries of Size 1 allow at most 1024 entries before new
    /// ones are refused and compaction is triggered.
    /// </summary>
    private static IMemoryCache CreateGlobalCache()
    {
        var cacheOptions = new MemoryCacheOptions
        {
            SizeLimit = 1024L,
        };
        // OptionsWrapper turns the options object into the IOptions<MemoryCacheOptions> that the
        // MemoryCache constructor takes.
        return new MemoryCache(new OptionsWrapper<MemoryCacheOptions>(cacheOptions));
    }

    /// <summary>
    /// Builds one JsonSerializerSettings object and makes it the default returned to JsonConvert
    /// and JsonSerializer.CreateDefault callers.
    /// </summary>
    private static void ConfigureGlobalSerializationSettings()
    {
        var settings = new JsonSerializerSettings
        {
            Error = delegate(object sender, ErrorEventArgs errorEvent)
            {
                // Marking every error as handled makes Json.NET skip the failing member or value
                // and carry on. A malformed field therefore leaves that member at its default
                // instead of throwing out of deserialization.
                errorEvent.ErrorContext.Handled = true;
            }
        };

        // StringEnumConverter writes enum values as their names and accepts names when reading.
        settings.Converters.Add(new StringEnumConverter());
        // The version converter handles serialization of version values for the whole process,
        // alongside the enum converter.
        settings.Converters.Add(new BackwardCompatibleVersionConverter());
        // Replace builds new objects and collections rather than filling ones made by
        // constructors. Example: a list initialized to ["a"] and JSON ["b"] gives ["b"], whereas
        // the default Auto mode would give ["a","b"].
        settings.ObjectCreationHandling = ObjectCreationHandling.Replace;

        // The lambda returns the same settings instance on every call, so any later mutation of it
        // affects all default serializations; new JsonSerializer() and JsonSerializer.Create() do
        // not read these defaults.
        JsonConvert.DefaultSettings = () => settings;
    }

    /// <summary>
    /// Holds no platform check: every call registers the Android implementations of native,
    /// storage, navigation and WebRTC interfaces.
    /// </summary>
    private static void PlatformRegisterMobileCore(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterSingleton<IApplicationContextProvider, ApplicationContextProvider>();
        containerRegistry.RegisterSingleton<INativeBiometricsService, AndroidBiometricsService>();

        containerRegistry.RegisterSingleton<IPlatformLegacySecureStorage, LegacySecureStorage.PlatformLegacySecureStorage>();

        // GenNavigationRetryService is declared as a singleton decorator of IGenNavigation; the
        // GenNavigation singleton it wraps is registered later in RegisterMobileCore.
        containerRegistry.DecorateSingleton<IGenNavigation, GenNavigationRetryService>();
        containerRegistry.Register<INativeHttpHandlerFactory, AndroidMessageHandlerFactory>();
        containerRegistry.Register<INativeAntiDebuggingService, AndroidAntiDebuggingService>();

        containerRegistry.Register<INativeAppKillerService, AndroidAppKillerService>();
        containerRegistry.RegisterSingleton<IScreenLockManagerService, ScreenLockManagerService>();
        // The EGL base provider is a singleton, while AndroidPeerConnectionFactoryProvider,
        // registered next, is not.
        containerRegistry.RegisterSingleton<IEglBaseProvider, EglBaseProvider>();
        containerRegistry.Register<IAndroidPeerConnectionFactoryProvider, AndroidPeerConnectionFactoryProvider>();

        containerRegistry.RegisterSingleton<IWebRtcNotificationChannelManager, WebRtcNotificationChannelManager>();
        containerRegistry.RegisterSingleton<IWebRtcPhoneLineService, WebRtcPhoneLineService>();

        // The telephony system initializer is registered as a singleton, after the WebRTC
        // notification channel manager and phone line service.
        containerRegistry.RegisterSingleton<ITelephonySystemInitializer, TelephonySystemInitializer>();
    }
}
