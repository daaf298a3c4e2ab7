#pragma warning disable 1591
// Resource names the app's code and Lantedor.Sollarel.Android.Core use that the generated tables above lack
// (added with free ids of the same kind), and the declarations of the Styleable arrays the static constructor fills.

namespace Lantedor.Dralevo.Android.Phone
{
	public partial class Resource
	{
		public partial class Animation
		{
			/// <summary>
			/// Ids follow the Android layout 0xPPTTEEEE: a package byte, a type byte, then a 16-bit
			/// entry. 2130771968 is 0x7F010000, which is package 0x7F, type 0x01, entry 0, and
			/// anim_out is entry 1. A new Animation name needs type 0x01 and an entry that no other
			/// Animation name uses, here or in the generated tables. Otherwise two names load the
			/// same resource.
			/// </summary>
			public const int anim_in = 2130771968;
			public const int anim_out = 2130771969;

			/// <summary>
			/// Reading a const never runs this constructor, because the compiler copies the value
			/// into the reading assembly. The call here therefore cannot change the values above,
			/// and changing one means rebuilding every assembly that reads it. The same holds for
			/// every other static constructor in this file.
			/// </summary>
			static Animation()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Color
		{
			/// <summary>
			/// 2130903040 is 0x7F030000, which is type 0x03, entry 0. The twelve colors take
			/// entries 0 to 11 in declaration order. These are resource ids, not ARGB values, and
			/// the Percent suffix is only part of the name.
			/// </summary>
			public const int lantedor_mobile_bluegreen_100Percent = 2130903040;
			public const int lantedor_mobile_darkbluegray_100Percent = 2130903041;
			public const int lantedor_mobile_darkred_100Percent = 2130903042;
			public const int lantedor_mobile_gray2_100Percent = 2130903043;
			public const int lantedor_mobile_green_100Percent = 2130903044;
			public const int lantedor_mobile_kindawhite_100Percent = 2130903045;
			public const int lantedor_mobile_kindawhite_66Percent = 2130903046;
			public const int lantedor_mobile_lightgray_100Percent = 2130903047;
			public const int lantedor_mobile_lightgray_40Percent = 2130903048;
			public const int lantedor_mobile_purple_100Percent = 2130903049;
			public const int lantedor_mobile_red_100Percent = 2130903050;
			public const int lantedor_mobile_redwine_60Percent = 2130903051;

			static Color()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Id
		{
			/// <summary>
			/// 2131165185 is 0x7F070001, which is type 0x07, entry 1. Declaration is alphabetical,
			/// not by value. A gap in this run does not show that an entry is free, since the
			/// generated tables use the same type.
			/// </summary>
			public const int AboutLogo = 2131165185;
			public const int AddBookmarkButton = 2131165187;
			public const int AddBookmarkButtonContent = 2131165188;
			public const int AddBookmarkCancelButton = 2131165189;
			public const int AddBookmarkCloseButton = 2131165190;
			public const int AddBookmarkConfirmButton = 2131165191;
			public const int AddBookmarkDateText = 2131165195;
			public const int AddBookmarkErrorContent = 2131165198;
			public const int AddBookmarkInput = 2131165201;
			public const int AddBookmarkOKButton = 2131165203;
			public const int AddBookmarkPleaseWaitContent = 2131165205;
			public const int AddBookmarkRootLayout = 2131165208;
			public const int AddBookmarkTimeText = 2131165213;
			public const int AddButton = 2131165215;
			public const int AmPmPicker = 2131165217;
			public const int BigPlayButton = 2131165218;
			public const int BottomMessageTextView = 2131165220;
			public const int CameraLiveOverviewContent = 2131165222;
			public const int CameraNameTextView = 2131165223;
			public const int CameraOverviewErrorLayout = 2131165224;
			public const int CameraOverviewErrorMessage = 2131165225;
			public const int CameraTileContent = 2131165226;
			public const int CameraTileErrorLayout = 2131165227;
			public const int CameraTileErrorMessage = 2131165228;
			public const int CancelButton = 2131165230;
			public const int CancelDigitalZoomButton = 2131165231;
			public const int CancelEntityLoading = 2131165232;
			public const int ClearDevButton = 2131165233;
			public const int ClearTileButton = 2131165234;
			public const int DatePicker = 2131165237;
			public const int DebugModeCancel = 2131165239;
			public const int DebugModeLayout = 2131165242;
			public const int DebugModeOk = 2131165243;
			public const int DebugPasswordEditText = 2131165244;
			public const int DebugRootLayout = 2131165245;
			public const int DeleteButton = 2131165250;
			public const int DigitalZoomButton = 2131165251;
			public const int DigitalZoomLayout = 2131165252;
			public const int DiscardButton = 2131165253;
			/// <summary>
			/// Its value 2131165685 lies past tile9 (2131165671) although the name sorts among the
			/// D names. LiveJumpBackSlider and the two attached slider ids continue from there at
			/// 2131165686 to 2131165688.
			/// </summary>
			public const int DoNotSellMyPersonalInformation = 2131165685;
			public const int DoTheCrashThing = 2131165254;
			public const int DomainLabel = 2131165255;
			public const int DoneButton = 2131165256;
			public const int EmptyListLayout = 2131165257;
			public const int EmptyListTextView = 2131165259;
			public const int EndPicker = 2131165260;
			public const int EnterUrlInput = 2131165261;
			public const int EntityBrowserImageAndText = 2131165262;
			public const int EntityBrowserItemLayout = 2131165263;
			public const int EntityBrowserLayout = 2131165264;
			public const int EntityBrowserRefresher = 2131165266;
			public const int EntityImage = 2131165267;
			public const int EntityLoadCancel = 2131165269;
			public const int EntityLoadRetry = 2131165271;
			public const int EntitySelected = 2131165273;
			public const int EntitySyncImage = 2131165274;
			public const int EntityText = 2131165275;
			public const int ErrorImage = 2131165276;
			public const int ErrorLayout = 2131165277;
			public const int ErrorText = 2131165278;
			public const int ExpandButton = 2131165279;
			public const int FrameResolution = 2131165283;
			public const int FridayButton = 2131165284;
			public const int FullScreenLayout = 2131165285;
			public const int GoToLiveButton = 2131165286;
			public const int HourPicker = 2131165288;
			public const int JumpbackPreviewTimestampLive = 2131165289;
			public const int JumpbackPreviewTimestampPlayback = 2131165290;
			public const int LayoutDefaultOverview = 2131165291;
			public const int LayoutUsageFeedback = 2131165292;
			public const int LiveJumpBackSlider = 2131165686;
			public const int LiveOverviewScreen = 2131165294;
			public const int LiveTileOverviewButton = 2131165295;
			public const int LoadingLayout = 2131165296;
			public const int LocatorAddressText = 2131165298;
			public const int LogicalViewMonitoringLayout = 2131165299;
			public const int LoginButton = 2131165300;
			public const int LoginError = 2131165301;
			public const int LoginErrorText = 2131165303;
			public const int LoginProgressStatus = 2131165305;
			public const int LoginProgressText = 2131165306;
			public const int LoginTitleLogo = 2131165307;
			public const int MainRootLayout = 2131165309;
			public const int MinutePicker = 2131165310;
			public const int MobileKeyEditText = 2131165311;
			public const int MobileKeyText = 2131165312;
			public const int MondayButton = 2131165313;
			public const int MonitoringLayout = 2131165314;
			public const int NotificationRootLayout = 2131165315;
			public const int NotificationSettingsScheduleLayout = 2131165316;
			public const int OverviewProgressImage = 2131165319;
			public const int OverviewProgressMessageLayout = 2131165320;
			public const int OverviewProgressMessageTextView = 2131165321;
			public const int PauseButton = 2131165323;
			public const int PlayPauseInPlayback = 2131165324;
			public const int PlaybackJumpBack = 2131165325;
			public const int PlaybackJumpBackAttachedSlider = 2131165687;
			public const int PlaybackJumpBackSlider = 2131165326;
			public const int PlaybackJumpForward = 2131165327;
			public const int PlaybackJumpForwardAttachedSlider = 2131165688;
			public const int PlaybackJumpForwardSlider = 2131165328;
			public const int PlaybackLayout = 2131165329;
			public const int PlaybackSeek = 2131165330;
			public const int PlaybackTimeline = 2131165331;
			public const int PlaybackTimestamp = 2131165332;
			public const int PlayerModeTextView = 2131165333;
			public const int PrivacyPolicy = 2131165334;
			public const int ProgressMessageLayout = 2131165335;
			public const int ProgressMessageTextView = 2131165336;
			public const int ProtocolLabel = 2131165337;
			public const int PtzCommandProgressImage = 2131165338;
			public const int PtzGesturesDrawableSurface = 2131165339;
			public const int PtzModeLayout = 2131165340;
			public const int PtzSelectorPointer = 2131165341;
			public const int PtzSpeedTextView = 2131165342;
			public const int ResetToDefaultButton = 2131165343;
			public const int ResumeButton = 2131165344;
			public const int ResumeFromPauseButton = 2131165345;
			public const int RootLayout = 2131165346;
			public const int SaturdayButton = 2131165349;
			public const int SaveButton = 2131165350;
			public const int SaveLocatorUriButton = 2131165351;
			public const int ScheduleBrowserImageAndText = 2131165352;
			public const int ScheduleFooterLayout = 2131165355;
			public const int ScheduleHeaderLayout = 2131165356;
			public const int ScheduleList = 2131165357;
			public const int ScheduleListLayout = 2131165358;
			public const int ScheduleTextDetail = 2131165360;
			public const int ScheduleTextView = 2131165362;
			public const int SecondPicker = 2131165364;
			public const int SeekButton = 2131165365;
			public const int SendEngLogsButton = 2131165366;
			public const int ShrinkButton = 2131165370;
			public const int SlidingPanel = 2131165371;
			public const int SnapshotButton = 2131165372;
			public const int SplashScreenFooter = 2131165373;
			public const int SplashScreenLogo = 2131165374;
			public const int StartPicker = 2131165375;
			public const int StartPtzModeButton = 2131165376;
			public const int StopPtzModeButton = 2131165378;
			public const int SundayButton = 2131165379;
			public const int SwitchAlwaysEnabled = 2131165380;
			public const int SwitchDefaultLiveOverview = 2131165381;
			public const int SwitchProdDevSetup = 2131165382;
			public const int SwitchScheduleState = 2131165383;
			public const int SwitchShowFrameResolution = 2131165384;
			public const int SwitchUsageFeedback = 2131165385;
			public const int TermsOfService = 2131165386;
			public const int TestModeDialogCancel = 2131165389;
			public const int TestModeDialogErrorContent = 2131165390;
			public const int TestModeDialogLocatorContent = 2131165391;
			public const int TestModeDialogTitle = 2131165392;
			public const int TestModeDialogValidate = 2131165394;
			public const int TestModeDialogValidateContent = 2131165395;
			public const int TestModeLocatorAddress = 2131165397;
			public const int TextDate = 2131165398;
			public const int TextTime = 2131165399;
			public const int TextTzAbbreviation = 2131165400;
			public const int ThursdayButton = 2131165401;
			public const int TileFooterControls = 2131165402;
			public const int TileFooterControlsSeparator = 2131165403;
			public const int TileHeaderControls = 2131165406;
			public const int TileHeaderControlsSeparator = 2131165407;
			public const int TileHeaderLayout = 2131165408;
			public const int TileProgressImage = 2131165409;
			public const int TimePicker = 2131165411;
			public const int TimeSelection = 2131165412;
			public const int TimeSelectionBackground = 2131165413;
			public const int TitleCopyright = 2131165414;
			public const int TokenTextbox = 2131165417;
			public const int TuesdayButton = 2131165418;
			public const int UsernameEditText = 2131165419;
			public const int Version = 2131165421;
			public const int VideoFrameImage = 2131165423;
			public const int VideoLiveOverviewFrameImage = 2131165424;
			public const int WarningLayout = 2131165425;
			public const int WednesdayButton = 2131165427;
			public const int ZoomFactor = 2131165428;
			public const int ZoomLevel = 2131165429;
			public const int notificationsettingslayout = 2131165562;
			/// <summary>
			/// The tiles are numbered in string order, so tile2 is 2131165619, eleven past tile1
			/// (2131165608), not one. Find tile N by name or through a table, never as tile1 + N -
			/// 1. The 64 tiles fill entries 2131165608 to 2131165671 without a gap.
			/// </summary>
			public const int tile1 = 2131165608;
			public const int tile10 = 2131165609;
			public const int tile11 = 2131165610;
			public const int tile12 = 2131165611;
			public const int tile13 = 2131165612;
			public const int tile14 = 2131165613;
			public const int tile15 = 2131165614;
			public const int tile16 = 2131165615;
			public const int tile17 = 2131165616;
			public const int tile18 = 2131165617;
			public const int tile19 = 2131165618;
			public const int tile2 = 2131165619;
			public const int tile20 = 2131165620;
			public const int tile21 = 2131165621;
			public const int tile22 = 2131165622;
			public const int tile23 = 2131165623;
			public const int tile24 = 2131165624;
			public const int tile25 = 2131165625;
			public const int tile26 = 2131165626;
			public const int tile27 = 2131165627;
			public const int tile28 = 2131165628;
			public const int tile29 = 2131165629;
			public const int tile3 = 2131165630;
			public const int tile30 = 2131165631;
			public const int tile31 = 2131165632;
			public const int tile32 = 2131165633;
			public const int tile33 = 2131165634;
			public const int tile34 = 2131165635;
			public const int tile35 = 2131165636;
			public const int tile36 = 2131165637;
			public const int tile37 = 2131165638;
			public const int tile38 = 2131165639;
			public const int tile39 = 2131165640;
			public const int tile4 = 2131165641;
			public const int tile40 = 2131165642;
			public const int tile41 = 2131165643;
			public const int tile42 = 2131165644;
			public const int tile43 = 2131165645;
			public const int tile44 = 2131165646;
			public const int tile45 = 2131165647;
			public const int tile46 = 2131165648;
			public const int tile47 = 2131165649;
			public const int tile48 = 2131165650;
			public const int tile49 = 2131165651;
			public const int tile5 = 2131165652;
			public const int tile50 = 2131165653;
			public const int tile51 = 2131165654;
			public const int tile52 = 2131165655;
			public const int tile53 = 2131165656;
			public const int tile54 = 2131165657;
			public const int tile55 = 2131165658;
			public const int tile56 = 2131165659;
			public const int tile57 = 2131165660;
			public const int tile58 = 2131165661;
			public const int tile59 = 2131165662;
			public const int tile6 = 2131165663;
			public const int tile60 = 2131165664;
			public const int tile61 = 2131165665;
			public const int tile62 = 2131165666;
			public const int tile63 = 2131165667;
			public const int tile64 = 2131165668;
			public const int tile7 = 2131165669;
			public const int tile8 = 2131165670;
			public const int tile9 = 2131165671;

			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Layout
		{
			/// <summary>
			/// 2131361820 is 0x7F0A001C, which is type 0x0A, entry 28. Values do not follow
			/// declaration order. add_bookmark_dialog (entry 29) precedes addSchedule_dialog (entry
			/// 30), and entityFetcherDialog (entry 35) comes after both entitybrowser layouts (33
			/// and 34).
			/// </summary>
			public const int about = 2131361820;
			public const int addSchedule_dialog = 2131361822;
			public const int add_bookmark_dialog = 2131361821;
			public const int debugmodeoptions = 2131361823;
			public const int digitalzoom = 2131361824;
			public const int entityFetcherDialog = 2131361827;
			public const int entitybrowser = 2131361825;
			public const int entitybrowser_listitem = 2131361826;
			public const int fullscreen = 2131361828;
			public const int live_monitoring_layout = 2131361829;
			public const int live_overview_layout = 2131361830;
			public const int live_ptz_tile = 2131361831;
			public const int live_tile = 2131361832;
			public const int logicalview = 2131361833;
			public const int login = 2131361834;
			public const int main = 2131361835;
			public const int monitoring_layout = 2131361836;
			public const int notificationsettings_layout = 2131361867;
			public const int notificationsettingsview = 2131361868;
			public const int notificationssettings = 2131361869;
			public const int oldplaybackseek = 2131361870;
			public const int playback_monitoring_layout = 2131361871;
			public const int playback_tile = 2131361872;
			public const int playbackseek = 2131361873;
			public const int ptz_mode = 2131361874;
			public const int schedulebrowser_listitem = 2131361875;
			public const int settings = 2131361879;
			public const int splashscreen = 2131361880;
			public const int testModeDialog = 2131361882;
			public const int timepickerwithseconds = 2131361883;
			public const int zoomlevel = 2131361884;

			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class String
		{
			/// <summary>
			/// 2131427329 is 0x7F0B0001, which is type 0x0B, entry 1.
			/// LabelConsentPersonalUserInformation (2131427650) and noti_channel_default
			/// (2131427646) lie far past the rest of the run, out of alphabetical place.
			/// </summary>
			public const int ApplicationName = 2131427329;
			public const int ButtonCancel = 2131427332;
			public const int ButtonOk = 2131427339;
			public const int CameraTileConnectionLost = 2131427346;
			public const int CameraTileInsufficientLivePrivileges = 2131427347;
			public const int CameraTileInsufficientPlaybackPrivileges = 2131427348;
			public const int CameraTileNoBoundary = 2131427350;
			public const int CameraTileServerError = 2131427351;
			public const int CameraTileStreamStopped = 2131427352;
			public const int CameraTileUnexpectedError = 2131427353;
			public const int ChangesDiscarded = 2131427355;
			public const int ConfirmDiscardChanges = 2131427356;
			public const int ConfirmSaveChanges = 2131427357;
			public const int ExitMenuTestMode = 2131427359;
			public const int JumpValue15Minutes = 2131427365;
			public const int JumpValue15Seconds = 2131427366;
			public const int JumpValue1Hour = 2131427367;
			public const int JumpValue1Minute = 2131427368;
			public const int JumpValue30Minutes = 2131427369;
			public const int JumpValue5Minutes = 2131427370;
			public const int JumpValue5Seconds = 2131427371;
			public const int JumpValue6Hours = 2131427372;
			public const int LabelAbrFriday = 2131427373;
			public const int LabelAbrMonday = 2131427374;
			public const int LabelAbrSaturday = 2131427375;
			public const int LabelAbrSunday = 2131427376;
			public const int LabelAbrThursday = 2131427377;
			public const int LabelAbrTuesday = 2131427378;
			public const int LabelAbrWednesday = 2131427379;
			public const int LabelAdd = 2131427380;
			public const int LabelCameraBuffering = 2131427385;
			public const int LabelCameraContactingServer = 2131427386;
			public const int LabelCameraCount = 2131427387;
			public const int LabelCameraEndReached = 2131427388;
			public const int LabelCameraInitializing = 2131427389;
			public const int LabelCameraNoVideo = 2131427390;
			public const int LabelCameraOffline = 2131427391;
			public const int LabelCameraPleaseWait = 2131427392;
			public const int LabelCameraStreamBlocked = 2131427393;
			public const int LabelCameraStreamStopped = 2131427394;
			public const int LabelConsentPersonalUserInformation = 2131427650;
			public const int LabelCreateMobileKey = 2131427396;
			public const int LabelEmptyArea = 2131427404;
			public const int LabelEntityDeletedTitle = 2131427407;
			public const int LabelErrorLoggingOut = 2131427408;
			public const int LabelEveryWeekDay = 2131427410;
			public const int LabelEveryWeekend = 2131427411;
			public const int LabelEveryday = 2131427412;
			public const int LabelIntegratorRoleTitle = 2131427417;
			public const int LabelLive = 2131427418;
			public const int LabelLogOutConfirmationTitle = 2131427421;
			public const int LabelLogOutProgress = 2131427422;
			public const int LabelNoButton = 2131427428;
			public const int LabelNoSchedulesFoundMessage = 2131427430;
			public const int LabelNoSearchResultsMessage = 2131427431;
			public const int LabelOkButton = 2131427436;
			public const int LabelPlayback = 2131427440;
			public const int LabelPleaseWait = 2131427441;
			public const int LabelRetrievingEntityProperties = 2131427447;
			public const int LabelSelected = 2131427452;
			public const int LabelTimeAm = 2131427457;
			public const int LabelTimePm = 2131427458;
			public const int LabelUpdate = 2131427460;
			public const int LabelUserRoleTitle = 2131427461;
			public const int LabelYesButton = 2131427465;
			public const int LoginStateAccessDenied = 2131427466;
			public const int LoginStateCancelled = 2131427467;
			public const int LoginStateCannotContactServer = 2131427468;
			public const int LoginStateContacting = 2131427469;
			public const int LoginStateInvalidCredentials = 2131427470;
			public const int LoginStateInvalidPort = 2131427471;
			public const int LoginStateInvalidServerCertificate = 2131427472;
			public const int LoginStateNetworkNotReachable = 2131427473;
			public const int LoginStateNoMobileKey = 2131427474;
			public const int LoginStateUnknownException = 2131427475;
			public const int LoginStateUnsupportedUserRole = 2131427476;
			public const int MenuAbout = 2131427477;
			public const int MenuEmailEngLogs = 2131427478;
			public const int MenuLogOut = 2131427479;
			public const int MenuNotifications = 2131427480;
			public const int MenuSaveEngLogs = 2131427485;
			public const int MenuSettings = 2131427486;
			public const int MenuTestMode = 2131427487;
			public const int MessageConfirmationExit = 2131427491;
			public const int MessageDeleteFavoriteConfirmation = 2131427492;
			public const int MessageEntityBrowserRetry = 2131427493;
			public const int MessageError = 2131427494;
			public const int MessageLoadEntityFailure = 2131427499;
			public const int MessageLogOutConfirmation = 2131427501;
			public const int MessageMissingRecordingSkippedToClosest = 2131427502;
			public const int MessageNoRecordingAvailable = 2131427503;
			public const int MessagePlaybackSequenceQueryError = 2131427504;
			public const int MessagePtzCenterAndClickNotSupported = 2131427506;
			public const int MessagePtzCommandExecutionFailed = 2131427507;
			public const int MessagePtzCommandFailed = 2131427508;
			public const int MessageSnapshotFailure = 2131427510;
			public const int MessageSnapshotStorageAccessDenied = 2131427511;
			public const int MessageSnapshotSuccess = 2131427512;
			public const int MessageUnableToNavigateToFavorite = 2131427513;
			public const int NotificationsDisabled = 2131427515;
			public const int NotificationsUnavailable = 2131427516;
			public const int PtzPanTiltIndicator = 2131427518;
			public const int PtzZoomInIndicator = 2131427519;
			public const int PtzZoomOutIndicator = 2131427520;
			public const int QuestionDiscardChanges = 2131427521;
			public const int RestFailureAccessDenied = 2131427524;
			public const int RestFailureCancelled = 2131427525;
			public const int RestFailureCannotContactServer = 2131427526;
			public const int RestFailureInvalidServerCertificate = 2131427527;
			public const int RestFailureNetworkNotReachable = 2131427528;
			public const int RestFailureUnauthorized = 2131427529;
			public const int RestFailureUnexpectedError = 2131427530;
			public const int SplashScreenFooter = 2131427531;
			public const int SubjectEngLogsEmail = 2131427532;
			public const int TestModeSucceed = 2131427534;
			public const int TimezoneCalculationsError = 2131427535;
			public const int TitleChooseEngLogsEmail = 2131427538;
			public const int TitleEditTestModeDialog = 2131427539;
			public const int TitleServerError = 2131427543;
			public const int TitleTestModeDialog = 2131427544;
			public const int ToastDevModeOn = 2131427546;
			public const int ToastErrorEmailEngLogs = 2131427547;
			public const int ToastErrorSavingEngLogs = 2131427548;
			public const int ToastSuccessNoEngLogs = 2131427549;
			public const int ToastSuccessSavingEngLogs = 2131427550;
			public const int noti_channel_default = 2131427646;

			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Style
		{
			/// <summary>
			/// 2131492864 is 0x7F0C0000, which is type 0x0C, and the two styles take entries 0 and
			/// 1.
			/// </summary>
			public const int Lantedor_Styles_Dialog = 2131492864;
			public const int Lantedor_Styles_EntityBrowser_Slider = 2131492865;

			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Attribute
		{
			/// <summary>
			/// 2130837547 is 0x7F02002B, which is type 0x02, entry 43. The Styleable indices below
			/// rely on the ascending order levelsdescription &lt; slider &lt; ticker &lt;
			/// tickerguide.
			/// </summary>
			public const int attachedslider = 2130837547;
			public const int levelsdescription = 2130837667;
			public const int slider = 2130837736;
			public const int ticker = 2130837776;
			public const int tickerguide = 2130837777;

			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Styleable
		{
			/// <summary>
			/// These are fields, not consts, so the first read of any of them runs the Styleable
			/// static constructor, which fills them. Each array is one shared instance, and writing
			/// into it changes it for every reader.
			/// </summary>
			public static int[] ActionBar;
			public static int[] ActionBarLayout;
			public static int[] ActionMenuItemView;
			public static int[] ActionMenuView;
			public static int[] ActionMode;
			public static int[] ActivityChooserView;
			public static int[] AlertDialog;
			public static int[] AnimatedStateListDrawableCompat;
			public static int[] AnimatedStateListDrawableItem;
			public static int[] AnimatedStateListDrawableTransition;
			public static int[] AppCompatImageView;
			public static int[] AppCompatSeekBar;
			public static int[] AppCompatTextHelper;
			public static int[] AppCompatTextView;
			public static int[] AppCompatTheme;
			public static int[] AttachedSlider;
			public static int[] ButtonBarLayout;
			public static int[] ColorStateListItem;
			public static int[] CompoundButton;
			public static int[] CoordinatorLayout;
			public static int[] CoordinatorLayout_Layout;
			public static int[] DrawerArrowToggle;
			public static int[] FontFamily;
			public static int[] FontFamilyFont;
			public static int[] GradientColor;
			public static int[] GradientColorItem;
			public static int[] HorizontalDateSpinner;
			public static int[] LinearLayoutCompat;
			public static int[] LinearLayoutCompat_Layout;
			public static int[] ListPopupWindow;
			public static int[] LoadingImageView;
			public static int[] MediaRouteButton;
			public static int[] MenuGroup;
			public static int[] MenuItem;
			public static int[] MenuView;
			public static int[] PopupWindow;
			public static int[] PopupWindowBackgroundState;
			public static int[] RecycleListView;
			public static int[] RecyclerView;
			public static int[] SearchView;
			public static int[] SignInButton;
			public static int[] SlidingButton;
			public static int[] Spinner;
			public static int[] StateListDrawable;
			public static int[] StateListDrawableItem;
			public static int[] SwitchCompat;
			public static int[] TextAppearance;
			public static int[] Toolbar;
			public static int[] View;
			public static int[] ViewBackgroundHelper;
			public static int[] ViewStubCompat;
			/// <summary>
			/// These are indices into the AttachedSlider array, following ascending attribute id:
			/// levelsdescription 2130837667, slider 2130837736, ticker 2130837776, tickerguide
			/// 2130837777. The array must hold the ids in exactly this order. Otherwise a typed
			/// attribute read at one of these indices returns another attribute's value.
			/// </summary>
			public const int AttachedSlider_levelsdescription = 0;
			public const int AttachedSlider_slider = 1;
			public const int AttachedSlider_ticker = 2;
			public const int AttachedSlider_tickerguide = 3;
			public const int SlidingButton_attachedslider = 0;
		}
	}
}
#pragma warning restore 1591
