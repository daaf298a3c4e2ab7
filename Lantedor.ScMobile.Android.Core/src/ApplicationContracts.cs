/*
 * Declares shared contracts for the Android core: fragment argument keys, activity request codes
 * and interfaces for navigation, entity browsing and selection, login, monitoring view models,
 * tile layouts and the view model wrappers behind live, PTZ and playback camera tiles. These are
 * declarations only, with no behaviour. IDrawerNavigationProvider extends INavigationProvider,
 * tile layouts receive ITileViewModelWrapper instances that ITileViewFactory turns into views, and
 * the monitoring view models share lifecycle hooks (OnStart, OnStop, OnBack) plus a GetStateData
 * and Initialize pair for a string state round trip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Mobile.Core.Navigation;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.TilePatterns;
using Lantedor.ScMobile.Core.ViewModels;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;

#pragma warning disable S1133 // Deprecated code should be removed
#pragma warning disable RCS1163 // Unused parameter.

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Key/value structure used to pass arguments on the construction of a fragment
    /// </summary>
    public enum FragmentArgumentType
    {
        /// <summary>
        /// Specifies whether the fragment should initiate the playback of the streams after it is created.
        /// The argument value can either be the string bool true string or anything else.
        /// </summary>
        StartStreamForCamera,

        /// <summary>
        /// Specifies whether the fragment should open the sliding panel after it is created.
        /// The argument value can either be the string bool true string or anything else.
        /// </summary>
        IsSlidingPanelOpen
    }

    /// <summary>
    /// Request codes for activities that are displayed for "new context" use cases - such as playback date time selection.
    /// In these cases, the calling dialog expects a single result to get back at some point.
    /// </summary>
    public enum ContextualActivityRequestCode
    {
        /// <summary>
        /// Undefined is 0, the enum's default value, so an unset request code reads as Undefined.
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Each value is a distinct request code passed to StartActivityForResult, so a returning
        /// result can be matched to the activity that produced it.
        /// </summary>
        FullScreen = 1,
        DigitalZoom = 2,
        ConnectionRename = 3
    }

    /// <summary>
    /// Touch-driven level picker: TouchSlide and TouchRelease take raw Y coordinates, and the
    /// chosen level is reported as an int through LevelSelected.
    /// </summary>
    public interface IAttachedSlider
    {
        event EventHandler<int> LevelSelected;

        void TouchSlide(float rawY);

        void TouchRelease(float rawY);

        void Show();

        void Hide();

        void SetDefaultValueOnShow(int defaultValue);
    }

    /// <summary>
    /// Provides the types of the screens shared by the application
    /// </summary>
    public interface ICommonViewsProvider
    {
        /// <summary>
        /// Members expose screen types, not instances, so navigation can create them through
        /// methods taking a Type, such as NavigateToActivity or NavigateToFragment.
        /// </summary>
        Type LoginPageType { get; }

        /// <summary>
        /// Only this member carries the NavigationHook attribute, named Home.
        /// </summary>
        [NavigationHook(Name = "Home")]
        Type MainPageType { get; }

        Type ErrorPageType { get; }

        Type DebugOptionsPageType { get; }

        Type AboutDialogType { get; }

        Type FullScreenType { get; }

        Type LogicalViewFragmentType { get; }

        Type OldPlaybackSeekType { get; }

        Type PlaybackSeekType { get; }

        Type PtzModeActivityType { get; }

        Type SettingsPageType { get; }

        Type AddBookmarkType { get; }

        Type DigitalZoomType { get; }

        Type ConnectionRenameType { get; }

        Type SaveLayoutType { get; }

        Type RenameLayoutType { get; }
    }

    public interface IDialog
    {
        void Show();

        void Cancel();
    }

    public interface IDialogsBuilder
    {
        /// <summary>
        /// Takes the action to run if the progress dialog is cancelled; the returned IDialog is
        /// then shown or cancelled by the caller.
        /// </summary>
        IDialog BuildProgressRetrievingEntityProperties(Action cancelHandler);
    }

    public interface IDigitalZoomGesturesListener
    {
        /// <summary>
        /// Magnification starts at a focus point given in relative coordinates, then continues as
        /// incremental zoom and position deltas until a single tap.
        /// </summary>
        void OnMagnificationStart(float relativeZoomFocusX, float relativeZoomFocusY);

        void OnMagnificationChanged(float deltaZoom);

        void OnPositionChanged(float deltaTop, float deltaLeft);

        void OnSingleTap();
    }

    /// <summary>
    /// Adds fragment navigation, drawer item lookup and home button control (drawer, up or none) on
    /// top of plain activity navigation.
    /// </summary>
    public interface IDrawerNavigationProvider : INavigationProvider
    {
        /// <summary>
        /// The flag decides whether the drawer is also disabled when the up button is chosen.
        /// </summary>
        void SetHomeButtonType(HomeButtonType homeButtonType, bool disableDrawerWhenUpButton);

        void NavigateToFragment(Type fragmentType);

        void NavigateToFragment(Type fragmentType, IList<FragmentArgument> arguments);

        NavDrawerItem GetDrawerItem(Type fragmentType);

        bool DrawerCanBeDisplayed();
    }

    public interface IEntityActionsManager
    {
        void Select(IEntity entity);
    }

    /// <summary>
    /// Implemented by EntityAndSavedLayoutsBrowserFragment, which acts on these calls only while
    /// its entity browser is shown.
    /// </summary>
    public interface IEntityBrowser
    {
        void Refresh();

        void NavigateBack();

        void NavigateToRoot();
    }

    /// <summary>
    /// Paged listing of the child entities of ParentEntity. GetNextPage takes a search query and
    /// completes with a bool, and TotalEntities, CurrentPage and LastOperationError describe the
    /// last fetch.
    /// </summary>
    public interface IEntityBrowserViewModel
    {
        IList<IEntity> Items { get; }

        IEntitySelector Selector { get; }

        IEntity ParentEntity { get; }

        bool CanNavigate(IEntity item);

        void ClearCachedDataOnCurrentNavigationLevel();

        void ClearAllCachedData();

        void Navigate(IEntity item);

        /// <summary>
        /// NavigateToRoot and NavigateBack return bool, unlike the void methods of IEntityBrowser.
        /// </summary>
        bool NavigateToRoot();

        bool NavigateBack();

        Task<bool> GetNextPage(string searchQuery);

        void Reset();

        void CancelCurrentRequest();

        string LastOperationError { get; }

        int TotalEntities { get; }

        int CurrentPage { get; }
    }

    /// <summary>
    /// Selection state keyed by entity Guid, restricted to SupportedEntityTypes. Changes are
    /// published on EventsBus.
    /// </summary>
    public interface IEntitySelector
    {
        IEnumerable<EntityType> SupportedEntityTypes { get; set; }

        IDictionary<Guid, IEntitySelectionProperties> SelectedItems { get; }

        void SelectItem(IEntitySelectionProperties item);

        /// <summary>
        /// isNeedToTrack defaults to true when the caller omits it.
        /// </summary>
        void UnselectItem(IEntity item, bool isNeedToTrack = true);

        bool CanSelect(IEntity item);

        IMessageBus EventsBus { get; }

        void UpdateSelectedItem(IEntitySelectionProperties entitySelectionProperties);

        void UpdateSelectedItems(IDictionary<Guid, IEntitySelectionProperties> selectedItems);
    }

    /// <summary>
    /// Camera tile wrappers expose commands as IViewCommand and deliver frames through the handler
    /// given to RegisterImageHandler, together with their VideoFrameData.
    /// </summary>
    public interface ILiveCameraTileViewModelWrapper : ITileViewModelWrapper, IDisposable
    {
        bool BasicPtzOperationsPrivilegeGranted { get; }

        IViewCommand ResumeStreamCommand { get; }

        CameraTileStateType StateType { get; }

        bool CanViewPlayback { get; }

        bool CanUseDigitalZoom { get; }

        CameraTileStateBase State { get; }

        IViewCommand ToggleFullScreenCommand { get; }

        IViewCommand StartPtzModeCommand { get; }

        IViewCommand DisplayPlaybackSeekDialogCommand { get; }

        IViewCommand DisplayAddBookmarkDialogCommand { get; }

        void RegisterImageHandler(Action<Bitmap, VideoFrameData> action);

        VideoFrameData LastFrameReceived { get; }

        event EventHandler ClearedTile;
    }

    public interface ILiveMonitoringViewModel : IMonitoringFragmentViewModel
    {
        event EventHandler TileModelsCollectionChanged;

        /// <summary>
        /// Each tile model is paired with an int in a Tuple; TileModelsCollectionChanged signals
        /// that this list changed.
        /// </summary>
        IList<Tuple<int, ITileViewModelWrapper>> TileModels { get; }

        TilePattern Pattern { get; }
    }

    /// <summary>
    /// Internal, unlike the other tile layout contracts, so it is visible only inside this
    /// assembly.
    /// </summary>
    internal interface ILiveOverviewLayout : ITileLayout
    {
        void ToggleLiveOverview(bool isOverview);
    }

    public interface ILiveOverviewViewModelWrapper : ITileViewModelWrapper, IDisposable
    {
        IViewCommand ResumeStreamCommand { get; }

        CameraTileStateType StateType { get; }

        CameraTileStateBase State { get; }

        event EventHandler ClearedTile;

        void RegisterImageHandler(Action<Bitmap, VideoFrameData> action);
    }

    /// <summary>
    /// Extends the live tile wrapper with PTZ controls, presets and the events raised around
    /// sending, cancelling and completing PTZ and preset commands.
    /// </summary>
    public interface ILivePtzCameraTileViewModelWrapper : ILiveCameraTileViewModelWrapper
    {
        IViewCommand StopPtzModeCommand { get; }

        bool PtzControlsEnabled { get; }

        bool PresetsPrivilegeGranted { get; }

        View.IOnTouchListener PtzGesturesDetector { get; }

        IPtzPresetsAdapterProvider PtzPresetsAdapterProvider { get; }

        event SendingPtzCommandDelegate SendingPtzCommand;

        event PtzCommandSentDelegate PtzCommandSent;

        event PtzGestureInProgressDelegate PtzGestureInProgress;

        event PtzCommandCancelledDelegate PtzCommandCancelled;

        event SendingPtzPresetCommandDelegate SendingPtzPresetCommand;

        event PtzPresetCommandSentDelegate PtzPresetCommandSent;
    }

    public interface ILivePtzTileLayout : ITileLayout
    {
        ILivePtzCameraTileViewModelWrapper ViewModel { get; }
    }

    public interface ILiveTileLayout : ITileLayout, ITileLayoutHeaderVisibilityCanChange
    {
        ILiveCameraTileViewModelWrapper ViewModel { get; }
    }

    /// <summary>
    /// Login flow driven by SetNextState and SetErrorState, with saved server configurations
    /// addressed by server address or friendly name.
    /// </summary>
    public interface ILoginContext
    {
        string ServerAddress { get; set; }

        bool ServerIsConfiguredWithSsl { get; set; }

        LoginViewModel ViewModel { get; }

        ServerConfigurationsModel ServerConfigs { get; }

        void SelectServerConfiguration(string server, string friendlyName = null);

        void DeleteServerConfiguration(string server);

        bool IsFriendlyNameValid(string server, string friendlyName);

        void SetFriendlyNameForServerConfiguration(string server, string friendlyName);

        string GetServerAddressFromFriendlyName(string friendlyName);

        void SetNextState(LoginStateType state);

        void SetErrorState(LoginFailureReason reason, params object[] args);

        void SetErrorState(string message);

        /// <summary>
        /// Returns a bool, giving the login flow a yes or no on proceeding without a secure
        /// connection.
        /// </summary>
        bool ContinueWithInsecureLogin();
    }

    public interface IMonitoringFragmentViewModel
    {
        IMessageBus RequestsBus { get; }

        IMonitoringState State { get; }

        void OnStop();

        void OnStart();

        bool OnBack();

        void StopResolutionTimer();

        /// <summary>
        /// GetStateData and Initialize form a pair: the string from one is fed back to the other
        /// after a restore.
        /// </summary>
        string GetStateData();

        void Initialize(string serializedStateData);

        void OnReturnFromFullScreen(FullScreenState fullScreenResult);

        void OnReturnFromDigitalZoom(DigitalZoomState digitalZoomResult);

        bool IsLiveTileShowing();
    }

    public interface IMonitoringLayout
    {
        void Resize(int availableSpaceWidthPixels);
    }

    /// <summary>
    /// Outer monitoring model that exposes the fragment model, is disposable and adds OnResume to
    /// the shared lifecycle hooks.
    /// </summary>
    public interface IMonitoringViewModel : IDisposable
    {
        IMessageBus RequestsBus { get; }

        IMonitoringFragmentViewModel MonitoringFragmentViewModel { get; }

        void Initialize(string serializedStateData);

        string GetStateData();

        void OnStop();

        void OnStart();

        void OnResume();

        bool OnBack();

        void OnReturnFromFullScreen(FullScreenState fullScreenResult);

        void OnReturnFromDigitalZoom(DigitalZoomState digitalZoomResult);

        bool IsLiveTileShowing();
    }

    public interface INavigationProvider
    {
        IDialogsBuilder DialogsBuilder { get; }

        /// <summary>
        /// Navigation by screen Type, with optional intent parameters and the option to finish the
        /// current activity.
        /// </summary>
        void NavigateToActivity(Type activityType, bool finishCurrentActivity);

        void NavigateToActivity(Type activityType, IList<IntentParameter> parameters, bool finishCurrentActivity = false);

        /// <summary>
        /// requestCode comes from ContextualActivityRequestCode; the result is returned as a string
        /// through SetActivityResult.
        /// </summary>
        void StartActivityForResult(Type activityType, IEnumerable<IntentParameter> parameters, ContextualActivityRequestCode requestCode);

        void SetActivityResult(string result);

        /// <summary>
        /// Runs the given action on the UI thread, for callers working off that thread.
        /// </summary>
        void ExecuteOnUIThread(Action action);

        Context CurrentContext { get; }

        void HideSoftKeyboard();

        void NavigateBack();
    }

    /// <summary>
    /// Hands objects between screens by key. Register takes a lifetime in seconds, 15 when omitted,
    /// and both methods accept reference types only.
    /// </summary>
    public interface IObjectRelay
    {
        void Register<T>(string key, T relayedObject, int timeToLiveSeconds = 15) where T : class;

        T Retrieve<T>(string key) where T : class;
    }

    public interface IPlaybackCameraTileViewModelWrapper : ITileViewModelWrapper, IDisposable
    {
        bool CanUseDigitalZoom { get; }

        IViewCommand JumpBackCommand { get; }

        IViewCommand JumpForwardCommand { get; }

        IViewCommand PauseCommand { get; }

        IViewCommand ResumeCommand { get; }

        IViewCommand GotoLiveCommand { get; }

        IViewCommand DisplayPlaybackSeekDialogCommand { get; }

        IViewCommand DisplayAddBookmarkDialogCommand { get; }

        bool IsPaused { get; }

        bool IsActive { get; }

        bool CanViewLive { get; }

        bool LiveOverviewEnabled { get; }

        ILiveOverviewViewModelWrapper LiveOverviewViewModel { get; }

        event EventHandler VideoSequenceSkippedEvent;

        event EventHandler<DateTime> VideoSeekRequestSentEvent;

        IViewCommand ResumeStreamCommand { get; }

        CameraTileStateBase State { get; }

        IViewCommand ToggleFullScreenCommand { get; }

        void RegisterImageHandler(Action<Bitmap, VideoFrameData> action);

        void JumpBack(TimeSpan valueToJumpBack);

        void JumpForward(TimeSpan valueToJumpForward);

        VideoFrameData LastFrameReceived { get; }

        DateTimeInformation LastSeekTime { get; }

        IEntity OriginalEntity { get; set; }

        TimeZoneHelper TimeZoneHelper { get; }

        event EventHandler ClearedTile;

        void OnTimelineCursorMotion(TimelineEventArgs.TimelineAction timelineAction, DateTime cursorPosition);

        void QueryTimelineData(DateTime startUtc, DateTime endUtc, TimeSpan precision);

        bool TimelineVisible { get; }

        void ForceFrameResolutionUpdate(Bitmap lastFrameBitmap);

        void ShowLiveOverview();

        void HideLiveOverview();

        void Seek(DateTime timeToSeekTo);
    }

    public interface IPlaybackMonitoringViewModel : IMonitoringFragmentViewModel
    {
        bool StartStreamWithScreenStart { get; }

        IPlaybackCameraTileViewModelWrapper TileViewModel { get; }
    }

    public interface IPtzGesturesListener
    {
        void OnPtzGestureInProgress(PtzGesture gestureType, System.Drawing.Rectangle ptzSurface, ScreenPointerMovement finger1, ScreenPointerMovement finger2);

        Task OnPtzActionConfirmed(PtzCommand cmdType, System.Drawing.Rectangle ptzSurface, ScreenPointerMovement finger1, ScreenPointerMovement finger2);

        void OnPtzCancel();
    }

    /// <summary>
    /// One object both builds the presets ArrayAdapter for a context and, as
    /// AdapterView.IOnItemSelectedListener, receives the preset selection.
    /// </summary>
    public interface IPtzPresetsAdapterProvider : AdapterView.IOnItemSelectedListener
    {
        ArrayAdapter<string> CreateAdapter(Context context);
    }

    public interface IPtzPresetsCommandListener
    {
        Task OnPtzPresetClicked(PtzPreset selectedPreset);
    }

    public interface ITextItemActionsManager
    {
        void DeleteItem(Guid id);

        void SelectItem(Guid id);

        void StartRenaming(Guid id);

        void SetEditMode();
    }

    /// <summary>
    /// Two SetViewModel overloads, one with a startStream flag. ClearViewModel detaches the model,
    /// and the layout is disposable.
    /// </summary>
    public interface ITileLayout : IDisposable
    {
        void ClearViewModel();

        void SetViewModel(ITileViewModelWrapper viewModel, bool startStream);

        void SetViewModel(ITileViewModelWrapper viewModel);
    }

    public interface ITileLayoutHeaderVisibilityCanChange
    {
        void ToggleHeaderVisibility();

        event EventHandler<TileHeaderVisibilityChangedEventArgs> TileHeaderVisibilityChanged;
    }

    /// <summary>
    /// Builds the layout that matches a given tile view model wrapper in the given context.
    /// </summary>
    public interface ITileViewFactory
    {
        ITileLayout BuildView(Context context, ITileViewModelWrapper viewModel);
    }
}
