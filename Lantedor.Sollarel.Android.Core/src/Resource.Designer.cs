#pragma warning disable 1591
// Library resource class of Lantedor.Sollarel.Android.Core (Xamarin.Android style): the names this
// library uses. The application fills the values at start-up from its own ids: the app's
// Resource.UpdateIdValues() (called through Android.Runtime.ResourceIdManager.UpdateIdValues()).

namespace Lantedor.Sollarel.Android.Core
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		public partial class Animation
		{
			public static int anim_in = 0;
			public static int anim_out = 0;

			static Animation()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Color
		{
			public static int lantedor_mobile_bluegreen_100Percent = 0;
			public static int lantedor_mobile_darkbluegray_100Percent = 0;
			public static int lantedor_mobile_darkred_100Percent = 0;
			public static int lantedor_mobile_gray2_100Percent = 0;
			public static int lantedor_mobile_green_100Percent = 0;
			public static int lantedor_mobile_kindawhite_100Percent = 0;
			public static int lantedor_mobile_kindawhite_66Percent = 0;
			public static int lantedor_mobile_lightgray_100Percent = 0;
			public static int lantedor_mobile_lightgray_40Percent = 0;
			public static int lantedor_mobile_purple_100Percent = 0;
			public static int lantedor_mobile_red_100Percent = 0;
			public static int lantedor_mobile_redwine_60Percent = 0;

			static Color()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Dimension
		{
			public static int ptz_zoom_circle_radius = 0;
			public static int ptz_zoom_circle_stroke = 0;
			public static int ptz_zoom_plus_size = 0;
			public static int ptz_zoom_plus_stroke = 0;

			static Dimension()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Drawable
		{
			public static int area64 = 0;
			public static int available_recording = 0;
			public static int camera64 = 0;
			public static int client_account_accessible = 0;
			public static int client_account_private = 0;
			public static int dome64 = 0;
			public static int error = 0;
			public static int error_solid = 0;
			public static int motion = 0;
			public static int seek_bookmark = 0;
			public static int tile_controls_background = 0;
			public static int tile_header_background = 0;
			public static int tile_ptz_header_background = 0;
			public static int tilebackground = 0;
			public static int tilebackground_droptarget = 0;
			public static int timeline_bookmark = 0;
			public static int timeline_cursor = 0;
			public static int timeline_future = 0;
			public static int timeline_seekingcursor = 0;
			public static int timeselection_background = 0;
			public static int timeselection_cursor = 0;
			public static int timeselection_invalid = 0;
			public static int timeselection_tick = 0;
			public static int videosequencequery_data_available = 0;
			public static int videosequencequery_inprogress = 0;
			public static int videosequencequery_servicenotprovidedbyserver = 0;
			public static int warning = 0;

			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Id
		{
			public static int AboutLogo = 0;
			public static int AddBookmarkButton = 0;
			public static int AddBookmarkButtonContent = 0;
			public static int AddBookmarkCancelButton = 0;
			public static int AddBookmarkCloseButton = 0;
			public static int AddBookmarkConfirmButton = 0;
			public static int AddBookmarkDateText = 0;
			public static int AddBookmarkErrorContent = 0;
			public static int AddBookmarkInput = 0;
			public static int AddBookmarkOKButton = 0;
			public static int AddBookmarkPleaseWaitContent = 0;
			public static int AddBookmarkRootLayout = 0;
			public static int AddBookmarkTimeText = 0;
			public static int AddButton = 0;
			public static int AmPmPicker = 0;
			public static int BigPlayButton = 0;
			public static int BottomMessageTextView = 0;
			public static int CameraLiveOverviewContent = 0;
			public static int CameraNameTextView = 0;
			public static int CameraOverviewErrorLayout = 0;
			public static int CameraOverviewErrorMessage = 0;
			public static int CameraTileContent = 0;
			public static int CameraTileErrorLayout = 0;
			public static int CameraTileErrorMessage = 0;
			public static int CancelButton = 0;
			public static int CancelDigitalZoomButton = 0;
			public static int CancelEntityLoading = 0;
			public static int ClearDevButton = 0;
			public static int ClearTileButton = 0;
			public static int DatePicker = 0;
			public static int DebugModeCancel = 0;
			public static int DebugModeLayout = 0;
			public static int DebugModeOk = 0;
			public static int DebugPasswordEditText = 0;
			public static int DebugRootLayout = 0;
			public static int DeleteButton = 0;
			public static int DigitalZoomButton = 0;
			public static int DigitalZoomLayout = 0;
			public static int DiscardButton = 0;
			public static int DoNotSellMyPersonalInformation = 0;
			public static int DoTheCrashThing = 0;
			public static int DomainLabel = 0;
			public static int DoneButton = 0;
			public static int EmptyListLayout = 0;
			public static int EmptyListTextView = 0;
			public static int EndPicker = 0;
			public static int EnterUrlInput = 0;
			public static int EntityBrowserImageAndText = 0;
			public static int EntityBrowserItemLayout = 0;
			public static int EntityBrowserLayout = 0;
			public static int EntityBrowserRefresher = 0;
			public static int EntityImage = 0;
			public static int EntityLoadCancel = 0;
			public static int EntityLoadRetry = 0;
			public static int EntitySelected = 0;
			public static int EntitySyncImage = 0;
			public static int EntityText = 0;
			public static int ErrorImage = 0;
			public static int ErrorLayout = 0;
			public static int ErrorText = 0;
			public static int ExpandButton = 0;
			public static int FrameResolution = 0;
			public static int FridayButton = 0;
			public static int FullScreenLayout = 0;
			public static int GoToLiveButton = 0;
			public static int HourPicker = 0;
			public static int JumpbackPreviewTimestampLive = 0;
			public static int JumpbackPreviewTimestampPlayback = 0;
			public static int LayoutDefaultOverview = 0;
			public static int LayoutUsageFeedback = 0;
			public static int LiveOverviewScreen = 0;
			public static int LiveTileOverviewButton = 0;
			public static int LoadingLayout = 0;
			public static int LocatorAddressText = 0;
			public static int LogicalViewMonitoringLayout = 0;
			public static int LoginButton = 0;
			public static int LoginError = 0;
			public static int LoginErrorText = 0;
			public static int LoginProgressStatus = 0;
			public static int LoginProgressText = 0;
			public static int LoginTitleLogo = 0;
			public static int MainRootLayout = 0;
			public static int MinutePicker = 0;
			public static int MobileKeyEditText = 0;
			public static int MobileKeyText = 0;
			public static int MondayButton = 0;
			public static int MonitoringLayout = 0;
			public static int NotificationRootLayout = 0;
			public static int NotificationSettingsScheduleLayout = 0;
			public static int OverviewProgressImage = 0;
			public static int OverviewProgressMessageLayout = 0;
			public static int OverviewProgressMessageTextView = 0;
			public static int PauseButton = 0;
			public static int PlayPauseInPlayback = 0;
			public static int PlaybackJumpBack = 0;
			public static int PlaybackJumpBackSlider = 0;
			public static int PlaybackJumpForward = 0;
			public static int PlaybackJumpForwardSlider = 0;
			public static int PlaybackLayout = 0;
			public static int PlaybackSeek = 0;
			public static int PlaybackTimeline = 0;
			public static int PlaybackTimestamp = 0;
			public static int PlayerModeTextView = 0;
			public static int PrivacyPolicy = 0;
			public static int ProgressMessageLayout = 0;
			public static int ProgressMessageTextView = 0;
			public static int ProtocolLabel = 0;
			public static int PtzCommandProgressImage = 0;
			public static int PtzGesturesDrawableSurface = 0;
			public static int PtzModeLayout = 0;
			public static int PtzSelectorPointer = 0;
			public static int PtzSpeedTextView = 0;
			public static int ResetToDefaultButton = 0;
			public static int ResumeButton = 0;
			public static int ResumeFromPauseButton = 0;
			public static int RootLayout = 0;
			public static int SaturdayButton = 0;
			public static int SaveButton = 0;
			public static int SaveLocatorUriButton = 0;
			public static int ScheduleBrowserImageAndText = 0;
			public static int ScheduleFooterLayout = 0;
			public static int ScheduleHeaderLayout = 0;
			public static int ScheduleList = 0;
			public static int ScheduleListLayout = 0;
			public static int ScheduleTextDetail = 0;
			public static int ScheduleTextView = 0;
			public static int SecondPicker = 0;
			public static int SeekButton = 0;
			public static int SendEngLogsButton = 0;
			public static int ShrinkButton = 0;
			public static int SlidingPanel = 0;
			public static int SnapshotButton = 0;
			public static int SplashScreenFooter = 0;
			public static int SplashScreenLogo = 0;
			public static int StartPicker = 0;
			public static int StartPtzModeButton = 0;
			public static int StopPtzModeButton = 0;
			public static int SundayButton = 0;
			public static int SwitchAlwaysEnabled = 0;
			public static int SwitchDefaultLiveOverview = 0;
			public static int SwitchProdDevSetup = 0;
			public static int SwitchScheduleState = 0;
			public static int SwitchShowFrameResolution = 0;
			public static int SwitchUsageFeedback = 0;
			public static int TermsOfService = 0;
			public static int TestModeDialogCancel = 0;
			public static int TestModeDialogErrorContent = 0;
			public static int TestModeDialogLocatorContent = 0;
			public static int TestModeDialogTitle = 0;
			public static int TestModeDialogValidate = 0;
			public static int TestModeDialogValidateContent = 0;
			public static int TestModeLocatorAddress = 0;
			public static int TextDate = 0;
			public static int TextTime = 0;
			public static int TextTzAbbreviation = 0;
			public static int ThursdayButton = 0;
			public static int TileFooterControls = 0;
			public static int TileFooterControlsSeparator = 0;
			public static int TileHeaderControls = 0;
			public static int TileHeaderControlsSeparator = 0;
			public static int TileHeaderLayout = 0;
			public static int TileProgressImage = 0;
			public static int TimePicker = 0;
			public static int TimeSelection = 0;
			public static int TimeSelectionBackground = 0;
			public static int TitleCopyright = 0;
			public static int TokenTextbox = 0;
			public static int TuesdayButton = 0;
			public static int UsernameEditText = 0;
			public static int Version = 0;
			public static int VideoFrameImage = 0;
			public static int VideoLiveOverviewFrameImage = 0;
			public static int WarningLayout = 0;
			public static int WednesdayButton = 0;
			public static int ZoomFactor = 0;
			public static int ZoomLevel = 0;
			public static int notificationsettingslayout = 0;
			public static int tile1 = 0;
			public static int tile10 = 0;
			public static int tile11 = 0;
			public static int tile12 = 0;
			public static int tile13 = 0;
			public static int tile14 = 0;
			public static int tile15 = 0;
			public static int tile16 = 0;
			public static int tile17 = 0;
			public static int tile18 = 0;
			public static int tile19 = 0;
			public static int tile2 = 0;
			public static int tile20 = 0;
			public static int tile21 = 0;
			public static int tile22 = 0;
			public static int tile23 = 0;
			public static int tile24 = 0;
			public static int tile25 = 0;
			public static int tile26 = 0;
			public static int tile27 = 0;
			public static int tile28 = 0;
			public static int tile29 = 0;
			public static int tile3 = 0;
			public static int tile30 = 0;
			public static int tile31 = 0;
			public static int tile32 = 0;
			public static int tile33 = 0;
			public static int tile34 = 0;
			public static int tile35 = 0;
			public static int tile36 = 0;
			public static int tile37 = 0;
			public static int tile38 = 0;
			public static int tile39 = 0;
			public static int tile4 = 0;
			public static int tile40 = 0;
			public static int tile41 = 0;
			public static int tile42 = 0;
			public static int tile43 = 0;
			public static int tile44 = 0;
			public static int tile45 = 0;
			public static int tile46 = 0;
			public static int tile47 = 0;
			public static int tile48 = 0;
			public static int tile49 = 0;
			public static int tile5 = 0;
			public static int tile50 = 0;
			public static int tile51 = 0;
			public static int tile52 = 0;
			public static int tile53 = 0;
			public static int tile54 = 0;
			public static int tile55 = 0;
			public static int tile56 = 0;
			public static int tile57 = 0;
			public static int tile58 = 0;
			public static int tile59 = 0;
			public static int tile6 = 0;
			public static int tile60 = 0;
			public static int tile61 = 0;
			public static int tile62 = 0;
			public static int tile63 = 0;
			public static int tile64 = 0;
			public static int tile7 = 0;
			public static int tile8 = 0;
			public static int tile9 = 0;

			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Layout
		{
			public static int about = 0;
			public static int addSchedule_dialog = 0;
			public static int add_bookmark_dialog = 0;
			public static int debugmodeoptions = 0;
			public static int digitalzoom = 0;
			public static int entityFetcherDialog = 0;
			public static int entitybrowser = 0;
			public static int entitybrowser_listitem = 0;
			public static int fullscreen = 0;
			public static int live_monitoring_layout = 0;
			public static int live_overview_layout = 0;
			public static int live_ptz_tile = 0;
			public static int live_tile = 0;
			public static int logicalview = 0;
			public static int login = 0;
			public static int main = 0;
			public static int monitoring_layout = 0;
			public static int notificationsettings_layout = 0;
			public static int notificationsettingsview = 0;
			public static int notificationssettings = 0;
			public static int oldplaybackseek = 0;
			public static int playback_monitoring_layout = 0;
			public static int playback_tile = 0;
			public static int playbackseek = 0;
			public static int ptz_mode = 0;
			public static int schedulebrowser_listitem = 0;
			public static int settings = 0;
			public static int splashscreen = 0;
			public static int testModeDialog = 0;
			public static int timepickerwithseconds = 0;
			public static int zoomlevel = 0;

			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class String
		{
			public static int ButtonCancel = 0;
			public static int ButtonOk = 0;
			public static int CameraTileConnectionLost = 0;
			public static int CameraTileInsufficientLivePrivileges = 0;
			public static int CameraTileInsufficientPlaybackPrivileges = 0;
			public static int CameraTileNoBoundary = 0;
			public static int CameraTileServerError = 0;
			public static int CameraTileStreamStopped = 0;
			public static int CameraTileUnexpectedError = 0;
			public static int ChangesDiscarded = 0;
			public static int ConfirmDiscardChanges = 0;
			public static int ConfirmSaveChanges = 0;
			public static int ExitMenuTestMode = 0;
			public static int JumpValue15Minutes = 0;
			public static int JumpValue15Seconds = 0;
			public static int JumpValue1Hour = 0;
			public static int JumpValue1Minute = 0;
			public static int JumpValue30Minutes = 0;
			public static int JumpValue5Minutes = 0;
			public static int JumpValue5Seconds = 0;
			public static int JumpValue6Hours = 0;
			public static int LabelAbrFriday = 0;
			public static int LabelAbrMonday = 0;
			public static int LabelAbrSaturday = 0;
			public static int LabelAbrSunday = 0;
			public static int LabelAbrThursday = 0;
			public static int LabelAbrTuesday = 0;
			public static int LabelAbrWednesday = 0;
			public static int LabelAdd = 0;
			public static int LabelCameraBuffering = 0;
			public static int LabelCameraContactingServer = 0;
			public static int LabelCameraCount = 0;
			public static int LabelCameraEndReached = 0;
			public static int LabelCameraInitializing = 0;
			public static int LabelCameraNoVideo = 0;
			public static int LabelCameraOffline = 0;
			public static int LabelCameraPleaseWait = 0;
			public static int LabelCameraStreamBlocked = 0;
			public static int LabelCameraStreamStopped = 0;
			public static int LabelEmptyArea = 0;
			public static int LabelEntityDeletedTitle = 0;
			public static int LabelErrorLoggingOut = 0;
			public static int LabelEveryWeekDay = 0;
			public static int LabelEveryWeekend = 0;
			public static int LabelEveryday = 0;
			public static int LabelIntegratorRoleTitle = 0;
			public static int LabelLive = 0;
			public static int LabelLogOutConfirmationTitle = 0;
			public static int LabelLogOutProgress = 0;
			public static int LabelNoButton = 0;
			public static int LabelNoSchedulesFoundMessage = 0;
			public static int LabelNoSearchResultsMessage = 0;
			public static int LabelOkButton = 0;
			public static int LabelPlayback = 0;
			public static int LabelPleaseWait = 0;
			public static int LabelRetrievingEntityProperties = 0;
			public static int LabelSelected = 0;
			public static int LabelTimeAm = 0;
			public static int LabelTimePm = 0;
			public static int LabelUpdate = 0;
			public static int LabelUserRoleTitle = 0;
			public static int LabelYesButton = 0;
			public static int LoginStateAccessDenied = 0;
			public static int LoginStateCancelled = 0;
			public static int LoginStateInvalidCredentials = 0;
			public static int LoginStateInvalidPort = 0;
			public static int LoginStateInvalidServerCertificate = 0;
			public static int LoginStateNetworkNotReachable = 0;
			public static int LoginStateNoMobileKey = 0;
			public static int LoginStateUnknownException = 0;
			public static int LoginStateUnsupportedUserRole = 0;
			public static int MenuAbout = 0;
			public static int MenuEmailEngLogs = 0;
			public static int MenuLogOut = 0;
			public static int MenuNotifications = 0;
			public static int MenuSaveEngLogs = 0;
			public static int MenuSettings = 0;
			public static int MenuTestMode = 0;
			public static int MessageDeleteFavoriteConfirmation = 0;
			public static int MessageEntityBrowserRetry = 0;
			public static int MessageError = 0;
			public static int MessageLoadEntityFailure = 0;
			public static int MessageLogOutConfirmation = 0;
			public static int MessageMissingRecordingSkippedToClosest = 0;
			public static int MessageNoRecordingAvailable = 0;
			public static int MessagePlaybackSequenceQueryError = 0;
			public static int MessagePtzCenterAndClickNotSupported = 0;
			public static int MessagePtzCommandExecutionFailed = 0;
			public static int MessagePtzCommandFailed = 0;
			public static int MessageSnapshotFailure = 0;
			public static int MessageSnapshotStorageAccessDenied = 0;
			public static int MessageSnapshotSuccess = 0;
			public static int MessageUnableToNavigateToFavorite = 0;
			public static int NotificationsDisabled = 0;
			public static int NotificationsUnavailable = 0;
			public static int PtzPanTiltIndicator = 0;
			public static int PtzZoomInIndicator = 0;
			public static int PtzZoomOutIndicator = 0;
			public static int QuestionDiscardChanges = 0;
			public static int RestFailureAccessDenied = 0;
			public static int RestFailureCancelled = 0;
			public static int RestFailureCannotContactServer = 0;
			public static int RestFailureInvalidServerCertificate = 0;
			public static int RestFailureNetworkNotReachable = 0;
			public static int RestFailureUnauthorized = 0;
			public static int RestFailureUnexpectedError = 0;
			public static int SplashScreenFooter = 0;
			public static int TestModeSucceed = 0;
			public static int TimezoneCalculationsError = 0;
			public static int TitleChooseEngLogsEmail = 0;
			public static int TitleEditTestModeDialog = 0;
			public static int TitleTestModeDialog = 0;
			public static int ToastDevModeOn = 0;
			public static int ToastErrorEmailEngLogs = 0;
			public static int ToastErrorSavingEngLogs = 0;
			public static int ToastSuccessNoEngLogs = 0;
			public static int ToastSuccessSavingEngLogs = 0;
			public static int noti_channel_default = 0;

			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Style
		{
			public static int Lantedor_Styles_Dialog = 0;
			public static int Lantedor_Styles_EntityBrowser_Slider = 0;

			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Styleable
		{
			public static int[] AttachedSlider = new int[] { 2130837667, 2130837736, 2130837776, 2130837777 };
			public static int AttachedSlider_levelsdescription = 0;
			public static int AttachedSlider_slider = 1;
			public static int AttachedSlider_ticker = 2;
			public static int AttachedSlider_tickerguide = 3;
			public static int[] SlidingButton = new int[] { 2130837547 };
			public static int SlidingButton_attachedslider = 0;

			static Styleable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

	}
}
#pragma warning restore 1591
