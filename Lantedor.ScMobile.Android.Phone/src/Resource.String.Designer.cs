#pragma warning disable 1591

namespace Lantedor.ScMobile.Android.Phone {
	
	
	/// <summary>
	///  Android resource definition
	/// </summary>
	public partial class Resource {
		
		public class String {
			
			// Used by LogOutMenuItem; added (no aapt value existed for it).
			public const int LabelErrorLoggingOut = 2131034354;
			
			// aapt resource value: 0x7f0a00dc
			public const int AddBookmarkTitle = 2131034332;
			
			// aapt resource value: 0x7f0a00f1
			public const int ApplicationName = 2131034353;
			
			// aapt resource value: 0x7f0a009b
			public const int BetaFeedbackAttachLogQuestion = 2131034267;
			
			// aapt resource value: 0x7f0a009c
			public const int BetaFeedbackEmailSubject = 2131034268;
			
			// aapt resource value: 0x7f0a00ac
			public const int ButtonAllowAlways = 2131034284;
			
			// aapt resource value: 0x7f0a00ab
			public const int ButtonAllowOnce = 2131034283;
			
			// aapt resource value: 0x7f0a0053
			public const int ButtonCancel = 2131034195;
			
			// aapt resource value: 0x7f0a0068
			public const int ButtonClearDevMode = 2131034216;
			
			// aapt resource value: 0x7f0a00d9
			public const int ButtonClose = 2131034329;
			
			// aapt resource value: 0x7f0a005e
			public const int ButtonCreateLayout = 2131034206;
			
			// aapt resource value: 0x7f0a004d
			public const int ButtonDelete = 2131034189;
			
			// aapt resource value: 0x7f0a004f
			public const int ButtonDone = 2131034191;
			
			// aapt resource value: 0x7f0a0079
			public const int ButtonEmailEngLogs = 2131034233;
			
			// aapt resource value: 0x7f0a00e9
			public const int ButtonLayouts = 2131034345;
			
			// aapt resource value: 0x7f0a0051
			public const int ButtonLogin = 2131034193;
			
			// aapt resource value: 0x7f0a0052
			public const int ButtonOk = 2131034194;
			
			// aapt resource value: 0x7f0a004e
			public const int ButtonRename = 2131034190;
			
			// aapt resource value: 0x7f0a0077
			public const int ButtonSave = 2131034231;
			
			// aapt resource value: 0x7f0a005d
			public const int ButtonViewEntity = 2131034205;
			
			// aapt resource value: 0x7f0a0083
			public const int CameraTileConnectionLost = 2131034243;
			
			// aapt resource value: 0x7f0a00a6
			public const int CameraTileInsufficientLivePrivileges = 2131034278;
			
			// aapt resource value: 0x7f0a00a7
			public const int CameraTileInsufficientPlaybackPrivileges = 2131034279;
			
			// aapt resource value: 0x7f0a0084
			public const int CameraTileNoBoundary = 2131034244;
			
			// aapt resource value: 0x7f0a0085
			public const int CameraTileServerError = 2131034245;
			
			// aapt resource value: 0x7f0a00c4
			public const int CameraTileStreamStopped = 2131034308;
			
			// aapt resource value: 0x7f0a0082
			public const int CameraTileUnexpectedError = 2131034242;
			
			// aapt resource value: 0x7f0a009d
			public const int ChooserTitleBetaFeedback = 2131034269;
			
			// aapt resource value: 0x7f0a00a5
			public const int ChooserTitleCrashDumpEmail = 2131034277;
			
			// aapt resource value: 0x7f0a00e0
			public const int ConnectionNameTitle = 2131034336;
			
			// aapt resource value: 0x7f0a00de
			public const int ConnectionRenameTitle = 2131034334;
			
			// aapt resource value: 0x7f0a002e
			public const int CopyrightInfo = 2131034158;
			
			// aapt resource value: 0x7f0a0031
			public const int DrawerTitle = 2131034161;
			
			// aapt resource value: 0x7f0a00ed
			public const int ErrorLowMemory = 2131034349;
			
			// aapt resource value: 0x7f0a0032
			public const int Hello = 2131034162;
			
			// aapt resource value: 0x7f0a0030
			public const int HintCloseDrawer = 2131034160;
			
			// aapt resource value: 0x7f0a002f
			public const int HintOpenDrawer = 2131034159;
			
			// aapt resource value: 0x7f0a0059
			public const int HintPassword = 2131034201;
			
			// aapt resource value: 0x7f0a0055
			public const int HintServer = 2131034197;
			
			// aapt resource value: 0x7f0a0057
			public const int HintUsername = 2131034199;
			
			// aapt resource value: 0x7f0a00dd
			public const int InvalidFriendlyNameErrorMessage = 2131034333;
			
			// aapt resource value: 0x7f0a00b5
			public const int JumpValue15Minutes = 2131034293;
			
			// aapt resource value: 0x7f0a00b2
			public const int JumpValue15Seconds = 2131034290;
			
			// aapt resource value: 0x7f0a00b7
			public const int JumpValue1Hour = 2131034295;
			
			// aapt resource value: 0x7f0a00b3
			public const int JumpValue1Minute = 2131034291;
			
			// aapt resource value: 0x7f0a00b6
			public const int JumpValue30Minutes = 2131034294;
			
			// aapt resource value: 0x7f0a00b4
			public const int JumpValue5Minutes = 2131034292;
			
			// aapt resource value: 0x7f0a00b1
			public const int JumpValue5Seconds = 2131034289;
			
			// aapt resource value: 0x7f0a00b8
			public const int JumpValue6Hours = 2131034296;
			
			// aapt resource value: 0x7f0a003c
			public const int LabelAnonymousUsageFeedback = 2131034172;
			
			// aapt resource value: 0x7f0a008b
			public const int LabelCameraBuffering = 2131034251;
			
			// aapt resource value: 0x7f0a0087
			public const int LabelCameraContactingServer = 2131034247;
			
			// aapt resource value: 0x7f0a008d
			public const int LabelCameraEndReached = 2131034253;
			
			// aapt resource value: 0x7f0a0086
			public const int LabelCameraInitializing = 2131034246;
			
			// aapt resource value: 0x7f0a008c
			public const int LabelCameraNoVideo = 2131034252;
			
			// aapt resource value: 0x7f0a0089
			public const int LabelCameraOffline = 2131034249;
			
			// aapt resource value: 0x7f0a0088
			public const int LabelCameraPleaseWait = 2131034248;
			
			// aapt resource value: 0x7f0a0090
			public const int LabelCameraStreamBlocked = 2131034256;
			
			// aapt resource value: 0x7f0a008a
			public const int LabelCameraStreamStopped = 2131034250;
			
			// aapt resource value: 0x7f0a0064
			public const int LabelCopyright = 2131034212;
			
			// aapt resource value: 0x7f0a00db
			public const int LabelDate = 2131034331;
			
			// aapt resource value: 0x7f0a0067
			public const int LabelDebugOptionsPageTitle = 2131034215;
			
			// aapt resource value: 0x7f0a003d
			public const int LabelDefaultLiveOverview = 2131034173;
			
			// aapt resource value: 0x7f0a0066
			public const int LabelDevMode = 2131034214;
			
			// aapt resource value: 0x7f0a00c2
			public const int LabelDone = 2131034306;
			
			// aapt resource value: 0x7f0a006c
			public const int LabelEmptyArea = 2131034220;
			
			// aapt resource value: 0x7f0a006d
			public const int LabelEmptySavedLayoutsList = 2131034221;
			
			// aapt resource value: 0x7f0a0076
			public const int LabelEngLogs = 2131034230;
			
			// aapt resource value: 0x7f0a0092
			public const int LabelEntityBrowserSearchHint = 2131034258;
			
			// aapt resource value: 0x7f0a00ee
			public const int LabelEntityCount = 2131034350;
			
			// aapt resource value: 0x7f0a009f
			public const int LabelEntityDeletedTitle = 2131034271;
			
			// aapt resource value: 0x7f0a00ef
			public const int LabelEntitySingle = 2131034351;
			
			// aapt resource value: 0x7f0a0060
			public const int LabelErrorPageTitle = 2131034208;
			
			// aapt resource value: 0x7f0a0099
			public const int LabelFeedback = 2131034265;
			
			// aapt resource value: 0x7f0a005b
			public const int LabelHomePageTitle = 2131034203;
			
			// aapt resource value: 0x7f0a008e
			public const int LabelLive = 2131034254;
			
			// aapt resource value: 0x7f0a0050
			public const int LabelLoading = 2131034192;
			
			// aapt resource value: 0x7f0a006b
			public const int LabelLoadingMoreEntities = 2131034219;
			
			// aapt resource value: 0x7f0a0039
			public const int LabelLogOutConfirmationTitle = 2131034169;
			
			// aapt resource value: 0x7f0a0063
			public const int LabelLogOutProgress = 2131034211;
			
			// aapt resource value: 0x7f0a005f
			public const int LabelLogicalViewTitle = 2131034207;
			
			// aapt resource value: 0x7f0a0095
			public const int LabelLogonSecurityDisabledToastMessage = 2131034261;
			
			// aapt resource value: 0x7f0a0096
			public const int LabelLogonSecurityEnabledToastMessage = 2131034262;
			
			// aapt resource value: 0x7f0a00ec
			public const int LabelMainTitle = 2131034348;
			
			// aapt resource value: 0x7f0a003b
			public const int LabelNoButton = 2131034171;
			
			// aapt resource value: 0x7f0a0097
			public const int LabelNoSearchResultsMessage = 2131034263;
			
			// aapt resource value: 0x7f0a0094
			public const int LabelNoSearchToastMessage = 2131034260;
			
			// aapt resource value: 0x7f0a006e
			public const int LabelNowPlaying = 2131034222;
			
			// aapt resource value: 0x7f0a00a1
			public const int LabelOkButton = 2131034273;
			
			// aapt resource value: 0x7f0a009a
			public const int LabelOverview = 2131034266;
			
			// aapt resource value: 0x7f0a0058
			public const int LabelPassword = 2131034200;
			
			// aapt resource value: 0x7f0a008f
			public const int LabelPlayback = 2131034255;
			
			// aapt resource value: 0x7f0a0062
			public const int LabelPleaseWait = 2131034210;
			
			// aapt resource value: 0x7f0a00d1
			public const int LabelPtzPresetFlip = 2131034321;
			
			// aapt resource value: 0x7f0a00d0
			public const int LabelPtzPresetHome = 2131034320;
			
			// aapt resource value: 0x7f0a00cf
			public const int LabelPtzPresetItem = 2131034319;
			
			// aapt resource value: 0x7f0a005a
			public const int LabelRequireSecureCommunications = 2131034202;
			
			// aapt resource value: 0x7f0a009e
			public const int LabelRetrievingEntityProperties = 2131034270;
			
			// aapt resource value: 0x7f0a0093
			public const int LabelSearchToastMessage = 2131034259;
			
			// aapt resource value: 0x7f0a00c3
			public const int LabelSeek = 2131034307;
			
			// aapt resource value: 0x7f0a0054
			public const int LabelServer = 2131034196;
			
			// aapt resource value: 0x7f0a0061
			public const int LabelSettingsPageTitle = 2131034209;
			
			// aapt resource value: 0x7f0a00da
			public const int LabelTime = 2131034330;
			
			// aapt resource value: 0x7f0a00c0
			public const int LabelTimeAm = 2131034304;
			
			// aapt resource value: 0x7f0a00c1
			public const int LabelTimePm = 2131034305;
			
			// aapt resource value: 0x7f0a003e
			public const int LabelUnsupportedScreenResolution = 2131034174;
			
			// aapt resource value: 0x7f0a0056
			public const int LabelUsername = 2131034198;
			
			// aapt resource value: 0x7f0a006a
			public const int LabelVersionTitle = 2131034218;
			
			// aapt resource value: 0x7f0a005c
			public const int LabelWelcomeToSecurityCenter = 2131034204;
			
			// aapt resource value: 0x7f0a003a
			public const int LabelYesButton = 2131034170;
			
			// aapt resource value: 0x7f0a00eb
			public const int LayoutCouldNotBeSaved = 2131034347;
			
			// aapt resource value: 0x7f0a00ea
			public const int LayoutExistsWithSameName = 2131034346;
			
			// aapt resource value: 0x7f0a0042
			public const int LoginStateCancelled = 2131034178;
			
			// aapt resource value: 0x7f0a0046
			public const int LoginStateCannotContactServer = 2131034182;
			
			// aapt resource value: 0x7f0a003f
			public const int LoginStateContactingServer = 2131034175;
			
			// aapt resource value: 0x7f0a0043
			public const int LoginStateInvalidCredentials = 2131034179;
			
			// aapt resource value: 0x7f0a004c
			public const int LoginStateInvalidPort = 2131034188;
			
			// aapt resource value: 0x7f0a0044
			public const int LoginStateInvalidServerAddress = 2131034180;
			
			// aapt resource value: 0x7f0a004b
			public const int LoginStateInvalidServerCertificate = 2131034187;
			
			// aapt resource value: 0x7f0a0045
			public const int LoginStateNetworkNotReachable = 2131034181;
			
			// aapt resource value: 0x7f0a004a
			public const int LoginStateUnknownException = 2131034186;
			
			// aapt resource value: 0x7f0a0040
			public const int LoginStateValidatingCredentials = 2131034176;
			
			// aapt resource value: 0x7f0a0041
			public const int LoginStateValidatingUserInputs = 2131034177;
			
			// aapt resource value: 0x7f0a0037
			public const int MenuAbout = 2131034167;
			
			// aapt resource value: 0x7f0a0098
			public const int MenuBetaFeedback = 2131034264;
			
			// aapt resource value: 0x7f0a0035
			public const int MenuClearAllTiles = 2131034165;
			
			// aapt resource value: 0x7f0a007a
			public const int MenuEmailEngLogs = 2131034234;
			
			// aapt resource value: 0x7f0a0034
			public const int MenuLogOut = 2131034164;
			
			// aapt resource value: 0x7f0a00cd
			public const int MenuPtzPresetFlip = 2131034317;
			
			// aapt resource value: 0x7f0a00cc
			public const int MenuPtzPresetHome = 2131034316;
			
			// aapt resource value: 0x7f0a00cb
			public const int MenuPtzPresetItem = 2131034315;
			
			// aapt resource value: 0x7f0a00ce
			public const int MenuPtzPresetTitle = 2131034318;
			
			// aapt resource value: 0x7f0a0078
			public const int MenuSaveEngLogs = 2131034232;
			
			// aapt resource value: 0x7f0a0036
			public const int MenuSaveLayout = 2131034166;
			
			// aapt resource value: 0x7f0a0091
			public const int MenuSearch = 2131034257;
			
			// aapt resource value: 0x7f0a0033
			public const int MenuSettings = 2131034163;
			
			// aapt resource value: 0x7f0a00ae
			public const int MessageCertificateHasChanged = 2131034286;
			
			// aapt resource value: 0x7f0a00aa
			public const int MessageConfirmSelfSignedCertificate = 2131034282;
			
			// aapt resource value: 0x7f0a0075
			public const int MessageEntityBrowserRetry = 2131034229;
			
			// aapt resource value: 0x7f0a00a0
			public const int MessageError = 2131034272;
			
			// aapt resource value: 0x7f0a00d7
			public const int MessageErrorAddBookmark = 2131034327;
			
			// aapt resource value: 0x7f0a00d8
			public const int MessageInputAddBookmark = 2131034328;
			
			// aapt resource value: 0x7f0a00e5
			public const int MessageInputSaveLayout = 2131034341;
			
			// aapt resource value: 0x7f0a0038
			public const int MessageLogOutConfirmation = 2131034168;
			
			// aapt resource value: 0x7f0a00bf
			public const int MessageMissingRecordingSkippedToClosest = 2131034303;
			
			// aapt resource value: 0x7f0a00d6
			public const int MessageNoRecordingAvailable = 2131034326;
			
			// aapt resource value: 0x7f0a00d5
			public const int MessagePlaybackSequenceQueryError = 2131034325;
			
			// aapt resource value: 0x7f0a00c5
			public const int MessagePtzCenterAndClickNotSupported = 2131034309;
			
			// aapt resource value: 0x7f0a00c7
			public const int MessagePtzCommandExecutionFailed = 2131034311;
			
			// aapt resource value: 0x7f0a00c6
			public const int MessagePtzCommandFailed = 2131034310;
			
			// aapt resource value: 0x7f0a00d3
			public const int MessagePtzGesturesInsufficientPrivileges = 2131034323;
			
			// aapt resource value: 0x7f0a00d2
			public const int MessagePtzInsufficientPrivileges = 2131034322;
			
			// aapt resource value: 0x7f0a00d4
			public const int MessagePtzPresetsInsufficientPrivileges = 2131034324;
			
			// aapt resource value: 0x7f0a00b0
			public const int MessageRejectedCertificate = 2131034288;
			
			// aapt resource value: 0x7f0a0047
			public const int MessageRemoveForceSslConnection = 2131034183;
			
			// aapt resource value: 0x7f0a00e2
			public const int MessageSnapshotFailure = 2131034338;
			
			// aapt resource value: 0x7f0a00e4
			public const int MessageSnapshotImpossible = 2131034340;
			
			// aapt resource value: 0x7f0a00e3
			public const int MessageSnapshotStorageAccessDenied = 2131034339;
			
			// aapt resource value: 0x7f0a00e1
			public const int MessageSnapshotSuccess = 2131034337;
			
			// aapt resource value: 0x7f0a00c8
			public const int PtzPanTiltIndicator = 2131034312;
			
			// aapt resource value: 0x7f0a00c9
			public const int PtzZoomInIndicator = 2131034313;
			
			// aapt resource value: 0x7f0a00ca
			public const int PtzZoomOutIndicator = 2131034314;
			
			// aapt resource value: 0x7f0a00a3
			public const int QuestionSendCrashDump = 2131034275;
			
			// aapt resource value: 0x7f0a00e6
			public const int RenameLayoutTitle = 2131034342;
			
			// aapt resource value: 0x7f0a0071
			public const int RestFailureCancelled = 2131034225;
			
			// aapt resource value: 0x7f0a0070
			public const int RestFailureCannotContactServer = 2131034224;
			
			// aapt resource value: 0x7f0a0074
			public const int RestFailureInvalidServerCertificate = 2131034228;
			
			// aapt resource value: 0x7f0a0072
			public const int RestFailureNetworkNotReachable = 2131034226;
			
			// aapt resource value: 0x7f0a006f
			public const int RestFailureUnauthorized = 2131034223;
			
			// aapt resource value: 0x7f0a0073
			public const int RestFailureUnexpectedError = 2131034227;
			
			// aapt resource value: 0x7f0a00e8
			public const int SaveLayoutLabel = 2131034344;
			
			// aapt resource value: 0x7f0a00e7
			public const int SaveLayoutTitle = 2131034343;
			
			// aapt resource value: 0x7f0a00a4
			public const int SendCrashDumpEmailSubject = 2131034276;
			
			// aapt resource value: 0x7f0a00df
			public const int ServerAddressTitle = 2131034335;
			
			// aapt resource value: 0x7f0a002d
			public const int SplashScreenFooter = 2131034157;
			
			// aapt resource value: 0x7f0a007e
			public const int SubjectEngLogsEmail = 2131034238;
			
			// aapt resource value: 0x7f0a00f0
			public const int TimezoneCalculationsError = 2131034352;
			
			// aapt resource value: 0x7f0a0069
			public const int TitleAbout = 2131034217;
			
			// aapt resource value: 0x7f0a00ad
			public const int TitleCertificateHasChanged = 2131034285;
			
			// aapt resource value: 0x7f0a007f
			public const int TitleChooseEngLogsEmail = 2131034239;
			
			// aapt resource value: 0x7f0a00a9
			public const int TitleConfirmConnection = 2131034281;
			
			// aapt resource value: 0x7f0a00af
			public const int TitleRejectedCertificate = 2131034287;
			
			// aapt resource value: 0x7f0a00a8
			public const int TitleSelfSignedCertificate = 2131034280;
			
			// aapt resource value: 0x7f0a00a2
			public const int TitleTutorial = 2131034274;
			
			// aapt resource value: 0x7f0a0065
			public const int ToastDevModeOn = 2131034213;
			
			// aapt resource value: 0x7f0a0080
			public const int ToastErrorEmailEngLogs = 2131034240;
			
			// aapt resource value: 0x7f0a0081
			public const int ToastErrorPermissionDeny = 2131034241;
			
			// aapt resource value: 0x7f0a007b
			public const int ToastErrorSavingEngLogs = 2131034235;
			
			// aapt resource value: 0x7f0a007d
			public const int ToastSuccessNoEngLogs = 2131034237;
			
			// aapt resource value: 0x7f0a007c
			public const int ToastSuccessSavingEngLogs = 2131034236;
			
			// aapt resource value: 0x7f0a00bd
			public const int UnitOfMeasureTimeHour = 2131034301;
			
			// aapt resource value: 0x7f0a00be
			public const int UnitOfMeasureTimeHours = 2131034302;
			
			// aapt resource value: 0x7f0a00bb
			public const int UnitOfMeasureTimeMinute = 2131034299;
			
			// aapt resource value: 0x7f0a00bc
			public const int UnitOfMeasureTimeMinutes = 2131034300;
			
			// aapt resource value: 0x7f0a00b9
			public const int UnitOfMeasureTimeSecond = 2131034297;
			
			// aapt resource value: 0x7f0a00ba
			public const int UnitOfMeasureTimeSeconds = 2131034298;
			
			// aapt resource value: 0x7f0a0048
			public const int UnsupportedServerVersion = 2131034184;
			
			// aapt resource value: 0x7f0a0049
			public const int UnsupportedUnknownServerVersion = 2131034185;
			
			// aapt resource value: 0x7f0a0007
			public const int abc_action_bar_home_description = 2131034119;
			
			// aapt resource value: 0x7f0a0008
			public const int abc_action_bar_up_description = 2131034120;
			
			// aapt resource value: 0x7f0a0009
			public const int abc_action_menu_overflow_description = 2131034121;
			
			// aapt resource value: 0x7f0a0006
			public const int abc_action_mode_done = 2131034118;
			
			// aapt resource value: 0x7f0a0010
			public const int abc_activity_chooser_view_see_all = 2131034128;
			
			// aapt resource value: 0x7f0a000f
			public const int abc_activitychooserview_choose_application = 2131034127;
			
			// aapt resource value: 0x7f0a000c
			public const int abc_searchview_description_clear = 2131034124;
			
			// aapt resource value: 0x7f0a000b
			public const int abc_searchview_description_query = 2131034123;
			
			// aapt resource value: 0x7f0a000a
			public const int abc_searchview_description_search = 2131034122;
			
			// aapt resource value: 0x7f0a000d
			public const int abc_searchview_description_submit = 2131034125;
			
			// aapt resource value: 0x7f0a000e
			public const int abc_searchview_description_voice = 2131034126;
			
			// aapt resource value: 0x7f0a0012
			public const int abc_shareactionprovider_share_with = 2131034130;
			
			// aapt resource value: 0x7f0a0011
			public const int abc_shareactionprovider_share_with_application = 2131034129;
			
			// aapt resource value: 0x7f0a001e
			public const int common_google_play_services_enable_button = 2131034142;
			
			// aapt resource value: 0x7f0a001d
			public const int common_google_play_services_enable_text = 2131034141;
			
			// aapt resource value: 0x7f0a001c
			public const int common_google_play_services_enable_title = 2131034140;
			
			// aapt resource value: 0x7f0a0017
			public const int common_google_play_services_error_notification_requested_by_msg = 2131034135;
			
			// aapt resource value: 0x7f0a001b
			public const int common_google_play_services_install_button = 2131034139;
			
			// aapt resource value: 0x7f0a0019
			public const int common_google_play_services_install_text_phone = 2131034137;
			
			// aapt resource value: 0x7f0a001a
			public const int common_google_play_services_install_text_tablet = 2131034138;
			
			// aapt resource value: 0x7f0a0018
			public const int common_google_play_services_install_title = 2131034136;
			
			// aapt resource value: 0x7f0a0024
			public const int common_google_play_services_invalid_account_text = 2131034148;
			
			// aapt resource value: 0x7f0a0023
			public const int common_google_play_services_invalid_account_title = 2131034147;
			
			// aapt resource value: 0x7f0a0016
			public const int common_google_play_services_needs_enabling_title = 2131034134;
			
			// aapt resource value: 0x7f0a0022
			public const int common_google_play_services_network_error_text = 2131034146;
			
			// aapt resource value: 0x7f0a0021
			public const int common_google_play_services_network_error_title = 2131034145;
			
			// aapt resource value: 0x7f0a0014
			public const int common_google_play_services_notification_needs_installation_title = 2131034132;
			
			// aapt resource value: 0x7f0a0015
			public const int common_google_play_services_notification_needs_update_title = 2131034133;
			
			// aapt resource value: 0x7f0a0013
			public const int common_google_play_services_notification_ticker = 2131034131;
			
			// aapt resource value: 0x7f0a0025
			public const int common_google_play_services_unknown_issue = 2131034149;
			
			// aapt resource value: 0x7f0a0028
			public const int common_google_play_services_unsupported_date_text = 2131034152;
			
			// aapt resource value: 0x7f0a0027
			public const int common_google_play_services_unsupported_text = 2131034151;
			
			// aapt resource value: 0x7f0a0026
			public const int common_google_play_services_unsupported_title = 2131034150;
			
			// aapt resource value: 0x7f0a0029
			public const int common_google_play_services_update_button = 2131034153;
			
			// aapt resource value: 0x7f0a0020
			public const int common_google_play_services_update_text = 2131034144;
			
			// aapt resource value: 0x7f0a001f
			public const int common_google_play_services_update_title = 2131034143;
			
			// aapt resource value: 0x7f0a002a
			public const int common_signin_button_text = 2131034154;
			
			// aapt resource value: 0x7f0a002b
			public const int common_signin_button_text_long = 2131034155;
			
			// aapt resource value: 0x7f0a0002
			public const int mr_media_route_button_content_description = 2131034114;
			
			// aapt resource value: 0x7f0a0004
			public const int mr_media_route_chooser_searching = 2131034116;
			
			// aapt resource value: 0x7f0a0003
			public const int mr_media_route_chooser_title = 2131034115;
			
			// aapt resource value: 0x7f0a0005
			public const int mr_media_route_controller_disconnect = 2131034117;
			
			// aapt resource value: 0x7f0a0000
			public const int mr_system_route_name = 2131034112;
			
			// aapt resource value: 0x7f0a0001
			public const int mr_user_route_category_name = 2131034113;
			
			// aapt resource value: 0x7f0a002c
			public const int wallet_buy_button_place_holder = 2131034156;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
