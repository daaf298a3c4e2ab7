#pragma warning disable 1591

namespace Lantedor.Sollarel.Android.Phone {
	
	
	public partial class Resource {
		
		public partial class String {
			
			// aapt resource value: 0x7f0b0000
			public const int AddBookmarkTitle = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int ApplicationName = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public const int ButtonAllowAlways = 2131427330;
			
			// aapt resource value: 0x7f0b0003
			public const int ButtonAllowOnce = 2131427331;
			
			// aapt resource value: 0x7f0b0004
			public const int ButtonCancel = 2131427332;
			
			// aapt resource value: 0x7f0b0005
			public const int ButtonClearDevMode = 2131427333;
			
			// aapt resource value: 0x7f0b0006
			public const int ButtonClose = 2131427334;
			
			// aapt resource value: 0x7f0b0007
			public const int ButtonDelete = 2131427335;
			
			// aapt resource value: 0x7f0b0008
			public const int ButtonDiscard = 2131427336;
			
			// aapt resource value: 0x7f0b0009
			public const int ButtonEmailEngLogs = 2131427337;
			
			// aapt resource value: 0x7f0b000a
			public const int ButtonLogin = 2131427338;
			
			// aapt resource value: 0x7f0b000b
			public const int ButtonOk = 2131427339;
			
			// aapt resource value: 0x7f0b000c
			public const int ButtonResetToDefault = 2131427340;
			
			// aapt resource value: 0x7f0b000d
			public const int ButtonRetry = 2131427341;
			
			// aapt resource value: 0x7f0b000e
			public const int ButtonSave = 2131427342;
			
			// aapt resource value: 0x7f0b000f
			public const int ButtonSendEngLogs = 2131427343;
			
			// aapt resource value: 0x7f0b0010
			public const int ButtonValidate = 2131427344;
			
			// aapt resource value: 0x7f0b0011
			public const int ButtonViewEntity = 2131427345;
			
			// aapt resource value: 0x7f0b0012
			public const int CameraTileConnectionLost = 2131427346;
			
			// aapt resource value: 0x7f0b0013
			public const int CameraTileInsufficientLivePrivileges = 2131427347;
			
			// aapt resource value: 0x7f0b0014
			public const int CameraTileInsufficientPlaybackPrivileges = 2131427348;
			
			// aapt resource value: 0x7f0b0015
			public const int CameraTileInsufficientPrivileges = 2131427349;
			
			// aapt resource value: 0x7f0b0016
			public const int CameraTileNoBoundary = 2131427350;
			
			// aapt resource value: 0x7f0b0017
			public const int CameraTileServerError = 2131427351;
			
			// aapt resource value: 0x7f0b0018
			public const int CameraTileStreamStopped = 2131427352;
			
			// aapt resource value: 0x7f0b0019
			public const int CameraTileUnexpectedError = 2131427353;
			
			// aapt resource value: 0x7f0b001a
			public const int CannotLoadUrlBrowserNotFoundError = 2131427354;
			
			// aapt resource value: 0x7f0b001b
			public const int ChangesDiscarded = 2131427355;
			
			// aapt resource value: 0x7f0b001c
			public const int ConfirmDiscardChanges = 2131427356;
			
			// aapt resource value: 0x7f0b001d
			public const int ConfirmSaveChanges = 2131427357;
			
			// aapt resource value: 0x7f0b001e
			public const int CopyrightInfo = 2131427358;
			
			// aapt resource value: 0x7f0b001f
			public const int ExitMenuTestMode = 2131427359;
			
			// aapt resource value: 0x7f0b0020
			public const int GooglePlayServiceUnavailable = 2131427360;
			
			// aapt resource value: 0x7f0b0021
			public const int Hello = 2131427361;
			
			// aapt resource value: 0x7f0b0022
			public const int HintPassword = 2131427362;
			
			// aapt resource value: 0x7f0b0023
			public const int HintServer = 2131427363;
			
			// aapt resource value: 0x7f0b0024
			public const int HintUsername = 2131427364;
			
			// aapt resource value: 0x7f0b0025
			public const int JumpValue15Minutes = 2131427365;
			
			// aapt resource value: 0x7f0b0026
			public const int JumpValue15Seconds = 2131427366;
			
			// aapt resource value: 0x7f0b0027
			public const int JumpValue1Hour = 2131427367;
			
			// aapt resource value: 0x7f0b0028
			public const int JumpValue1Minute = 2131427368;
			
			// aapt resource value: 0x7f0b0029
			public const int JumpValue30Minutes = 2131427369;
			
			// aapt resource value: 0x7f0b002a
			public const int JumpValue5Minutes = 2131427370;
			
			// aapt resource value: 0x7f0b002b
			public const int JumpValue5Seconds = 2131427371;
			
			// aapt resource value: 0x7f0b002c
			public const int JumpValue6Hours = 2131427372;
			
			// aapt resource value: 0x7f0b002d
			public const int LabelAbrFriday = 2131427373;
			
			// aapt resource value: 0x7f0b002e
			public const int LabelAbrMonday = 2131427374;
			
			// aapt resource value: 0x7f0b002f
			public const int LabelAbrSaturday = 2131427375;
			
			// aapt resource value: 0x7f0b0030
			public const int LabelAbrSunday = 2131427376;
			
			// aapt resource value: 0x7f0b0031
			public const int LabelAbrThursday = 2131427377;
			
			// aapt resource value: 0x7f0b0032
			public const int LabelAbrTuesday = 2131427378;
			
			// aapt resource value: 0x7f0b0033
			public const int LabelAbrWednesday = 2131427379;
			
			// aapt resource value: 0x7f0b0034
			public const int LabelAdd = 2131427380;
			
			// aapt resource value: 0x7f0b0035
			public const int LabelAddFavoriteFailureToastMessage = 2131427381;
			
			// aapt resource value: 0x7f0b0036
			public const int LabelAddFavoriteSuccessToastMessage = 2131427382;
			
			// aapt resource value: 0x7f0b0037
			public const int LabelAddSchedule = 2131427383;
			
			// aapt resource value: 0x7f0b0038
			public const int LabelAnonymousUsageFeedback = 2131427384;
			
			// aapt resource value: 0x7f0b0039
			public const int LabelCameraBuffering = 2131427385;
			
			// aapt resource value: 0x7f0b003a
			public const int LabelCameraContactingServer = 2131427386;
			
			// aapt resource value: 0x7f0b003b
			public const int LabelCameraCount = 2131427387;
			
			// aapt resource value: 0x7f0b003c
			public const int LabelCameraEndReached = 2131427388;
			
			// aapt resource value: 0x7f0b003d
			public const int LabelCameraInitializing = 2131427389;
			
			// aapt resource value: 0x7f0b003e
			public const int LabelCameraNoVideo = 2131427390;
			
			// aapt resource value: 0x7f0b003f
			public const int LabelCameraOffline = 2131427391;
			
			// aapt resource value: 0x7f0b0040
			public const int LabelCameraPleaseWait = 2131427392;
			
			// aapt resource value: 0x7f0b0041
			public const int LabelCameraStreamBlocked = 2131427393;
			
			// aapt resource value: 0x7f0b0042
			public const int LabelCameraStreamStopped = 2131427394;
			
			// aapt resource value: 0x7f0b0043
			public const int LabelCopyright = 2131427395;
			
			// aapt resource value: 0x7f0b0044
			public const int LabelCreateMobileKey = 2131427396;
			
			// aapt resource value: 0x7f0b0045
			public const int LabelCurrentLocatorServiceUriAddress = 2131427397;
			
			// aapt resource value: 0x7f0b0046
			public const int LabelDate = 2131427398;
			
			// aapt resource value: 0x7f0b0047
			public const int LabelDebugOptionsPageTitle = 2131427399;
			
			// aapt resource value: 0x7f0b0048
			public const int LabelDefaultLiveOverview = 2131427400;
			
			// aapt resource value: 0x7f0b0049
			public const int LabelDefaultNotificationSetup = 2131427401;
			
			// aapt resource value: 0x7f0b004a
			public const int LabelDevMode = 2131427402;
			
			// aapt resource value: 0x7f0b004b
			public const int LabelDone = 2131427403;
			
			// aapt resource value: 0x7f0b004c
			public const int LabelEmptyArea = 2131427404;
			
			// aapt resource value: 0x7f0b004d
			public const int LabelEndTime = 2131427405;
			
			// aapt resource value: 0x7f0b004e
			public const int LabelEngLogs = 2131427406;
			
			// aapt resource value: 0x7f0b004f
			public const int LabelEntityDeletedTitle = 2131427407;
			
			// aapt resource value: 0x7f0b0050
			public const int LabelErrorLoggingOut = 2131427408;
			
			// aapt resource value: 0x7f0b0051
			public const int LabelErrorSaving = 2131427409;
			
			// aapt resource value: 0x7f0b0052
			public const int LabelEveryWeekDay = 2131427410;
			
			// aapt resource value: 0x7f0b0053
			public const int LabelEveryWeekend = 2131427411;
			
			// aapt resource value: 0x7f0b0054
			public const int LabelEveryday = 2131427412;
			
			// aapt resource value: 0x7f0b0055
			public const int LabelFavorites = 2131427413;
			
			// aapt resource value: 0x7f0b0056
			public const int LabelFeatureFlag = 2131427414;
			
			// aapt resource value: 0x7f0b0057
			public const int LabelFeedback = 2131427415;
			
			// aapt resource value: 0x7f0b0058
			public const int LabelHomePageTitle = 2131427416;
			
			// aapt resource value: 0x7f0b0059
			public const int LabelIntegratorRoleTitle = 2131427417;
			
			// aapt resource value: 0x7f0b005a
			public const int LabelLive = 2131427418;
			
			// aapt resource value: 0x7f0b005b
			public const int LabelLoading = 2131427419;
			
			// aapt resource value: 0x7f0b005c
			public const int LabelLoadingMoreEntities = 2131427420;
			
			// aapt resource value: 0x7f0b005d
			public const int LabelLogOutConfirmationTitle = 2131427421;
			
			// aapt resource value: 0x7f0b005e
			public const int LabelLogOutProgress = 2131427422;
			
			// aapt resource value: 0x7f0b005f
			public const int LabelLogicalViewTitle = 2131427423;
			
			// aapt resource value: 0x7f0b0060
			public const int LabelLogonSecurityDisabledToastMessage = 2131427424;
			
			// aapt resource value: 0x7f0b0061
			public const int LabelLogonSecurityEnabledToastMessage = 2131427425;
			
			// aapt resource value: 0x7f0b0062
			public const int LabelMobileKey = 2131427426;
			
			// aapt resource value: 0x7f0b0063
			public const int LabelMonitoring = 2131427427;
			
			// aapt resource value: 0x7f0b0064
			public const int LabelNoButton = 2131427428;
			
			// aapt resource value: 0x7f0b0065
			public const int LabelNoFavorites = 2131427429;
			
			// aapt resource value: 0x7f0b0066
			public const int LabelNoSchedulesFoundMessage = 2131427430;
			
			// aapt resource value: 0x7f0b0067
			public const int LabelNoSearchResultsMessage = 2131427431;
			
			// aapt resource value: 0x7f0b0068
			public const int LabelNoteTimeZone = 2131427432;
			
			// aapt resource value: 0x7f0b0069
			public const int LabelNotificationSetup = 2131427433;
			
			// aapt resource value: 0x7f0b006a
			public const int LabelNotificationsAlwaysOn = 2131427434;
			
			// aapt resource value: 0x7f0b006b
			public const int LabelNowPlaying = 2131427435;
			
			// aapt resource value: 0x7f0b006c
			public const int LabelOkButton = 2131427436;
			
			// aapt resource value: 0x7f0b006d
			public const int LabelOverride = 2131427437;
			
			// aapt resource value: 0x7f0b006e
			public const int LabelOverview = 2131427438;
			
			// aapt resource value: 0x7f0b006f
			public const int LabelPassword = 2131427439;
			
			// aapt resource value: 0x7f0b0070
			public const int LabelPlayback = 2131427440;
			
			// aapt resource value: 0x7f0b0071
			public const int LabelPleaseWait = 2131427441;
			
			// aapt resource value: 0x7f0b0072
			public const int LabelPtzPresetFlip = 2131427442;
			
			// aapt resource value: 0x7f0b0073
			public const int LabelPtzPresetHome = 2131427443;
			
			// aapt resource value: 0x7f0b0074
			public const int LabelPtzPresetItem = 2131427444;
			
			// aapt resource value: 0x7f0b0075
			public const int LabelRemoveFavoriteFailureToastMessage = 2131427445;
			
			// aapt resource value: 0x7f0b0076
			public const int LabelRemoveFavoriteSuccessToastMessage = 2131427446;
			
			// aapt resource value: 0x7f0b0077
			public const int LabelRetrievingEntityProperties = 2131427447;
			
			// aapt resource value: 0x7f0b0078
			public const int LabelSaveinProgress = 2131427448;
			
			// aapt resource value: 0x7f0b0079
			public const int LabelScheduleCarryOver = 2131427449;
			
			// aapt resource value: 0x7f0b007a
			public const int LabelSeek = 2131427450;
			
			// aapt resource value: 0x7f0b007b
			public const int LabelSelectCameraFirst = 2131427451;
			
			// aapt resource value: 0x7f0b007c
			public const int LabelSelected = 2131427452;
			
			// aapt resource value: 0x7f0b007d
			public const int LabelServer = 2131427453;
			
			// aapt resource value: 0x7f0b007e
			public const int LabelSettingsPageTitle = 2131427454;
			
			// aapt resource value: 0x7f0b007f
			public const int LabelStartTime = 2131427455;
			
			// aapt resource value: 0x7f0b0080
			public const int LabelTime = 2131427456;
			
			// aapt resource value: 0x7f0b0081
			public const int LabelTimeAm = 2131427457;
			
			// aapt resource value: 0x7f0b0082
			public const int LabelTimePm = 2131427458;
			
			// aapt resource value: 0x7f0b0083
			public const int LabelToken = 2131427459;
			
			// aapt resource value: 0x7f0b0084
			public const int LabelUpdate = 2131427460;
			
			// aapt resource value: 0x7f0b0085
			public const int LabelUserRoleTitle = 2131427461;
			
			// aapt resource value: 0x7f0b0086
			public const int LabelUsername = 2131427462;
			
			// aapt resource value: 0x7f0b0087
			public const int LabelValidatingUrl = 2131427463;
			
			// aapt resource value: 0x7f0b0088
			public const int LabelVersionTitle = 2131427464;
			
			// aapt resource value: 0x7f0b0089
			public const int LabelYesButton = 2131427465;
			
			// aapt resource value: 0x7f0b008a
			public const int LoginStateAccessDenied = 2131427466;
			
			// aapt resource value: 0x7f0b008b
			public const int LoginStateCancelled = 2131427467;
			
			// aapt resource value: 0x7f0b008c
			public const int LoginStateCannotContactServer = 2131427468;
			
			// aapt resource value: 0x7f0b008d
			public const int LoginStateContacting = 2131427469;
			
			// aapt resource value: 0x7f0b008e
			public const int LoginStateInvalidCredentials = 2131427470;
			
			// aapt resource value: 0x7f0b008f
			public const int LoginStateInvalidPort = 2131427471;
			
			// aapt resource value: 0x7f0b0090
			public const int LoginStateInvalidServerCertificate = 2131427472;
			
			// aapt resource value: 0x7f0b0091
			public const int LoginStateNetworkNotReachable = 2131427473;
			
			// aapt resource value: 0x7f0b0092
			public const int LoginStateNoMobileKey = 2131427474;
			
			// aapt resource value: 0x7f0b0093
			public const int LoginStateUnknownException = 2131427475;
			
			// aapt resource value: 0x7f0b0094
			public const int LoginStateUnsupportedUserRole = 2131427476;
			
			// aapt resource value: 0x7f0b0095
			public const int MenuAbout = 2131427477;
			
			// aapt resource value: 0x7f0b0096
			public const int MenuEmailEngLogs = 2131427478;
			
			// aapt resource value: 0x7f0b0097
			public const int MenuLogOut = 2131427479;
			
			// aapt resource value: 0x7f0b0098
			public const int MenuNotifications = 2131427480;
			
			// aapt resource value: 0x7f0b0099
			public const int MenuPtzPresetFlip = 2131427481;
			
			// aapt resource value: 0x7f0b009a
			public const int MenuPtzPresetHome = 2131427482;
			
			// aapt resource value: 0x7f0b009b
			public const int MenuPtzPresetItem = 2131427483;
			
			// aapt resource value: 0x7f0b009c
			public const int MenuPtzPresetTitle = 2131427484;
			
			// aapt resource value: 0x7f0b009d
			public const int MenuSaveEngLogs = 2131427485;
			
			// aapt resource value: 0x7f0b009e
			public const int MenuSettings = 2131427486;
			
			// aapt resource value: 0x7f0b009f
			public const int MenuTestMode = 2131427487;
			
			// aapt resource value: 0x7f0b00a0
			public const int MessageAccountSuspended = 2131427488;
			
			// aapt resource value: 0x7f0b00a1
			public const int MessageCertificateHasChanged = 2131427489;
			
			// aapt resource value: 0x7f0b00a2
			public const int MessageConfirmSelfSignedCertificate = 2131427490;
			
			// aapt resource value: 0x7f0b00a3
			public const int MessageConfirmationExit = 2131427491;
			
			// aapt resource value: 0x7f0b00a4
			public const int MessageDeleteFavoriteConfirmation = 2131427492;
			
			// aapt resource value: 0x7f0b00a5
			public const int MessageEntityBrowserRetry = 2131427493;
			
			// aapt resource value: 0x7f0b00a6
			public const int MessageError = 2131427494;
			
			// aapt resource value: 0x7f0b00a7
			public const int MessageErrorAddBookmark = 2131427495;
			
			// aapt resource value: 0x7f0b00a8
			public const int MessageErrorUrlValidation = 2131427496;
			
			// aapt resource value: 0x7f0b00a9
			public const int MessageInputAddBookmark = 2131427497;
			
			// aapt resource value: 0x7f0b00aa
			public const int MessageInputLocatorUrl = 2131427498;
			
			// aapt resource value: 0x7f0b00ab
			public const int MessageLoadEntityFailure = 2131427499;
			
			// aapt resource value: 0x7f0b00ac
			public const int MessageLoadEntityInprogess = 2131427500;
			
			// aapt resource value: 0x7f0b00ad
			public const int MessageLogOutConfirmation = 2131427501;
			
			// aapt resource value: 0x7f0b00ae
			public const int MessageMissingRecordingSkippedToClosest = 2131427502;
			
			// aapt resource value: 0x7f0b00af
			public const int MessageNoRecordingAvailable = 2131427503;
			
			// aapt resource value: 0x7f0b00b0
			public const int MessagePlaybackSequenceQueryError = 2131427504;
			
			// aapt resource value: 0x7f0b00b1
			public const int MessagePrivateClientAccount = 2131427505;
			
			// aapt resource value: 0x7f0b00b2
			public const int MessagePtzCenterAndClickNotSupported = 2131427506;
			
			// aapt resource value: 0x7f0b00b3
			public const int MessagePtzCommandExecutionFailed = 2131427507;
			
			// aapt resource value: 0x7f0b00b4
			public const int MessagePtzCommandFailed = 2131427508;
			
			// aapt resource value: 0x7f0b00b5
			public const int MessageRejectedCertificate = 2131427509;
			
			// aapt resource value: 0x7f0b00b6
			public const int MessageSnapshotFailure = 2131427510;
			
			// aapt resource value: 0x7f0b00b7
			public const int MessageSnapshotStorageAccessDenied = 2131427511;
			
			// aapt resource value: 0x7f0b00b8
			public const int MessageSnapshotSuccess = 2131427512;
			
			// aapt resource value: 0x7f0b00b9
			public const int MessageUnableToNavigateToFavorite = 2131427513;
			
			// aapt resource value: 0x7f0b00ba
			public const int NotificationError = 2131427514;
			
			// aapt resource value: 0x7f0b00bb
			public const int NotificationsDisabled = 2131427515;
			
			// aapt resource value: 0x7f0b00bc
			public const int NotificationsUnavailable = 2131427516;
			
			// aapt resource value: 0x7f0b00bd
			public const int PrivacyPolicy = 2131427517;
			
			// aapt resource value: 0x7f0b00be
			public const int PtzPanTiltIndicator = 2131427518;
			
			// aapt resource value: 0x7f0b00bf
			public const int PtzZoomInIndicator = 2131427519;
			
			// aapt resource value: 0x7f0b00c0
			public const int PtzZoomOutIndicator = 2131427520;
			
			// aapt resource value: 0x7f0b00c1
			public const int QuestionDiscardChanges = 2131427521;
			
			// aapt resource value: 0x7f0b00c2
			public const int QuestionSaveChanges = 2131427522;
			
			// aapt resource value: 0x7f0b00c3
			public const int QuestionSendCrashDump = 2131427523;
			
			// aapt resource value: 0x7f0b00c4
			public const int RestFailureAccessDenied = 2131427524;
			
			// aapt resource value: 0x7f0b00c5
			public const int RestFailureCancelled = 2131427525;
			
			// aapt resource value: 0x7f0b00c6
			public const int RestFailureCannotContactServer = 2131427526;
			
			// aapt resource value: 0x7f0b00c7
			public const int RestFailureInvalidServerCertificate = 2131427527;
			
			// aapt resource value: 0x7f0b00c8
			public const int RestFailureNetworkNotReachable = 2131427528;
			
			// aapt resource value: 0x7f0b00c9
			public const int RestFailureUnauthorized = 2131427529;
			
			// aapt resource value: 0x7f0b00ca
			public const int RestFailureUnexpectedError = 2131427530;
			
			// aapt resource value: 0x7f0b00cb
			public const int SplashScreenFooter = 2131427531;
			
			// aapt resource value: 0x7f0b00cc
			public const int SubjectEngLogsEmail = 2131427532;
			
			// aapt resource value: 0x7f0b00cd
			public const int TermsOfService = 2131427533;
			
			// aapt resource value: 0x7f0b00ce
			public const int TestModeSucceed = 2131427534;
			
			// aapt resource value: 0x7f0b00cf
			public const int TimezoneCalculationsError = 2131427535;
			
			// aapt resource value: 0x7f0b00d0
			public const int TitleAbout = 2131427536;
			
			// aapt resource value: 0x7f0b00d1
			public const int TitleCertificateHasChanged = 2131427537;
			
			// aapt resource value: 0x7f0b00d2
			public const int TitleChooseEngLogsEmail = 2131427538;
			
			// aapt resource value: 0x7f0b00d3
			public const int TitleEditTestModeDialog = 2131427539;
			
			// aapt resource value: 0x7f0b00d4
			public const int TitleLoadEntity = 2131427540;
			
			// aapt resource value: 0x7f0b00d5
			public const int TitleRejectedCertificate = 2131427541;
			
			// aapt resource value: 0x7f0b00d6
			public const int TitleSelfSignedCertificate = 2131427542;
			
			// aapt resource value: 0x7f0b00d7
			public const int TitleServerError = 2131427543;
			
			// aapt resource value: 0x7f0b00d8
			public const int TitleTestModeDialog = 2131427544;
			
			// aapt resource value: 0x7f0b00d9
			public const int TitleTutorial = 2131427545;
			
			// aapt resource value: 0x7f0b00da
			public const int ToastDevModeOn = 2131427546;
			
			// aapt resource value: 0x7f0b00db
			public const int ToastErrorEmailEngLogs = 2131427547;
			
			// aapt resource value: 0x7f0b00dc
			public const int ToastErrorSavingEngLogs = 2131427548;
			
			// aapt resource value: 0x7f0b00dd
			public const int ToastSuccessNoEngLogs = 2131427549;
			
			// aapt resource value: 0x7f0b00de
			public const int ToastSuccessSavingEngLogs = 2131427550;
			
			// aapt resource value: 0x7f0b00df
			public const int UnitOfMeasureTimeHour = 2131427551;
			
			// aapt resource value: 0x7f0b00e0
			public const int UnitOfMeasureTimeHours = 2131427552;
			
			// aapt resource value: 0x7f0b00e1
			public const int UnitOfMeasureTimeMinute = 2131427553;
			
			// aapt resource value: 0x7f0b00e2
			public const int UnitOfMeasureTimeMinutes = 2131427554;
			
			// aapt resource value: 0x7f0b00e3
			public const int UnitOfMeasureTimeSecond = 2131427555;
			
			// aapt resource value: 0x7f0b00e4
			public const int UnitOfMeasureTimeSeconds = 2131427556;
			
			// aapt resource value: 0x7f0b00e5
			public const int abc_action_bar_home_description = 2131427557;
			
			// aapt resource value: 0x7f0b00e6
			public const int abc_action_bar_up_description = 2131427558;
			
			// aapt resource value: 0x7f0b00e7
			public const int abc_action_menu_overflow_description = 2131427559;
			
			// aapt resource value: 0x7f0b00e8
			public const int abc_action_mode_done = 2131427560;
			
			// aapt resource value: 0x7f0b00e9
			public const int abc_activity_chooser_view_see_all = 2131427561;
			
			// aapt resource value: 0x7f0b00ea
			public const int abc_activitychooserview_choose_application = 2131427562;
			
			// aapt resource value: 0x7f0b00eb
			public const int abc_capital_off = 2131427563;
			
			// aapt resource value: 0x7f0b00ec
			public const int abc_capital_on = 2131427564;
			
			// aapt resource value: 0x7f0b00ed
			public const int abc_font_family_body_1_material = 2131427565;
			
			// aapt resource value: 0x7f0b00ee
			public const int abc_font_family_body_2_material = 2131427566;
			
			// aapt resource value: 0x7f0b00ef
			public const int abc_font_family_button_material = 2131427567;
			
			// aapt resource value: 0x7f0b00f0
			public const int abc_font_family_caption_material = 2131427568;
			
			// aapt resource value: 0x7f0b00f1
			public const int abc_font_family_display_1_material = 2131427569;
			
			// aapt resource value: 0x7f0b00f2
			public const int abc_font_family_display_2_material = 2131427570;
			
			// aapt resource value: 0x7f0b00f3
			public const int abc_font_family_display_3_material = 2131427571;
			
			// aapt resource value: 0x7f0b00f4
			public const int abc_font_family_display_4_material = 2131427572;
			
			// aapt resource value: 0x7f0b00f5
			public const int abc_font_family_headline_material = 2131427573;
			
			// aapt resource value: 0x7f0b00f6
			public const int abc_font_family_menu_material = 2131427574;
			
			// aapt resource value: 0x7f0b00f7
			public const int abc_font_family_subhead_material = 2131427575;
			
			// aapt resource value: 0x7f0b00f8
			public const int abc_font_family_title_material = 2131427576;
			
			// aapt resource value: 0x7f0b00f9
			public const int abc_menu_alt_shortcut_label = 2131427577;
			
			// aapt resource value: 0x7f0b00fa
			public const int abc_menu_ctrl_shortcut_label = 2131427578;
			
			// aapt resource value: 0x7f0b00fb
			public const int abc_menu_delete_shortcut_label = 2131427579;
			
			// aapt resource value: 0x7f0b00fc
			public const int abc_menu_enter_shortcut_label = 2131427580;
			
			// aapt resource value: 0x7f0b00fd
			public const int abc_menu_function_shortcut_label = 2131427581;
			
			// aapt resource value: 0x7f0b00fe
			public const int abc_menu_meta_shortcut_label = 2131427582;
			
			// aapt resource value: 0x7f0b00ff
			public const int abc_menu_shift_shortcut_label = 2131427583;
			
			// aapt resource value: 0x7f0b0100
			public const int abc_menu_space_shortcut_label = 2131427584;
			
			// aapt resource value: 0x7f0b0101
			public const int abc_menu_sym_shortcut_label = 2131427585;
			
			// aapt resource value: 0x7f0b0102
			public const int abc_prepend_shortcut_label = 2131427586;
			
			// aapt resource value: 0x7f0b0103
			public const int abc_search_hint = 2131427587;
			
			// aapt resource value: 0x7f0b0104
			public const int abc_searchview_description_clear = 2131427588;
			
			// aapt resource value: 0x7f0b0105
			public const int abc_searchview_description_query = 2131427589;
			
			// aapt resource value: 0x7f0b0106
			public const int abc_searchview_description_search = 2131427590;
			
			// aapt resource value: 0x7f0b0107
			public const int abc_searchview_description_submit = 2131427591;
			
			// aapt resource value: 0x7f0b0108
			public const int abc_searchview_description_voice = 2131427592;
			
			// aapt resource value: 0x7f0b0109
			public const int abc_shareactionprovider_share_with = 2131427593;
			
			// aapt resource value: 0x7f0b010a
			public const int abc_shareactionprovider_share_with_application = 2131427594;
			
			// aapt resource value: 0x7f0b010b
			public const int abc_toolbar_collapse_description = 2131427595;
			
			// aapt resource value: 0x7f0b010c
			public const int common_google_play_services_enable_button = 2131427596;
			
			// aapt resource value: 0x7f0b010d
			public const int common_google_play_services_enable_text = 2131427597;
			
			// aapt resource value: 0x7f0b010e
			public const int common_google_play_services_enable_title = 2131427598;
			
			// aapt resource value: 0x7f0b010f
			public const int common_google_play_services_install_button = 2131427599;
			
			// aapt resource value: 0x7f0b0110
			public const int common_google_play_services_install_text = 2131427600;
			
			// aapt resource value: 0x7f0b0111
			public const int common_google_play_services_install_title = 2131427601;
			
			// aapt resource value: 0x7f0b0112
			public const int common_google_play_services_notification_channel_name = 2131427602;
			
			// aapt resource value: 0x7f0b0113
			public const int common_google_play_services_notification_ticker = 2131427603;
			
			// aapt resource value: 0x7f0b0114
			public const int common_google_play_services_unknown_issue = 2131427604;
			
			// aapt resource value: 0x7f0b0115
			public const int common_google_play_services_unsupported_text = 2131427605;
			
			// aapt resource value: 0x7f0b0116
			public const int common_google_play_services_update_button = 2131427606;
			
			// aapt resource value: 0x7f0b0117
			public const int common_google_play_services_update_text = 2131427607;
			
			// aapt resource value: 0x7f0b0118
			public const int common_google_play_services_update_title = 2131427608;
			
			// aapt resource value: 0x7f0b0119
			public const int common_google_play_services_updating_text = 2131427609;
			
			// aapt resource value: 0x7f0b011a
			public const int common_google_play_services_wear_update_text = 2131427610;
			
			// aapt resource value: 0x7f0b011b
			public const int common_open_on_phone = 2131427611;
			
			// aapt resource value: 0x7f0b011c
			public const int common_signin_button_text = 2131427612;
			
			// aapt resource value: 0x7f0b011d
			public const int common_signin_button_text_long = 2131427613;
			
			// aapt resource value: 0x7f0b011e
			public const int default_web_client_id = 2131427614;
			
			// aapt resource value: 0x7f0b011f
			public const int fcm_fallback_notification_channel_label = 2131427615;
			
			// aapt resource value: 0x7f0b0120
			public const int firebase_database_url = 2131427616;
			
			// aapt resource value: 0x7f0b0121
			public const int gcm_defaultSenderId = 2131427617;
			
			// aapt resource value: 0x7f0b0122
			public const int google_api_key = 2131427618;
			
			// aapt resource value: 0x7f0b0123
			public const int google_app_id = 2131427619;
			
			// aapt resource value: 0x7f0b0124
			public const int google_crash_reporting_api_key = 2131427620;
			
			// aapt resource value: 0x7f0b0125
			public const int google_storage_bucket = 2131427621;
			
			// aapt resource value: 0x7f0b0126
			public const int mr_button_content_description = 2131427622;
			
			// aapt resource value: 0x7f0b0127
			public const int mr_cast_button_connected = 2131427623;
			
			// aapt resource value: 0x7f0b0128
			public const int mr_cast_button_connecting = 2131427624;
			
			// aapt resource value: 0x7f0b0129
			public const int mr_cast_button_disconnected = 2131427625;
			
			// aapt resource value: 0x7f0b012a
			public const int mr_cast_dialog_title_view_placeholder = 2131427626;
			
			// aapt resource value: 0x7f0b012b
			public const int mr_chooser_searching = 2131427627;
			
			// aapt resource value: 0x7f0b012c
			public const int mr_chooser_title = 2131427628;
			
			// aapt resource value: 0x7f0b012d
			public const int mr_controller_album_art = 2131427629;
			
			// aapt resource value: 0x7f0b012e
			public const int mr_controller_casting_screen = 2131427630;
			
			// aapt resource value: 0x7f0b012f
			public const int mr_controller_close_description = 2131427631;
			
			// aapt resource value: 0x7f0b0130
			public const int mr_controller_collapse_group = 2131427632;
			
			// aapt resource value: 0x7f0b0131
			public const int mr_controller_disconnect = 2131427633;
			
			// aapt resource value: 0x7f0b0132
			public const int mr_controller_expand_group = 2131427634;
			
			// aapt resource value: 0x7f0b0133
			public const int mr_controller_no_info_available = 2131427635;
			
			// aapt resource value: 0x7f0b0134
			public const int mr_controller_no_media_selected = 2131427636;
			
			// aapt resource value: 0x7f0b0135
			public const int mr_controller_pause = 2131427637;
			
			// aapt resource value: 0x7f0b0136
			public const int mr_controller_play = 2131427638;
			
			// aapt resource value: 0x7f0b0137
			public const int mr_controller_stop = 2131427639;
			
			// aapt resource value: 0x7f0b0138
			public const int mr_controller_stop_casting = 2131427640;
			
			// aapt resource value: 0x7f0b0139
			public const int mr_controller_volume_slider = 2131427641;
			
			// aapt resource value: 0x7f0b013a
			public const int mr_dialog_device_header = 2131427642;
			
			// aapt resource value: 0x7f0b013b
			public const int mr_dialog_route_header = 2131427643;
			
			// aapt resource value: 0x7f0b013c
			public const int mr_system_route_name = 2131427644;
			
			// aapt resource value: 0x7f0b013d
			public const int mr_user_route_category_name = 2131427645;
			
			// aapt resource value: 0x7f0b013e
			public const int noti_channel_default = 2131427646;
			
			// aapt resource value: 0x7f0b013f
			public const int project_id = 2131427647;
			
			// aapt resource value: 0x7f0b0140
			public const int search_menu_title = 2131427648;
			
			// aapt resource value: 0x7f0b0141
			public const int status_bar_notification_info_overflow = 2131427649;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
	}
}
#pragma warning restore 1591
