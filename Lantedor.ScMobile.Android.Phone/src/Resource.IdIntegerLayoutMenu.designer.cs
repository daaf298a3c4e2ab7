#pragma warning disable 1591

namespace Lantedor.ScMobile.Android.Phone {
	
	
	public partial class Resource {
		
		public partial class Id {
			// aapt resource value: 0x7f0b008e
			public const int AboutLogo = 2131427470;
			
			// aapt resource value: 0x7f0b008f
			public const int AboutTitle = 2131427471;
			
			// aapt resource value: 0x7f0b00fe
			public const int AddBookmarkButton = 2131427582;
			
			// aapt resource value: 0x7f0b00b4
			public const int AddBookmarkButtonContent = 2131427508;
			
			// aapt resource value: 0x7f0b00fd
			public const int AddBookmarkButtonWrapper = 2131427581;
			
			// aapt resource value: 0x7f0b00b5
			public const int AddBookmarkCancelButton = 2131427509;
			
			// aapt resource value: 0x7f0b00ae
			public const int AddBookmarkCloseButton = 2131427502;
			
			// aapt resource value: 0x7f0b00b6
			public const int AddBookmarkConfirmButton = 2131427510;
			
			// aapt resource value: 0x7f0b009e
			public const int AddBookmarkContent = 2131427486;
			
			// aapt resource value: 0x7f0b00a3
			public const int AddBookmarkDate = 2131427491;
			
			// aapt resource value: 0x7f0b00a2
			public const int AddBookmarkDateContent = 2131427490;
			
			// aapt resource value: 0x7f0b00a4
			public const int AddBookmarkDateText = 2131427492;
			
			// aapt resource value: 0x7f0b00a1
			public const int AddBookmarkDateTimeContent = 2131427489;
			
			// aapt resource value: 0x7f0b00b2
			public const int AddBookmarkErrorButtonContent = 2131427506;
			
			// aapt resource value: 0x7f0b00af
			public const int AddBookmarkErrorContent = 2131427503;
			
			// aapt resource value: 0x7f0b00b1
			public const int AddBookmarkErrorText = 2131427505;
			
			// aapt resource value: 0x7f0b00b0
			public const int AddBookmarkErrorTextContent = 2131427504;
			
			// aapt resource value: 0x7f0b00a9
			public const int AddBookmarkInput = 2131427497;
			
			// aapt resource value: 0x7f0b00a8
			public const int AddBookmarkMessageContent = 2131427496;
			
			// aapt resource value: 0x7f0b00b3
			public const int AddBookmarkOKButton = 2131427507;
			
			// aapt resource value: 0x7f0b00ad
			public const int AddBookmarkPleaseWaitButtonContent = 2131427501;
			
			// aapt resource value: 0x7f0b00aa
			public const int AddBookmarkPleaseWaitContent = 2131427498;
			
			// aapt resource value: 0x7f0b00ac
			public const int AddBookmarkPleaseWaitText = 2131427500;
			
			// aapt resource value: 0x7f0b00ab
			public const int AddBookmarkPleaseWaitTextContent = 2131427499;
			
			// aapt resource value: 0x7f0b009c
			public const int AddBookmarkRootLayout = 2131427484;
			
			// aapt resource value: 0x7f0b009d
			public const int AddBookmarkScrollableContent = 2131427485;
			
			// aapt resource value: 0x7f0b00a0
			public const int AddBookmarkText = 2131427488;
			
			// aapt resource value: 0x7f0b00a6
			public const int AddBookmarkTime = 2131427494;
			
			// aapt resource value: 0x7f0b00a5
			public const int AddBookmarkTimeContent = 2131427493;
			
			// aapt resource value: 0x7f0b00a7
			public const int AddBookmarkTimeText = 2131427495;
			
			// aapt resource value: 0x7f0b009f
			public const int AddBookmarkTitleContent = 2131427487;
			
			// aapt resource value: 0x7f0b017e
			public const int AmPmPicker = 2131427710;
			
			// aapt resource value: 0x7f0b0107
			public const int BigPlayButton = 2131427591;
			
			// aapt resource value: 0x7f0b011c
			public const int BigPlayButtonLayout = 2131427612;
			
			// aapt resource value: 0x7f0b00be
			public const int ButtonCancel = 2131427518;
			
			// aapt resource value: 0x7f0b00bf
			public const int ButtonOk = 2131427519;
			
			// aapt resource value: 0x7f0b00eb
			public const int CameraLiveOverviewContent = 2131427563;
			
			// aapt resource value: 0x7f0b0103
			public const int CameraNameTextView = 2131427587;
			
			// aapt resource value: 0x7f0b00f2
			public const int CameraOverviewErrorLayout = 2131427570;
			
			// aapt resource value: 0x7f0b00f3
			public const int CameraOverviewErrorMessage = 2131427571;
			
			// aapt resource value: 0x7f0b00f4
			public const int CameraTileContent = 2131427572;
			
			// aapt resource value: 0x7f0b010b
			public const int CameraTileErrorLayout = 2131427595;
			
			// aapt resource value: 0x7f0b010c
			public const int CameraTileErrorMessage = 2131427596;
			
			// aapt resource value: 0x7f0b00ed
			public const int CameraTileMessageLayout = 2131427565;
			
			// aapt resource value: 0x7f0b0138
			public const int CancelButton = 2131427640;
			
			// aapt resource value: 0x7f0b0180
			public const int CancelDigitalZoomButton = 2131427712;
			
			// aapt resource value: 0x7f0b00c2
			public const int ClearDevButton = 2131427522;
			
			// aapt resource value: 0x7f0b0114
			public const int ClearTileButton = 2131427604;
			
			// aapt resource value: 0x7f0b0113
			public const int ClearTileButtonWrapper = 2131427603;
			
			// aapt resource value: 0x7f0b009a
			public const int ContentFrame = 2131427482;
			
			// aapt resource value: 0x7f0b0097
			public const int Copyright = 2131427479;
			
			// aapt resource value: 0x7f0b0140
			public const int DatePicker = 2131427648;
			
			// aapt resource value: 0x7f0b0093
			public const int DebugModeCancel = 2131427475;
			
			// aapt resource value: 0x7f0b0123
			public const int DebugModeImage = 2131427619;
			
			// aapt resource value: 0x7f0b0124
			public const int DebugModeLabel = 2131427620;
			
			// aapt resource value: 0x7f0b0092
			public const int DebugModeLayout = 2131427474;
			
			// aapt resource value: 0x7f0b0094
			public const int DebugModeOk = 2131427476;
			
			// aapt resource value: 0x7f0b0095
			public const int DebugPasswordEditText = 2131427477;
			
			// aapt resource value: 0x7f0b0178
			public const int DefaultOverviewDetails = 2131427704;
			
			// aapt resource value: 0x7f0b0177
			public const int DefaultOverviewTitle = 2131427703;
			
			// aapt resource value: 0x7f0b00bb
			public const int DeleteButton = 2131427515;
			
			// aapt resource value: 0x7f0b0100
			public const int DigitalZoomButton = 2131427584;
			
			// aapt resource value: 0x7f0b00c6
			public const int DigitalZoomLayout = 2131427526;
			
			// aapt resource value: 0x7f0b00c5
			public const int DoTheCrashThing = 2131427525;
			
			// aapt resource value: 0x7f0b0148
			public const int DoneButton = 2131427656;
			
			// aapt resource value: 0x7f0b00c9
			public const int DrawerCounter = 2131427529;
			
			// aapt resource value: 0x7f0b00c7
			public const int DrawerItemIcon = 2131427527;
			
			// aapt resource value: 0x7f0b00c8
			public const int DrawerItemTitle = 2131427528;
			
			// aapt resource value: 0x7f0b0099
			public const int DrawerLayout = 2131427481;
			
			// aapt resource value: 0x7f0b00c1
			public const int EmailEngLogsButton = 2131427521;
			
			// aapt resource value: 0x7f0b00d6
			public const int EmptyListLayout = 2131427542;
			
			// aapt resource value: 0x7f0b00d7
			public const int EmptyListMessage = 2131427543;
			
			// aapt resource value: 0x7f0b00d8
			public const int EmptyListTextView = 2131427544;
			
			// aapt resource value: 0x7f0b011e
			public const int EntityAndSavedLayoutsBrowser = 2131427614;
			
			// aapt resource value: 0x7f0b00ca
			public const int EntityAndSavedLayoutsBrowserWrapper = 2131427530;
			
			// aapt resource value: 0x7f0b00cd
			public const int EntityAndSavedLayoutsSwitcherWrapper = 2131427533;
			
			// aapt resource value: 0x7f0b00ce
			public const int EntityBrowserButton = 2131427534;
			
			// aapt resource value: 0x7f0b00cf
			public const int EntityBrowserButtonIcon = 2131427535;
			
			// aapt resource value: 0x7f0b00d0
			public const int EntityBrowserButtonText = 2131427536;
			
			// aapt resource value: 0x7f0b00cc
			public const int EntityBrowserFragmentContainer = 2131427532;
			
			// aapt resource value: 0x7f0b00e0
			public const int EntityBrowserImageAndText = 2131427552;
			
			// aapt resource value: 0x7f0b00df
			public const int EntityBrowserItemLayout = 2131427551;
			
			// aapt resource value: 0x7f0b00d4
			public const int EntityBrowserLayout = 2131427540;
			
			// aapt resource value: 0x7f0b00da
			public const int EntityBrowserProgressImage = 2131427546;
			
			// aapt resource value: 0x7f0b00d5
			public const int EntityBrowserRefresher = 2131427541;
			
			// aapt resource value: 0x7f0b00e2
			public const int EntityImage = 2131427554;
			
			// aapt resource value: 0x7f0b00e1
			public const int EntityImageLayout = 2131427553;
			
			// aapt resource value: 0x7f0b0170
			public const int EntityNumberText = 2131427696;
			
			// aapt resource value: 0x7f0b00e5
			public const int EntitySelected = 2131427557;
			
			// aapt resource value: 0x7f0b0102
			public const int EntitySyncImage = 2131427586;
			
			// aapt resource value: 0x7f0b00e4
			public const int EntityText = 2131427556;
			
			// aapt resource value: 0x7f0b00dd
			public const int ErrorImage = 2131427549;
			
			// aapt resource value: 0x7f0b00dc
			public const int ErrorLayout = 2131427548;
			
			// aapt resource value: 0x7f0b00de
			public const int ErrorText = 2131427550;
			
			// aapt resource value: 0x7f0b00e8
			public const int ErrorTextView = 2131427560;
			
			// aapt resource value: 0x7f0b0119
			public const int ExpandButton = 2131427609;
			
			// aapt resource value: 0x7f0b0128
			public const int ExpandServerButton = 2131427624;
			
			// aapt resource value: 0x7f0b0174
			public const int FeedbackDetails = 2131427700;
			
			// aapt resource value: 0x7f0b0173
			public const int FeedbackTitle = 2131427699;
			
			// aapt resource value: 0x7f0b0181
			public const int FilterValue = 2131427713;
			
			// aapt resource value: 0x7f0b0105
			public const int FrameResolution = 2131427589;
			
			// aapt resource value: 0x7f0b00bd
			public const int FriendlyName = 2131427517;
			
			// aapt resource value: 0x7f0b00e9
			public const int FullScreenLayout = 2131427561;
			
			// aapt resource value: 0x7f0b0179
			public const int LantedorLogo = 2131427705;
			
			// aapt resource value: 0x7f0b0153
			public const int GoToLiveButton = 2131427667;
			
			// aapt resource value: 0x7f0b0121
			public const int HorizontalCenterLayout = 2131427617;
			
			// aapt resource value: 0x7f0b017b
			public const int HourPicker = 2131427707;
			
			// aapt resource value: 0x7f0b0175
			public const int LayoutDefaultOverview = 2131427701;
			
			// aapt resource value: 0x7f0b0171
			public const int LayoutUsageFeedback = 2131427697;
			
			// aapt resource value: 0x7f0b009b
			public const int LeftDrawer = 2131427483;
			
			// aapt resource value: 0x7f0b00b9
			public const int ListItemControls = 2131427513;
			
			// aapt resource value: 0x7f0b00b7
			public const int ListItemLayout = 2131427511;
			
			// aapt resource value: 0x7f0b00b8
			public const int ListItemText = 2131427512;
			
			// aapt resource value: 0x7f0b0169
			public const int ListOfLayoutsSpinner = 2131427689;
			
			// aapt resource value: 0x7f0b00ea
			public const int LiveLayout = 2131427562;
			
			// aapt resource value: 0x7f0b014a
			public const int LiveOverviewButtonWrapper = 2131427658;
			
			// aapt resource value: 0x7f0b014c
			public const int LiveOverviewScreen = 2131427660;
			
			// aapt resource value: 0x7f0b014b
			public const int LiveTileOverviewButton = 2131427659;
			
			// aapt resource value: 0x7f0b00d9
			public const int LoadingLayout = 2131427545;
			
			// aapt resource value: 0x7f0b00db
			public const int LoadingText = 2131427547;
			
			// aapt resource value: 0x7f0b011f
			public const int LogicalViewMonitoringLayout = 2131427615;
			
			// aapt resource value: 0x7f0b0137
			public const int LoginButton = 2131427639;
			
			// aapt resource value: 0x7f0b0134
			public const int LoginError = 2131427636;
			
			// aapt resource value: 0x7f0b0135
			public const int LoginErrorImage = 2131427637;
			
			// aapt resource value: 0x7f0b0136
			public const int LoginErrorText = 2131427638;
			
			// aapt resource value: 0x7f0b0132
			public const int LoginProgressImage = 2131427634;
			
			// aapt resource value: 0x7f0b0131
			public const int LoginProgressStatus = 2131427633;
			
			// aapt resource value: 0x7f0b0133
			public const int LoginProgressText = 2131427635;
			
			// aapt resource value: 0x7f0b0139
			public const int MainRootLayout = 2131427641;
			
			// aapt resource value: 0x7f0b017c
			public const int MinutePicker = 2131427708;
			
			// aapt resource value: 0x7f0b013a
			public const int MonitoringLayout = 2131427642;
			
			// aapt resource value: 0x7f0b0156
			public const int OldPlaybackTimeline = 2131427670;
			
			// aapt resource value: 0x7f0b00f0
			public const int OverviewProgressImage = 2131427568;
			
			// aapt resource value: 0x7f0b00ef
			public const int OverviewProgressMessageLayout = 2131427567;
			
			// aapt resource value: 0x7f0b00f1
			public const int OverviewProgressMessageTextView = 2131427569;
			
			// aapt resource value: 0x7f0b012f
			public const int PasswordEditText = 2131427631;
			
			// aapt resource value: 0x7f0b012e
			public const int PasswordImage = 2131427630;
			
			// aapt resource value: 0x7f0b012d
			public const int PasswordRow = 2131427629;
			
			// aapt resource value: 0x7f0b014f
			public const int PauseButton = 2131427663;
			
			// aapt resource value: 0x7f0b014e
			public const int PlayPauseInPlayback = 2131427662;
			
			// aapt resource value: 0x7f0b0117
			public const int PlaybackJumpBack = 2131427607;
			
			// aapt resource value: 0x7f0b0116
			public const int PlaybackJumpBackSlider = 2131427606;
			
			// aapt resource value: 0x7f0b0151
			public const int PlaybackJumpForward = 2131427665;
			
			// aapt resource value: 0x7f0b014d
			public const int PlaybackJumpForwardSlider = 2131427661;
			
			// aapt resource value: 0x7f0b0149
			public const int PlaybackLayout = 2131427657;
			
			// aapt resource value: 0x7f0b0118
			public const int PlaybackSeek = 2131427608;
			
			// aapt resource value: 0x7f0b0155
			public const int PlaybackTimeline = 2131427669;
			
			// aapt resource value: 0x7f0b0154
			public const int PlaybackTimestamp = 2131427668;
			
			// aapt resource value: 0x7f0b00e6
			public const int PlayerModeTextView = 2131427558;
			
			// aapt resource value: 0x7f0b0108
			public const int ProgressMessageLayout = 2131427592;
			
			// aapt resource value: 0x7f0b010a
			public const int ProgressMessageTextView = 2131427594;
			
			// aapt resource value: 0x7f0b0110
			public const int PtzCommandProgressImage = 2131427600;
			
			// aapt resource value: 0x7f0b010e
			public const int PtzGesturesDrawableSurface = 2131427598;
			
			// aapt resource value: 0x7f0b0157
			public const int PtzModeLayout = 2131427671;
			
			// aapt resource value: 0x7f0b00fa
			public const int PtzPresetButtonExpandImage = 2131427578;
			
			// aapt resource value: 0x7f0b00f8
			public const int PtzPresetButtonLayout = 2131427576;
			
			// aapt resource value: 0x7f0b00f9
			public const int PtzPresetButtonTitle = 2131427577;
			
			// aapt resource value: 0x7f0b00fb
			public const int PtzPresetSpinner = 2131427579;
			
			// aapt resource value: 0x7f0b010d
			public const int PtzSelectorPointer = 2131427597;
			
			// aapt resource value: 0x7f0b010f
			public const int PtzSpeedTextView = 2131427599;
			
			// aapt resource value: 0x7f0b00ba
			public const int RenameButton = 2131427514;
			
			// aapt resource value: 0x7f0b015f
			public const int RenameLayoutButtonContent = 2131427679;
			
			// aapt resource value: 0x7f0b0160
			public const int RenameLayoutCancelButton = 2131427680;
			
			// aapt resource value: 0x7f0b0161
			public const int RenameLayoutConfirmButton = 2131427681;
			
			// aapt resource value: 0x7f0b015a
			public const int RenameLayoutContent = 2131427674;
			
			// aapt resource value: 0x7f0b015e
			public const int RenameLayoutInput = 2131427678;
			
			// aapt resource value: 0x7f0b015d
			public const int RenameLayoutMessageContent = 2131427677;
			
			// aapt resource value: 0x7f0b0158
			public const int RenameLayoutRootLayout = 2131427672;
			
			// aapt resource value: 0x7f0b0159
			public const int RenameLayoutScrollableContent = 2131427673;
			
			// aapt resource value: 0x7f0b015c
			public const int RenameLayoutText = 2131427676;
			
			// aapt resource value: 0x7f0b015b
			public const int RenameLayoutTitleContent = 2131427675;
			
			// aapt resource value: 0x7f0b00ee
			public const int ResumeButton = 2131427566;
			
			// aapt resource value: 0x7f0b0150
			public const int ResumeFromPauseButton = 2131427664;
			
			// aapt resource value: 0x7f0b00e7
			public const int RootLayout = 2131427559;
			
			// aapt resource value: 0x7f0b00c0
			public const int SaveEngLogsButton = 2131427520;
			
			// aapt resource value: 0x7f0b016a
			public const int SaveLayoutButtonContent = 2131427690;
			
			// aapt resource value: 0x7f0b016b
			public const int SaveLayoutCancelButton = 2131427691;
			
			// aapt resource value: 0x7f0b016c
			public const int SaveLayoutConfirmButton = 2131427692;
			
			// aapt resource value: 0x7f0b0164
			public const int SaveLayoutContent = 2131427684;
			
			// aapt resource value: 0x7f0b0168
			public const int SaveLayoutInput = 2131427688;
			
			// aapt resource value: 0x7f0b0167
			public const int SaveLayoutMessageContent = 2131427687;
			
			// aapt resource value: 0x7f0b0162
			public const int SaveLayoutRootLayout = 2131427682;
			
			// aapt resource value: 0x7f0b0163
			public const int SaveLayoutScrollableContent = 2131427683;
			
			// aapt resource value: 0x7f0b0166
			public const int SaveLayoutText = 2131427686;
			
			// aapt resource value: 0x7f0b0165
			public const int SaveLayoutTitleContent = 2131427685;
			
			// aapt resource value: 0x7f0b00d1
			public const int SavedLayoutsBrowserButton = 2131427537;
			
			// aapt resource value: 0x7f0b00d2
			public const int SavedLayoutsBrowserButtonIcon = 2131427538;
			
			// aapt resource value: 0x7f0b00d3
			public const int SavedLayoutsBrowserButtonText = 2131427539;
			
			// aapt resource value: 0x7f0b00cb
			public const int SavedLayoutsBrowserFragmentContainer = 2131427531;
			
			// aapt resource value: 0x7f0b016f
			public const int SavedLayoutsBrowserImageAndText = 2131427695;
			
			// aapt resource value: 0x7f0b016e
			public const int SavedLayoutsBrowserItemLayout = 2131427694;
			
			// aapt resource value: 0x7f0b016d
			public const int SavedLayoutsBrowserLayout = 2131427693;
			
			// aapt resource value: 0x7f0b0182
			public const int SearchMenuItem = 2131427714;
			
			// aapt resource value: 0x7f0b017d
			public const int SecondPicker = 2131427709;
			
			// aapt resource value: 0x7f0b0147
			public const int SeekButton = 2131427655;
			
			// aapt resource value: 0x7f0b0098
			public const int SendLogs = 2131427480;
			
			// aapt resource value: 0x7f0b00bc
			public const int Server = 2131427516;
			
			// aapt resource value: 0x7f0b0127
			public const int ServerEditControl = 2131427623;
			
			// aapt resource value: 0x7f0b0129
			public const int ServerEditText = 2131427625;
			
			// aapt resource value: 0x7f0b0126
			public const int ServerImage = 2131427622;
			
			// aapt resource value: 0x7f0b0125
			public const int ServerRow = 2131427621;
			
			// aapt resource value: 0x7f0b011a
			public const int ShrinkButton = 2131427610;
			
			// aapt resource value: 0x7f0b011d
			public const int SlidingPanel = 2131427613;
			
			// aapt resource value: 0x7f0b00ff
			public const int SnapshotButton = 2131427583;
			
			// aapt resource value: 0x7f0b0112
			public const int SnapshotButtonWrapper = 2131427602;
			
			// aapt resource value: 0x7f0b017a
			public const int SplashScreenFooter = 2131427706;
			
			// aapt resource value: 0x7f0b0111
			public const int StartPtzModeButton = 2131427601;
			
			// aapt resource value: 0x7f0b0130
			public const int StatusRow = 2131427632;
			
			// aapt resource value: 0x7f0b00fc
			public const int StopPtzModeButton = 2131427580;
			
			// aapt resource value: 0x7f0b00c4
			public const int SwitchAllowScreenCapture = 2131427524;
			
			// aapt resource value: 0x7f0b0176
			public const int SwitchDefaultLiveOverview = 2131427702;
			
			// aapt resource value: 0x7f0b00c3
			public const int SwitchShowFrameResolution = 2131427523;
			
			// aapt resource value: 0x7f0b0172
			public const int SwitchUsageFeedback = 2131427698;
			
			// aapt resource value: 0x7f0b00e3
			public const int SyncImage = 2131427555;
			
			// aapt resource value: 0x7f0b0141
			public const int TextDate = 2131427649;
			
			// aapt resource value: 0x7f0b0145
			public const int TextTime = 2131427653;
			
			// aapt resource value: 0x7f0b0146
			public const int TextTzAbbreviation = 2131427654;
			
			// aapt resource value: 0x7f0b0106
			public const int TileFooterControls = 2131427590;
			
			// aapt resource value: 0x7f0b011b
			public const int TileFooterControlsSeparator = 2131427611;
			
			// aapt resource value: 0x7f0b0152
			public const int TileFooterRightSideControls = 2131427666;
			
			// aapt resource value: 0x7f0b00f7
			public const int TileHeaderControls = 2131427575;
			
			// aapt resource value: 0x7f0b0115
			public const int TileHeaderControlsSeparator = 2131427605;
			
			// aapt resource value: 0x7f0b00f6
			public const int TileHeaderLayout = 2131427574;
			
			// aapt resource value: 0x7f0b0109
			public const int TileProgressImage = 2131427593;
			
			// aapt resource value: 0x7f0b0101
			public const int TileTitleLayout = 2131427585;
			
			// aapt resource value: 0x7f0b0142
			public const int TimePicker = 2131427650;
			
			// aapt resource value: 0x7f0b0144
			public const int TimeSelection = 2131427652;
			
			// aapt resource value: 0x7f0b0143
			public const int TimeSelectionBackground = 2131427651;
			
			// aapt resource value: 0x7f0b0096
			public const int TitleCopyright = 2131427478;
			
			// aapt resource value: 0x7f0b0090
			public const int TitleVersion = 2131427472;
			
			// aapt resource value: 0x7f0b012b
			public const int UserImage = 2131427627;
			
			// aapt resource value: 0x7f0b012c
			public const int UsernameEditText = 2131427628;
			
			// aapt resource value: 0x7f0b012a
			public const int UsernameRow = 2131427626;
			
			// aapt resource value: 0x7f0b0091
			public const int Version = 2131427473;
			
			// aapt resource value: 0x7f0b0120
			public const int VerticalCenterLayout = 2131427616;
			
			// aapt resource value: 0x7f0b00f5
			public const int VideoFrameImage = 2131427573;
			
			// aapt resource value: 0x7f0b00ec
			public const int VideoLiveOverviewFrameImage = 2131427564;
			
			// aapt resource value: 0x7f0b017f
			public const int ZoomFactor = 2131427711;
			
			// aapt resource value: 0x7f0b0104
			public const int ZoomLevel = 2131427588;
			
			// aapt resource value: 0x7f0b006e
			public const int action_bar = 2131427438;
			
			// aapt resource value: 0x7f0b0001
			public const int action_bar_activity_content = 2131427329;
			
			// aapt resource value: 0x7f0b006d
			public const int action_bar_container = 2131427437;
			
			// aapt resource value: 0x7f0b0071
			public const int action_bar_overlay_layout = 2131427441;
			
			// aapt resource value: 0x7f0b006c
			public const int action_bar_root = 2131427436;
			
			// aapt resource value: 0x7f0b0075
			public const int action_bar_subtitle = 2131427445;
			
			// aapt resource value: 0x7f0b0074
			public const int action_bar_title = 2131427444;
			
			// aapt resource value: 0x7f0b006f
			public const int action_context_bar = 2131427439;
			
			// aapt resource value: 0x7f0b0002
			public const int action_menu_divider = 2131427330;
			
			// aapt resource value: 0x7f0b0003
			public const int action_menu_presenter = 2131427331;
			
			// aapt resource value: 0x7f0b0076
			public const int action_mode_close_button = 2131427446;
			
			// aapt resource value: 0x7f0b0077
			public const int activity_chooser_view_content = 2131427447;
			
			// aapt resource value: 0x7f0b004f
			public const int always = 2131427407;
			
			// aapt resource value: 0x7f0b0056
			public const int beginning = 2131427414;
			
			// aapt resource value: 0x7f0b0066
			public const int book_now = 2131427430;
			
			// aapt resource value: 0x7f0b0062
			public const int buyButton = 2131427426;
			
			// aapt resource value: 0x7f0b0067
			public const int buy_now = 2131427431;
			
			// aapt resource value: 0x7f0b0068
			public const int buy_with_google = 2131427432;
			
			// aapt resource value: 0x7f0b007f
			public const int checkbox = 2131427455;
			
			// aapt resource value: 0x7f0b0069
			public const int classic = 2131427433;
			
			// aapt resource value: 0x7f0b0050
			public const int collapseActionView = 2131427408;
			
			// aapt resource value: 0x7f0b007a
			public const int default_activity_button = 2131427450;
			
			// aapt resource value: 0x7f0b0054
			public const int dialog = 2131427412;
			
			// aapt resource value: 0x7f0b0049
			public const int disableHome = 2131427401;
			
			// aapt resource value: 0x7f0b0055
			public const int dropdown = 2131427413;
			
			// aapt resource value: 0x7f0b0122
			public const int dummyView = 2131427618;
			
			// aapt resource value: 0x7f0b0082
			public const int edit_query = 2131427458;
			
			// aapt resource value: 0x7f0b0057
			public const int end = 2131427415;
			
			// aapt resource value: 0x7f0b0078
			public const int expand_activities_button = 2131427448;
			
			// aapt resource value: 0x7f0b007e
			public const int expanded_menu = 2131427454;
			
			// aapt resource value: 0x7f0b006a
			public const int grayscale = 2131427434;
			
			// aapt resource value: 0x7f0b005d
			public const int holo_dark = 2131427421;
			
			// aapt resource value: 0x7f0b005e
			public const int holo_light = 2131427422;
			
			// aapt resource value: 0x7f0b0000
			public const int home = 2131427328;
			
			// aapt resource value: 0x7f0b004a
			public const int homeAsUp = 2131427402;
			
			// aapt resource value: 0x7f0b005a
			public const int hybrid = 2131427418;
			
			// aapt resource value: 0x7f0b007c
			public const int icon = 2131427452;
			
			// aapt resource value: 0x7f0b0051
			public const int ifRoom = 2131427409;
			
			// aapt resource value: 0x7f0b0079
			public const int image = 2131427449;
			
			// aapt resource value: 0x7f0b0046
			public const int listMode = 2131427398;
			
			// aapt resource value: 0x7f0b007b
			public const int list_item = 2131427451;
			
			// aapt resource value: 0x7f0b0064
			public const int match_parent = 2131427428;
			
			// aapt resource value: 0x7f0b013e
			public const int media_route_control_frame = 2131427646;
			
			// aapt resource value: 0x7f0b013f
			public const int media_route_disconnect_button = 2131427647;
			
			// aapt resource value: 0x7f0b013b
			public const int media_route_list = 2131427643;
			
			// aapt resource value: 0x7f0b013c
			public const int media_route_volume_layout = 2131427644;
			
			// aapt resource value: 0x7f0b013d
			public const int media_route_volume_slider = 2131427645;
			
			// aapt resource value: 0x7f0b0058
			public const int middle = 2131427416;
			
			// aapt resource value: 0x7f0b006b
			public const int monochrome = 2131427435;
			
			// aapt resource value: 0x7f0b0052
			public const int never = 2131427410;
			
			// aapt resource value: 0x7f0b0059
			public const int none = 2131427417;
			
			// aapt resource value: 0x7f0b0047
			public const int normal = 2131427399;
			
			// aapt resource value: 0x7f0b005f
			public const int production = 2131427423;
			
			// aapt resource value: 0x7f0b0004
			public const int progress_circular = 2131427332;
			
			// aapt resource value: 0x7f0b0005
			public const int progress_horizontal = 2131427333;
			
			// aapt resource value: 0x7f0b0081
			public const int radio = 2131427457;
			
			// aapt resource value: 0x7f0b0060
			public const int sandbox = 2131427424;
			
			// aapt resource value: 0x7f0b005b
			public const int satellite = 2131427419;
			
			// aapt resource value: 0x7f0b0084
			public const int search_badge = 2131427460;
			
			// aapt resource value: 0x7f0b0083
			public const int search_bar = 2131427459;
			
			// aapt resource value: 0x7f0b0085
			public const int search_button = 2131427461;
			
			// aapt resource value: 0x7f0b008a
			public const int search_close_btn = 2131427466;
			
			// aapt resource value: 0x7f0b0086
			public const int search_edit_frame = 2131427462;
			
			// aapt resource value: 0x7f0b008c
			public const int search_go_btn = 2131427468;
			
			// aapt resource value: 0x7f0b0087
			public const int search_mag_icon = 2131427463;
			
			// aapt resource value: 0x7f0b0088
			public const int search_plate = 2131427464;
			
			// aapt resource value: 0x7f0b0089
			public const int search_src_text = 2131427465;
			
			// aapt resource value: 0x7f0b008d
			public const int search_voice_btn = 2131427469;
			
			// aapt resource value: 0x7f0b0063
			public const int selectionDetails = 2131427427;
			
			// aapt resource value: 0x7f0b0080
			public const int shortcut = 2131427456;
			
			// aapt resource value: 0x7f0b004b
			public const int showCustom = 2131427403;
			
			// aapt resource value: 0x7f0b004c
			public const int showHome = 2131427404;
			
			// aapt resource value: 0x7f0b004d
			public const int showTitle = 2131427405;
			
			// aapt resource value: 0x7f0b0070
			public const int split_action_bar = 2131427440;
			
			// aapt resource value: 0x7f0b0061
			public const int strict_sandbox = 2131427425;
			
			// aapt resource value: 0x7f0b008b
			public const int submit_area = 2131427467;
			
			// aapt resource value: 0x7f0b0048
			public const int tabMode = 2131427400;
			
			// aapt resource value: 0x7f0b005c
			public const int terrain = 2131427420;
			
			// aapt resource value: 0x7f0b0006
			public const int tile1 = 2131427334;
			
			// aapt resource value: 0x7f0b000f
			public const int tile10 = 2131427343;
			
			// aapt resource value: 0x7f0b0010
			public const int tile11 = 2131427344;
			
			// aapt resource value: 0x7f0b0011
			public const int tile12 = 2131427345;
			
			// aapt resource value: 0x7f0b0012
			public const int tile13 = 2131427346;
			
			// aapt resource value: 0x7f0b0013
			public const int tile14 = 2131427347;
			
			// aapt resource value: 0x7f0b0014
			public const int tile15 = 2131427348;
			
			// aapt resource value: 0x7f0b0015
			public const int tile16 = 2131427349;
			
			// aapt resource value: 0x7f0b0016
			public const int tile17 = 2131427350;
			
			// aapt resource value: 0x7f0b0017
			public const int tile18 = 2131427351;
			
			// aapt resource value: 0x7f0b0018
			public const int tile19 = 2131427352;
			
			// aapt resource value: 0x7f0b0007
			public const int tile2 = 2131427335;
			
			// aapt resource value: 0x7f0b0019
			public const int tile20 = 2131427353;
			
			// aapt resource value: 0x7f0b001a
			public const int tile21 = 2131427354;
			
			// aapt resource value: 0x7f0b001b
			public const int tile22 = 2131427355;
			
			// aapt resource value: 0x7f0b001c
			public const int tile23 = 2131427356;
			
			// aapt resource value: 0x7f0b001d
			public const int tile24 = 2131427357;
			
			// aapt resource value: 0x7f0b001e
			public const int tile25 = 2131427358;
			
			// aapt resource value: 0x7f0b001f
			public const int tile26 = 2131427359;
			
			// aapt resource value: 0x7f0b0020
			public const int tile27 = 2131427360;
			
			// aapt resource value: 0x7f0b0021
			public const int tile28 = 2131427361;
			
			// aapt resource value: 0x7f0b0022
			public const int tile29 = 2131427362;
			
			// aapt resource value: 0x7f0b0008
			public const int tile3 = 2131427336;
			
			// aapt resource value: 0x7f0b0023
			public const int tile30 = 2131427363;
			
			// aapt resource value: 0x7f0b0024
			public const int tile31 = 2131427364;
			
			// aapt resource value: 0x7f0b0025
			public const int tile32 = 2131427365;
			
			// aapt resource value: 0x7f0b0026
			public const int tile33 = 2131427366;
			
			// aapt resource value: 0x7f0b0027
			public const int tile34 = 2131427367;
			
			// aapt resource value: 0x7f0b0028
			public const int tile35 = 2131427368;
			
			// aapt resource value: 0x7f0b0029
			public const int tile36 = 2131427369;
			
			// aapt resource value: 0x7f0b002a
			public const int tile37 = 2131427370;
			
			// aapt resource value: 0x7f0b002b
			public const int tile38 = 2131427371;
			
			// aapt resource value: 0x7f0b002c
			public const int tile39 = 2131427372;
			
			// aapt resource value: 0x7f0b0009
			public const int tile4 = 2131427337;
			
			// aapt resource value: 0x7f0b002d
			public const int tile40 = 2131427373;
			
			// aapt resource value: 0x7f0b002e
			public const int tile41 = 2131427374;
			
			// aapt resource value: 0x7f0b002f
			public const int tile42 = 2131427375;
			
			// aapt resource value: 0x7f0b0030
			public const int tile43 = 2131427376;
			
			// aapt resource value: 0x7f0b0031
			public const int tile44 = 2131427377;
			
			// aapt resource value: 0x7f0b0032
			public const int tile45 = 2131427378;
			
			// aapt resource value: 0x7f0b0033
			public const int tile46 = 2131427379;
			
			// aapt resource value: 0x7f0b0034
			public const int tile47 = 2131427380;
			
			// aapt resource value: 0x7f0b0035
			public const int tile48 = 2131427381;
			
			// aapt resource value: 0x7f0b0036
			public const int tile49 = 2131427382;
			
			// aapt resource value: 0x7f0b000a
			public const int tile5 = 2131427338;
			
			// aapt resource value: 0x7f0b0037
			public const int tile50 = 2131427383;
			
			// aapt resource value: 0x7f0b0038
			public const int tile51 = 2131427384;
			
			// aapt resource value: 0x7f0b0039
			public const int tile52 = 2131427385;
			
			// aapt resource value: 0x7f0b003a
			public const int tile53 = 2131427386;
			
			// aapt resource value: 0x7f0b003b
			public const int tile54 = 2131427387;
			
			// aapt resource value: 0x7f0b003c
			public const int tile55 = 2131427388;
			
			// aapt resource value: 0x7f0b003d
			public const int tile56 = 2131427389;
			
			// aapt resource value: 0x7f0b003e
			public const int tile57 = 2131427390;
			
			// aapt resource value: 0x7f0b003f
			public const int tile58 = 2131427391;
			
			// aapt resource value: 0x7f0b0040
			public const int tile59 = 2131427392;
			
			// aapt resource value: 0x7f0b000b
			public const int tile6 = 2131427339;
			
			// aapt resource value: 0x7f0b0041
			public const int tile60 = 2131427393;
			
			// aapt resource value: 0x7f0b0042
			public const int tile61 = 2131427394;
			
			// aapt resource value: 0x7f0b0043
			public const int tile62 = 2131427395;
			
			// aapt resource value: 0x7f0b0044
			public const int tile63 = 2131427396;
			
			// aapt resource value: 0x7f0b0045
			public const int tile64 = 2131427397;
			
			// aapt resource value: 0x7f0b000c
			public const int tile7 = 2131427340;
			
			// aapt resource value: 0x7f0b000d
			public const int tile8 = 2131427341;
			
			// aapt resource value: 0x7f0b000e
			public const int tile9 = 2131427342;
			
			// aapt resource value: 0x7f0b007d
			public const int title = 2131427453;
			
			// aapt resource value: 0x7f0b0072
			public const int top_action_bar = 2131427442;
			
			// aapt resource value: 0x7f0b0073
			public const int up = 2131427443;
			
			// aapt resource value: 0x7f0b004e
			public const int useLogo = 2131427406;
			
			// aapt resource value: 0x7f0b0053
			public const int withText = 2131427411;
			
			// aapt resource value: 0x7f0b0065
			public const int wrap_content = 2131427429;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public partial class Integer {
			
			// aapt resource value: 0x7f0a0000
			public const int abc_max_action_buttons = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int google_play_services_version = 2131361793;
			
			static Integer()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer()
			{
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f030000
			public const int abc_action_bar_decor = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int abc_action_bar_decor_include = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int abc_action_bar_decor_overlay = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int abc_action_bar_home = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int abc_action_bar_tab = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int abc_action_bar_tabbar = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int abc_action_bar_title_item = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int abc_action_bar_view_list_nav_layout = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int abc_action_menu_item_layout = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int abc_action_menu_layout = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int abc_action_mode_bar = 2130903050;
			
			// aapt resource value: 0x7f03000b
			public const int abc_action_mode_close_item = 2130903051;
			
			// aapt resource value: 0x7f03000c
			public const int abc_activity_chooser_view = 2130903052;
			
			// aapt resource value: 0x7f03000d
			public const int abc_activity_chooser_view_include = 2130903053;
			
			// aapt resource value: 0x7f03000e
			public const int abc_activity_chooser_view_list_item = 2130903054;
			
			// aapt resource value: 0x7f03000f
			public const int abc_expanded_menu_layout = 2130903055;
			
			// aapt resource value: 0x7f030010
			public const int abc_list_menu_item_checkbox = 2130903056;
			
			// aapt resource value: 0x7f030011
			public const int abc_list_menu_item_icon = 2130903057;
			
			// aapt resource value: 0x7f030012
			public const int abc_list_menu_item_layout = 2130903058;
			
			// aapt resource value: 0x7f030013
			public const int abc_list_menu_item_radio = 2130903059;
			
			// aapt resource value: 0x7f030014
			public const int abc_popup_menu_item_layout = 2130903060;
			
			// aapt resource value: 0x7f030015
			public const int abc_search_dropdown_item_icons_2line = 2130903061;
			
			// aapt resource value: 0x7f030016
			public const int abc_search_view = 2130903062;
			
			// aapt resource value: 0x7f030017
			public const int abc_simple_decor = 2130903063;
			
			// aapt resource value: 0x7f030018
			public const int about = 2130903064;
			
			// aapt resource value: 0x7f030019
			public const int activity_with_drawer = 2130903065;
			
			// aapt resource value: 0x7f03001a
			public const int add_bookmark_dialog = 2130903066;
			
			// aapt resource value: 0x7f03001b
			public const int autocomplete_listitem = 2130903067;
			
			// aapt resource value: 0x7f03001c
			public const int connection_rename = 2130903068;
			
			// aapt resource value: 0x7f03001d
			public const int debugmodeoptions = 2130903069;
			
			// aapt resource value: 0x7f03001e
			public const int digitalzoom = 2130903070;
			
			// aapt resource value: 0x7f03001f
			public const int drawer_item = 2130903071;
			
			// aapt resource value: 0x7f030020
			public const int entityandsavedlayoutsbrowser = 2130903072;
			
			// aapt resource value: 0x7f030021
			public const int entitybrowser = 2130903073;
			
			// aapt resource value: 0x7f030022
			public const int entitybrowser_listitem = 2130903074;
			
			// aapt resource value: 0x7f030023
			public const int error = 2130903075;
			
			// aapt resource value: 0x7f030024
			public const int fullscreen = 2130903076;
			
			// aapt resource value: 0x7f030025
			public const int live_monitoring_layout = 2130903077;
			
			// aapt resource value: 0x7f030026
			public const int live_overview_layout = 2130903078;
			
			// aapt resource value: 0x7f030027
			public const int live_ptz_tile = 2130903079;
			
			// aapt resource value: 0x7f030028
			public const int live_tile = 2130903080;
			
			// aapt resource value: 0x7f030029
			public const int logicalview = 2130903081;
			
			// aapt resource value: 0x7f03002a
			public const int login = 2130903082;
			
			// aapt resource value: 0x7f03002b
			public const int main = 2130903083;
			
			// aapt resource value: 0x7f03002c
			public const int monitoring_layout = 2130903084;
			
			// aapt resource value: 0x7f03002d
			public const int mr_media_route_chooser_dialog = 2130903085;
			
			// aapt resource value: 0x7f03002e
			public const int mr_media_route_controller_dialog = 2130903086;
			
			// aapt resource value: 0x7f03002f
			public const int mr_media_route_list_item = 2130903087;
			
			// aapt resource value: 0x7f030030
			public const int oldplaybackseek = 2130903088;
			
			// aapt resource value: 0x7f030031
			public const int playback_monitoring_layout = 2130903089;
			
			// aapt resource value: 0x7f030032
			public const int playback_tile = 2130903090;
			
			// aapt resource value: 0x7f030033
			public const int playbackseek = 2130903091;
			
			// aapt resource value: 0x7f030034
			public const int ptz_mode = 2130903092;
			
			// aapt resource value: 0x7f030035
			public const int rename_layout_dialog = 2130903093;
			
			// aapt resource value: 0x7f030036
			public const int save_layout_dialog = 2130903094;
			
			// aapt resource value: 0x7f030037
			public const int savedlayoutsbrowser = 2130903095;
			
			// aapt resource value: 0x7f030038
			public const int savedlayoutsbrowser_listitem = 2130903096;
			
			// aapt resource value: 0x7f030039
			public const int search_textView = 2130903097;
			
			// aapt resource value: 0x7f03003a
			public const int search_view = 2130903098;
			
			// aapt resource value: 0x7f03003b
			public const int settings = 2130903099;
			
			// aapt resource value: 0x7f03003c
			public const int splashscreen = 2130903100;
			
			// aapt resource value: 0x7f03003d
			public const int support_simple_spinner_dropdown_item = 2130903101;
			
			// aapt resource value: 0x7f03003e
			public const int timepickerwithseconds = 2130903102;
			
			// aapt resource value: 0x7f03003f
			public const int zoomlevel = 2130903103;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}

		public partial class Menu {

			// aapt resource value: 0x7f0c0000
			public const int search_menu = 2131492864;

			static Menu()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu()
			{
			}
		}
	}
}
#pragma warning restore 1591
