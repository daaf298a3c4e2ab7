#pragma warning disable 1591

namespace Lantedor.Sollarel.Android.Phone {
	
	
	/// <summary>
	///  Auto-generated Code
	/// </summary>
	public partial class Resource {
		
		public partial class Id {
			
			// aapt resource value: 0x7f070001
			public const int AboutLogo = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int AboutTitle = 2131165186;
			
			// aapt resource value: 0x7f0700f6
			public const int action0 = 2131165430;
			
			// aapt resource value: 0x7f070108
			public const int actions = 2131165448;
			
			// aapt resource value: 0x7f0700f7
			public const int action_bar = 2131165431;
			
			// aapt resource value: 0x7f0700f8
			public const int action_bar_activity_content = 2131165432;
			
			// aapt resource value: 0x7f0700f9
			public const int action_bar_container = 2131165433;
			
			// aapt resource value: 0x7f0700fa
			public const int action_bar_root = 2131165434;
			
			// aapt resource value: 0x7f0700fb
			public const int action_bar_spinner = 2131165435;
			
			// aapt resource value: 0x7f0700fc
			public const int action_bar_subtitle = 2131165436;
			
			// aapt resource value: 0x7f0700fd
			public const int action_bar_title = 2131165437;
			
			// aapt resource value: 0x7f0700fe
			public const int action_container = 2131165438;
			
			// aapt resource value: 0x7f0700ff
			public const int action_context_bar = 2131165439;
			
			// aapt resource value: 0x7f070100
			public const int action_divider = 2131165440;
			
			// aapt resource value: 0x7f070101
			public const int action_image = 2131165441;
			
			// aapt resource value: 0x7f070102
			public const int action_menu_divider = 2131165442;
			
			// aapt resource value: 0x7f070103
			public const int action_menu_presenter = 2131165443;
			
			// aapt resource value: 0x7f070104
			public const int action_mode_bar = 2131165444;
			
			// aapt resource value: 0x7f070105
			public const int action_mode_bar_stub = 2131165445;
			
			// aapt resource value: 0x7f070106
			public const int action_mode_close_button = 2131165446;
			
			// aapt resource value: 0x7f070107
			public const int action_text = 2131165447;
			
			// aapt resource value: 0x7f070109
			public const int activity_chooser_view_content = 2131165449;
			
			// aapt resource value: 0x7f07010a
			public const int add = 2131165450;
			
			// aapt resource value: 0x7f070003
			public const int AddBookmarkButton = 2131165187;
			
			// aapt resource value: 0x7f070004
			public const int AddBookmarkButtonContent = 2131165188;
			
			// aapt resource value: 0x7f070005
			public const int AddBookmarkCancelButton = 2131165189;
			
			// aapt resource value: 0x7f070006
			public const int AddBookmarkCloseButton = 2131165190;
			
			// aapt resource value: 0x7f070007
			public const int AddBookmarkConfirmButton = 2131165191;
			
			// aapt resource value: 0x7f070008
			public const int AddBookmarkContent = 2131165192;
			
			// aapt resource value: 0x7f070009
			public const int AddBookmarkDate = 2131165193;
			
			// aapt resource value: 0x7f07000a
			public const int AddBookmarkDateContent = 2131165194;
			
			// aapt resource value: 0x7f07000b
			public const int AddBookmarkDateText = 2131165195;
			
			// aapt resource value: 0x7f07000c
			public const int AddBookmarkDateTimeContent = 2131165196;
			
			// aapt resource value: 0x7f07000d
			public const int AddBookmarkErrorButtonContent = 2131165197;
			
			// aapt resource value: 0x7f07000e
			public const int AddBookmarkErrorContent = 2131165198;
			
			// aapt resource value: 0x7f07000f
			public const int AddBookmarkErrorText = 2131165199;
			
			// aapt resource value: 0x7f070010
			public const int AddBookmarkErrorTextContent = 2131165200;
			
			// aapt resource value: 0x7f070011
			public const int AddBookmarkInput = 2131165201;
			
			// aapt resource value: 0x7f070012
			public const int AddBookmarkMessageContent = 2131165202;
			
			// aapt resource value: 0x7f070013
			public const int AddBookmarkOKButton = 2131165203;
			
			// aapt resource value: 0x7f070014
			public const int AddBookmarkPleaseWaitButtonContent = 2131165204;
			
			// aapt resource value: 0x7f070015
			public const int AddBookmarkPleaseWaitContent = 2131165205;
			
			// aapt resource value: 0x7f070016
			public const int AddBookmarkPleaseWaitText = 2131165206;
			
			// aapt resource value: 0x7f070017
			public const int AddBookmarkPleaseWaitTextContent = 2131165207;
			
			// aapt resource value: 0x7f070018
			public const int AddBookmarkRootLayout = 2131165208;
			
			// aapt resource value: 0x7f070019
			public const int AddBookmarkScrollableContent = 2131165209;
			
			// aapt resource value: 0x7f07001a
			public const int AddBookmarkText = 2131165210;
			
			// aapt resource value: 0x7f07001b
			public const int AddBookmarkTime = 2131165211;
			
			// aapt resource value: 0x7f07001c
			public const int AddBookmarkTimeContent = 2131165212;
			
			// aapt resource value: 0x7f07001d
			public const int AddBookmarkTimeText = 2131165213;
			
			// aapt resource value: 0x7f07001e
			public const int AddBookmarkTitleContent = 2131165214;
			
			// aapt resource value: 0x7f07001f
			public const int AddButton = 2131165215;
			
			// aapt resource value: 0x7f07010b
			public const int adjust_height = 2131165451;
			
			// aapt resource value: 0x7f07010c
			public const int adjust_width = 2131165452;
			
			// aapt resource value: 0x7f07010d
			public const int alertTitle = 2131165453;
			
			// aapt resource value: 0x7f07010e
			public const int all = 2131165454;
			
			// aapt resource value: 0x7f070000
			public const int ALT = 2131165184;
			
			// aapt resource value: 0x7f07010f
			public const int always = 2131165455;
			
			// aapt resource value: 0x7f070020
			public const int AlwaysonLabelTextView = 2131165216;
			
			// aapt resource value: 0x7f070021
			public const int AmPmPicker = 2131165217;
			
			// aapt resource value: 0x7f070110
			public const int async = 2131165456;
			
			// aapt resource value: 0x7f070111
			public const int auto = 2131165457;
			
			// aapt resource value: 0x7f070112
			public const int beginning = 2131165458;
			
			// aapt resource value: 0x7f070022
			public const int BigPlayButton = 2131165218;
			
			// aapt resource value: 0x7f070023
			public const int BigPlayButtonLayout = 2131165219;
			
			// aapt resource value: 0x7f070113
			public const int blocking = 2131165459;
			
			// aapt resource value: 0x7f070114
			public const int bottom = 2131165460;
			
			// aapt resource value: 0x7f070024
			public const int BottomMessageTextView = 2131165220;
			
			// aapt resource value: 0x7f070115
			public const int buttonPanel = 2131165461;
			
			// aapt resource value: 0x7f070026
			public const int CameraLiveOverviewContent = 2131165222;
			
			// aapt resource value: 0x7f070027
			public const int CameraNameTextView = 2131165223;
			
			// aapt resource value: 0x7f070028
			public const int CameraOverviewErrorLayout = 2131165224;
			
			// aapt resource value: 0x7f070029
			public const int CameraOverviewErrorMessage = 2131165225;
			
			// aapt resource value: 0x7f07002a
			public const int CameraTileContent = 2131165226;
			
			// aapt resource value: 0x7f07002b
			public const int CameraTileErrorLayout = 2131165227;
			
			// aapt resource value: 0x7f07002c
			public const int CameraTileErrorMessage = 2131165228;
			
			// aapt resource value: 0x7f07002d
			public const int CameraTileMessageLayout = 2131165229;
			
			// aapt resource value: 0x7f07002e
			public const int CancelButton = 2131165230;
			
			// aapt resource value: 0x7f07002f
			public const int CancelDigitalZoomButton = 2131165231;
			
			// aapt resource value: 0x7f070030
			public const int CancelEntityLoading = 2131165232;
			
			// aapt resource value: 0x7f070116
			public const int cancel_action = 2131165462;
			
			// aapt resource value: 0x7f070117
			public const int center = 2131165463;
			
			// aapt resource value: 0x7f070118
			public const int center_horizontal = 2131165464;
			
			// aapt resource value: 0x7f070119
			public const int center_vertical = 2131165465;
			
			// aapt resource value: 0x7f07011a
			public const int checkbox = 2131165466;
			
			// aapt resource value: 0x7f07011b
			public const int chronometer = 2131165467;
			
			// aapt resource value: 0x7f070031
			public const int ClearDevButton = 2131165233;
			
			// aapt resource value: 0x7f070032
			public const int ClearTileButton = 2131165234;
			
			// aapt resource value: 0x7f07011c
			public const int clip_horizontal = 2131165468;
			
			// aapt resource value: 0x7f07011d
			public const int clip_vertical = 2131165469;
			
			// aapt resource value: 0x7f07011e
			public const int collapseActionView = 2131165470;
			
			// aapt resource value: 0x7f07011f
			public const int content = 2131165471;
			
			// aapt resource value: 0x7f070120
			public const int contentPanel = 2131165472;
			
			// aapt resource value: 0x7f070033
			public const int Copyright = 2131165235;
			
			// aapt resource value: 0x7f070025
			public const int CTRL = 2131165221;
			
			// aapt resource value: 0x7f070034
			public const int CurrentAddressText = 2131165236;
			
			// aapt resource value: 0x7f070121
			public const int custom = 2131165473;
			
			// aapt resource value: 0x7f070122
			public const int customPanel = 2131165474;
			
			// aapt resource value: 0x7f070123
			public const int dark = 2131165475;
			
			// aapt resource value: 0x7f070035
			public const int DatePicker = 2131165237;
			
			// aapt resource value: 0x7f070036
			public const int DaysPickerLayout = 2131165238;
			
			// aapt resource value: 0x7f070037
			public const int DebugModeCancel = 2131165239;
			
			// aapt resource value: 0x7f070038
			public const int DebugModeImage = 2131165240;
			
			// aapt resource value: 0x7f070039
			public const int DebugModeLabel = 2131165241;
			
			// aapt resource value: 0x7f07003a
			public const int DebugModeLayout = 2131165242;
			
			// aapt resource value: 0x7f07003b
			public const int DebugModeOk = 2131165243;
			
			// aapt resource value: 0x7f07003c
			public const int DebugPasswordEditText = 2131165244;
			
			// aapt resource value: 0x7f07003d
			public const int DebugRootLayout = 2131165245;
			
			// aapt resource value: 0x7f070124
			public const int decor_content_parent = 2131165476;
			
			// aapt resource value: 0x7f07003e
			public const int DefaultNotificationSetupDetails = 2131165246;
			
			// aapt resource value: 0x7f07003f
			public const int DefaultNotificationSetupTitle = 2131165247;
			
			// aapt resource value: 0x7f070040
			public const int DefaultOverviewDetails = 2131165248;
			
			// aapt resource value: 0x7f070041
			public const int DefaultOverviewTitle = 2131165249;
			
			// aapt resource value: 0x7f070125
			public const int default_activity_button = 2131165477;
			
			// aapt resource value: 0x7f070042
			public const int DeleteButton = 2131165250;
			
			// aapt resource value: 0x7f070043
			public const int DigitalZoomButton = 2131165251;
			
			// aapt resource value: 0x7f070044
			public const int DigitalZoomLayout = 2131165252;
			
			// aapt resource value: 0x7f070126
			public const int disableHome = 2131165478;
			
			// aapt resource value: 0x7f070045
			public const int DiscardButton = 2131165253;
			
			// aapt resource value: 0x7f070047
			public const int DomainLabel = 2131165255;
			
			// aapt resource value: 0x7f070048
			public const int DoneButton = 2131165256;
			
			// aapt resource value: 0x7f070046
			public const int DoTheCrashThing = 2131165254;
			
			// aapt resource value: 0x7f070127
			public const int dummyView = 2131165479;
			
			// aapt resource value: 0x7f070128
			public const int edit_query = 2131165480;
			
			// aapt resource value: 0x7f070049
			public const int EmptyListLayout = 2131165257;
			
			// aapt resource value: 0x7f07004a
			public const int EmptyListMessage = 2131165258;
			
			// aapt resource value: 0x7f07004b
			public const int EmptyListTextView = 2131165259;
			
			// aapt resource value: 0x7f070129
			public const int end = 2131165481;
			
			// aapt resource value: 0x7f07004c
			public const int EndPicker = 2131165260;
			
			// aapt resource value: 0x7f07012a
			public const int end_padder = 2131165482;
			
			// aapt resource value: 0x7f07004d
			public const int EnterUrlInput = 2131165261;
			
			// aapt resource value: 0x7f07004e
			public const int EntityBrowserImageAndText = 2131165262;
			
			// aapt resource value: 0x7f07004f
			public const int EntityBrowserItemLayout = 2131165263;
			
			// aapt resource value: 0x7f070050
			public const int EntityBrowserLayout = 2131165264;
			
			// aapt resource value: 0x7f070051
			public const int EntityBrowserProgressImage = 2131165265;
			
			// aapt resource value: 0x7f070052
			public const int EntityBrowserRefresher = 2131165266;
			
			// aapt resource value: 0x7f070053
			public const int EntityImage = 2131165267;
			
			// aapt resource value: 0x7f070054
			public const int EntityImageLayout = 2131165268;
			
			// aapt resource value: 0x7f070055
			public const int EntityLoadCancel = 2131165269;
			
			// aapt resource value: 0x7f070056
			public const int EntityLoadLayout = 2131165270;
			
			// aapt resource value: 0x7f070057
			public const int EntityLoadRetry = 2131165271;
			
			// aapt resource value: 0x7f070058
			public const int EntityLoadTitle = 2131165272;
			
			// aapt resource value: 0x7f070059
			public const int EntitySelected = 2131165273;
			
			// aapt resource value: 0x7f07005a
			public const int EntitySyncImage = 2131165274;
			
			// aapt resource value: 0x7f07005b
			public const int EntityText = 2131165275;
			
			// aapt resource value: 0x7f07005c
			public const int ErrorImage = 2131165276;
			
			// aapt resource value: 0x7f07005d
			public const int ErrorLayout = 2131165277;
			
			// aapt resource value: 0x7f07005e
			public const int ErrorText = 2131165278;
			
			// aapt resource value: 0x7f07005f
			public const int ExpandButton = 2131165279;
			
			// aapt resource value: 0x7f07012c
			public const int expanded_menu = 2131165484;
			
			// aapt resource value: 0x7f07012b
			public const int expand_activities_button = 2131165483;
			
			// aapt resource value: 0x7f070061
			public const int FeedbackDetails = 2131165281;
			
			// aapt resource value: 0x7f070062
			public const int FeedbackTitle = 2131165282;
			
			// aapt resource value: 0x7f070060
			public const int FUNCTION = 2131165280;
			
			// aapt resource value: 0x7f07012d
			public const int fill = 2131165485;
			
			// aapt resource value: 0x7f07012e
			public const int fill_horizontal = 2131165486;
			
			// aapt resource value: 0x7f07012f
			public const int fill_vertical = 2131165487;
			
			// aapt resource value: 0x7f070130
			public const int forever = 2131165488;
			
			// aapt resource value: 0x7f070063
			public const int FrameResolution = 2131165283;
			
			// aapt resource value: 0x7f070064
			public const int FridayButton = 2131165284;
			
			// aapt resource value: 0x7f070065
			public const int FullScreenLayout = 2131165285;
			
			// aapt resource value: 0x7f070066
			public const int GoToLiveButton = 2131165286;
			
			// aapt resource value: 0x7f070131
			public const int group_divider = 2131165489;
			
			// aapt resource value: 0x7f070132
			public const int home = 2131165490;
			
			// aapt resource value: 0x7f070133
			public const int homeAsUp = 2131165491;
			
			// aapt resource value: 0x7f070067
			public const int HorizontalCenterLayout = 2131165287;
			
			// aapt resource value: 0x7f070068
			public const int HourPicker = 2131165288;
			
			// aapt resource value: 0x7f070134
			public const int icon = 2131165492;
			
			// aapt resource value: 0x7f070135
			public const int icon_group = 2131165493;
			
			// aapt resource value: 0x7f070136
			public const int icon_only = 2131165494;
			
			// aapt resource value: 0x7f070137
			public const int ifRoom = 2131165495;
			
			// aapt resource value: 0x7f070138
			public const int image = 2131165496;
			
			// aapt resource value: 0x7f070139
			public const int info = 2131165497;
			
			// aapt resource value: 0x7f07013a
			public const int italic = 2131165498;
			
			// aapt resource value: 0x7f07013b
			public const int item_touch_helper_previous_elevation = 2131165499;
			
			// aapt resource value: 0x7f070069
			public const int JumpbackPreviewTimestampLive = 2131165289;
			
			// aapt resource value: 0x7f07006a
			public const int JumpbackPreviewTimestampPlayback = 2131165290;
			
			// aapt resource value: 0x7f07006b
			public const int LayoutDefaultOverview = 2131165291;
			
			// aapt resource value: 0x7f07006c
			public const int LayoutUsageFeedback = 2131165292;
			
			// aapt resource value: 0x7f07013c
			public const int left = 2131165500;
			
			// aapt resource value: 0x7f07013d
			public const int light = 2131165501;
			
			// aapt resource value: 0x7f07013e
			public const int line1 = 2131165502;
			
			// aapt resource value: 0x7f07013f
			public const int line3 = 2131165503;
			
			// aapt resource value: 0x7f070140
			public const int listMode = 2131165504;
			
			// aapt resource value: 0x7f070141
			public const int list_item = 2131165505;
			
			// aapt resource value: 0x7f07006d
			public const int LiveLayout = 2131165293;
			
			// aapt resource value: 0x7f07006e
			public const int LiveOverviewScreen = 2131165294;
			
			// aapt resource value: 0x7f07006f
			public const int LiveTileOverviewButton = 2131165295;
			
			// aapt resource value: 0x7f070070
			public const int LoadingLayout = 2131165296;
			
			// aapt resource value: 0x7f070071
			public const int LoadingText = 2131165297;
			
			// aapt resource value: 0x7f070072
			public const int LocatorAddressText = 2131165298;
			
			// aapt resource value: 0x7f070073
			public const int LogicalViewMonitoringLayout = 2131165299;
			
			// aapt resource value: 0x7f070074
			public const int LoginButton = 2131165300;
			
			// aapt resource value: 0x7f070075
			public const int LoginError = 2131165301;
			
			// aapt resource value: 0x7f070076
			public const int LoginErrorImage = 2131165302;
			
			// aapt resource value: 0x7f070077
			public const int LoginErrorText = 2131165303;
			
			// aapt resource value: 0x7f070078
			public const int LoginProgressImage = 2131165304;
			
			// aapt resource value: 0x7f070079
			public const int LoginProgressStatus = 2131165305;
			
			// aapt resource value: 0x7f07007a
			public const int LoginProgressText = 2131165306;
			
			// aapt resource value: 0x7f07007b
			public const int LoginTitleLogo = 2131165307;
			
			// aapt resource value: 0x7f07007d
			public const int MainRootLayout = 2131165309;
			
			// aapt resource value: 0x7f070142
			public const int media_actions = 2131165506;
			
			// aapt resource value: 0x7f070143
			public const int message = 2131165507;
			
			// aapt resource value: 0x7f07007c
			public const int META = 2131165308;
			
			// aapt resource value: 0x7f070144
			public const int middle = 2131165508;
			
			// aapt resource value: 0x7f07007e
			public const int MinutePicker = 2131165310;
			
			// aapt resource value: 0x7f07007f
			public const int MobileKeyEditText = 2131165311;
			
			// aapt resource value: 0x7f070080
			public const int MobileKeyText = 2131165312;
			
			// aapt resource value: 0x7f070081
			public const int MondayButton = 2131165313;
			
			// aapt resource value: 0x7f070082
			public const int MonitoringLayout = 2131165314;
			
			// aapt resource value: 0x7f070145
			public const int mr_art = 2131165509;
			
			// aapt resource value: 0x7f070146
			public const int mr_cast_checkbox = 2131165510;
			
			// aapt resource value: 0x7f070147
			public const int mr_cast_close_button = 2131165511;
			
			// aapt resource value: 0x7f070148
			public const int mr_cast_group_icon = 2131165512;
			
			// aapt resource value: 0x7f070149
			public const int mr_cast_group_name = 2131165513;
			
			// aapt resource value: 0x7f07014a
			public const int mr_cast_list = 2131165514;
			
			// aapt resource value: 0x7f07014b
			public const int mr_cast_meta = 2131165515;
			
			// aapt resource value: 0x7f07014c
			public const int mr_cast_meta_art = 2131165516;
			
			// aapt resource value: 0x7f07014d
			public const int mr_cast_meta_subtitle = 2131165517;
			
			// aapt resource value: 0x7f07014e
			public const int mr_cast_meta_title = 2131165518;
			
			// aapt resource value: 0x7f07014f
			public const int mr_cast_route_icon = 2131165519;
			
			// aapt resource value: 0x7f070150
			public const int mr_cast_route_name = 2131165520;
			
			// aapt resource value: 0x7f070151
			public const int mr_cast_stop_button = 2131165521;
			
			// aapt resource value: 0x7f070152
			public const int mr_cast_volume_layout = 2131165522;
			
			// aapt resource value: 0x7f070153
			public const int mr_cast_volume_slider = 2131165523;
			
			// aapt resource value: 0x7f070154
			public const int mr_chooser_list = 2131165524;
			
			// aapt resource value: 0x7f070155
			public const int mr_chooser_route_desc = 2131165525;
			
			// aapt resource value: 0x7f070156
			public const int mr_chooser_route_icon = 2131165526;
			
			// aapt resource value: 0x7f070157
			public const int mr_chooser_route_name = 2131165527;
			
			// aapt resource value: 0x7f070158
			public const int mr_chooser_title = 2131165528;
			
			// aapt resource value: 0x7f070159
			public const int mr_close = 2131165529;
			
			// aapt resource value: 0x7f07015a
			public const int mr_control_divider = 2131165530;
			
			// aapt resource value: 0x7f07015b
			public const int mr_control_playback_ctrl = 2131165531;
			
			// aapt resource value: 0x7f07015c
			public const int mr_control_subtitle = 2131165532;
			
			// aapt resource value: 0x7f07015d
			public const int mr_control_title = 2131165533;
			
			// aapt resource value: 0x7f07015e
			public const int mr_control_title_container = 2131165534;
			
			// aapt resource value: 0x7f07015f
			public const int mr_custom_control = 2131165535;
			
			// aapt resource value: 0x7f070160
			public const int mr_default_control = 2131165536;
			
			// aapt resource value: 0x7f070161
			public const int mr_dialog_area = 2131165537;
			
			// aapt resource value: 0x7f070162
			public const int mr_dialog_header_name = 2131165538;
			
			// aapt resource value: 0x7f070163
			public const int mr_expandable_area = 2131165539;
			
			// aapt resource value: 0x7f070164
			public const int mr_group_expand_collapse = 2131165540;
			
			// aapt resource value: 0x7f070165
			public const int mr_group_volume_route_name = 2131165541;
			
			// aapt resource value: 0x7f070166
			public const int mr_group_volume_slider = 2131165542;
			
			// aapt resource value: 0x7f070167
			public const int mr_media_main_control = 2131165543;
			
			// aapt resource value: 0x7f070168
			public const int mr_name = 2131165544;
			
			// aapt resource value: 0x7f070169
			public const int mr_picker_close_button = 2131165545;
			
			// aapt resource value: 0x7f07016a
			public const int mr_picker_list = 2131165546;
			
			// aapt resource value: 0x7f07016b
			public const int mr_picker_route_icon = 2131165547;
			
			// aapt resource value: 0x7f07016c
			public const int mr_picker_route_name = 2131165548;
			
			// aapt resource value: 0x7f07016d
			public const int mr_playback_control = 2131165549;
			
			// aapt resource value: 0x7f07016e
			public const int mr_title_bar = 2131165550;
			
			// aapt resource value: 0x7f07016f
			public const int mr_volume_control = 2131165551;
			
			// aapt resource value: 0x7f070170
			public const int mr_volume_group_list = 2131165552;
			
			// aapt resource value: 0x7f070171
			public const int mr_volume_item_icon = 2131165553;
			
			// aapt resource value: 0x7f070172
			public const int mr_volume_slider = 2131165554;
			
			// aapt resource value: 0x7f070173
			public const int multiply = 2131165555;
			
			// aapt resource value: 0x7f070174
			public const int never = 2131165556;
			
			// aapt resource value: 0x7f070175
			public const int none = 2131165557;
			
			// aapt resource value: 0x7f070176
			public const int normal = 2131165558;
			
			// aapt resource value: 0x7f070083
			public const int NotificationRootLayout = 2131165315;
			
			// aapt resource value: 0x7f07017a
			public const int notificationsettingslayout = 2131165562;
			
			// aapt resource value: 0x7f070084
			public const int NotificationSettingsScheduleLayout = 2131165316;
			
			// aapt resource value: 0x7f070085
			public const int NotificationsSetupLayout = 2131165317;
			
			// aapt resource value: 0x7f070086
			public const int NotificationsTokenLayout = 2131165318;
			
			// aapt resource value: 0x7f070177
			public const int notification_background = 2131165559;
			
			// aapt resource value: 0x7f070178
			public const int notification_main_column = 2131165560;
			
			// aapt resource value: 0x7f070179
			public const int notification_main_column_container = 2131165561;
			
			// aapt resource value: 0x7f070087
			public const int OverviewProgressImage = 2131165319;
			
			// aapt resource value: 0x7f070088
			public const int OverviewProgressMessageLayout = 2131165320;
			
			// aapt resource value: 0x7f070089
			public const int OverviewProgressMessageTextView = 2131165321;
			
			// aapt resource value: 0x7f07017b
			public const int parentPanel = 2131165563;
			
			// aapt resource value: 0x7f07008a
			public const int PasswordRow = 2131165322;
			
			// aapt resource value: 0x7f07008b
			public const int PauseButton = 2131165323;
			
			// aapt resource value: 0x7f07008c
			public const int PlayPauseInPlayback = 2131165324;
			
			// aapt resource value: 0x7f07008d
			public const int PlaybackJumpBack = 2131165325;
			
			// aapt resource value: 0x7f07008e
			public const int PlaybackJumpBackSlider = 2131165326;
			
			// aapt resource value: 0x7f07008f
			public const int PlaybackJumpForward = 2131165327;
			
			// aapt resource value: 0x7f070090
			public const int PlaybackJumpForwardSlider = 2131165328;
			
			// aapt resource value: 0x7f070091
			public const int PlaybackLayout = 2131165329;
			
			// aapt resource value: 0x7f070092
			public const int PlaybackSeek = 2131165330;
			
			// aapt resource value: 0x7f070093
			public const int PlaybackTimeline = 2131165331;
			
			// aapt resource value: 0x7f070094
			public const int PlaybackTimestamp = 2131165332;
			
			// aapt resource value: 0x7f070095
			public const int PlayerModeTextView = 2131165333;
			
			// aapt resource value: 0x7f070096
			public const int PrivacyPolicy = 2131165334;
			
			// aapt resource value: 0x7f070097
			public const int ProgressMessageLayout = 2131165335;
			
			// aapt resource value: 0x7f070098
			public const int ProgressMessageTextView = 2131165336;
			
			// aapt resource value: 0x7f07017c
			public const int progress_circular = 2131165564;
			
			// aapt resource value: 0x7f07017d
			public const int progress_horizontal = 2131165565;
			
			// aapt resource value: 0x7f070099
			public const int ProtocolLabel = 2131165337;
			
			// aapt resource value: 0x7f07009a
			public const int PtzCommandProgressImage = 2131165338;
			
			// aapt resource value: 0x7f07009b
			public const int PtzGesturesDrawableSurface = 2131165339;
			
			// aapt resource value: 0x7f07009c
			public const int PtzModeLayout = 2131165340;
			
			// aapt resource value: 0x7f07009d
			public const int PtzSelectorPointer = 2131165341;
			
			// aapt resource value: 0x7f07009e
			public const int PtzSpeedTextView = 2131165342;
			
			// aapt resource value: 0x7f07017e
			public const int radio = 2131165566;
			
			// aapt resource value: 0x7f07009f
			public const int ResetToDefaultButton = 2131165343;
			
			// aapt resource value: 0x7f0700a0
			public const int ResumeButton = 2131165344;
			
			// aapt resource value: 0x7f0700a1
			public const int ResumeFromPauseButton = 2131165345;
			
			// aapt resource value: 0x7f07017f
			public const int right = 2131165567;
			
			// aapt resource value: 0x7f070180
			public const int right_icon = 2131165568;
			
			// aapt resource value: 0x7f070181
			public const int right_side = 2131165569;
			
			// aapt resource value: 0x7f0700a2
			public const int RootLayout = 2131165346;
			
			// aapt resource value: 0x7f0700a5
			public const int SaturdayButton = 2131165349;
			
			// aapt resource value: 0x7f0700a6
			public const int SaveButton = 2131165350;
			
			// aapt resource value: 0x7f0700a7
			public const int SaveLocatorUriButton = 2131165351;
			
			// aapt resource value: 0x7f0700a8
			public const int ScheduleBrowserImageAndText = 2131165352;
			
			// aapt resource value: 0x7f0700a9
			public const int ScheduleBrowserItemLayout = 2131165353;
			
			// aapt resource value: 0x7f0700aa
			public const int ScheduleBrowserLayout = 2131165354;
			
			// aapt resource value: 0x7f0700ab
			public const int ScheduleFooterLayout = 2131165355;
			
			// aapt resource value: 0x7f0700ac
			public const int ScheduleHeaderLayout = 2131165356;
			
			// aapt resource value: 0x7f0700ad
			public const int ScheduleList = 2131165357;
			
			// aapt resource value: 0x7f0700ae
			public const int ScheduleListLayout = 2131165358;
			
			// aapt resource value: 0x7f0700af
			public const int ScheduleSwitchLayout = 2131165359;
			
			// aapt resource value: 0x7f0700b0
			public const int ScheduleTextDetail = 2131165360;
			
			// aapt resource value: 0x7f0700b1
			public const int ScheduleTextNote = 2131165361;
			
			// aapt resource value: 0x7f0700b2
			public const int ScheduleTextView = 2131165362;
			
			// aapt resource value: 0x7f0700b3
			public const int ScheduleTitleLayout = 2131165363;
			
			// aapt resource value: 0x7f070182
			public const int screen = 2131165570;
			
			// aapt resource value: 0x7f070183
			public const int scrollIndicatorDown = 2131165571;
			
			// aapt resource value: 0x7f070184
			public const int scrollIndicatorUp = 2131165572;
			
			// aapt resource value: 0x7f070185
			public const int scrollView = 2131165573;
			
			// aapt resource value: 0x7f070186
			public const int search_badge = 2131165574;
			
			// aapt resource value: 0x7f070187
			public const int search_bar = 2131165575;
			
			// aapt resource value: 0x7f070188
			public const int search_button = 2131165576;
			
			// aapt resource value: 0x7f070189
			public const int search_close_btn = 2131165577;
			
			// aapt resource value: 0x7f07018a
			public const int search_edit_frame = 2131165578;
			
			// aapt resource value: 0x7f07018b
			public const int search_go_btn = 2131165579;
			
			// aapt resource value: 0x7f07018c
			public const int search_mag_icon = 2131165580;
			
			// aapt resource value: 0x7f07018d
			public const int search_plate = 2131165581;
			
			// aapt resource value: 0x7f07018e
			public const int search_src_text = 2131165582;
			
			// aapt resource value: 0x7f07018f
			public const int search_voice_btn = 2131165583;
			
			// aapt resource value: 0x7f0700b4
			public const int SecondPicker = 2131165364;
			
			// aapt resource value: 0x7f0700b5
			public const int SeekButton = 2131165365;
			
			// aapt resource value: 0x7f070190
			public const int select_dialog_listview = 2131165584;
			
			// aapt resource value: 0x7f0700b6
			public const int SendEngLogsButton = 2131165366;
			
			// aapt resource value: 0x7f0700b7
			public const int SendEngLogsLayout = 2131165367;
			
			// aapt resource value: 0x7f0700b8
			public const int SeparatorSetup1 = 2131165368;
			
			// aapt resource value: 0x7f0700b9
			public const int SeparatorSetup2 = 2131165369;
			
			// aapt resource value: 0x7f0700a3
			public const int SHIFT = 2131165347;
			
			// aapt resource value: 0x7f070191
			public const int shortcut = 2131165585;
			
			// aapt resource value: 0x7f070192
			public const int showCustom = 2131165586;
			
			// aapt resource value: 0x7f070193
			public const int showHome = 2131165587;
			
			// aapt resource value: 0x7f070194
			public const int showTitle = 2131165588;
			
			// aapt resource value: 0x7f0700ba
			public const int ShrinkButton = 2131165370;
			
			// aapt resource value: 0x7f0700bb
			public const int SlidingPanel = 2131165371;
			
			// aapt resource value: 0x7f0700bc
			public const int SnapshotButton = 2131165372;
			
			// aapt resource value: 0x7f070195
			public const int spacer = 2131165589;
			
			// aapt resource value: 0x7f0700bd
			public const int SplashScreenFooter = 2131165373;
			
			// aapt resource value: 0x7f0700be
			public const int SplashScreenLogo = 2131165374;
			
			// aapt resource value: 0x7f070196
			public const int split_action_bar = 2131165590;
			
			// aapt resource value: 0x7f070197
			public const int src_atop = 2131165591;
			
			// aapt resource value: 0x7f070198
			public const int src_in = 2131165592;
			
			// aapt resource value: 0x7f070199
			public const int src_over = 2131165593;
			
			// aapt resource value: 0x7f07019a
			public const int standard = 2131165594;
			
			// aapt resource value: 0x7f07019b
			public const int start = 2131165595;
			
			// aapt resource value: 0x7f0700bf
			public const int StartPicker = 2131165375;
			
			// aapt resource value: 0x7f0700c0
			public const int StartPtzModeButton = 2131165376;
			
			// aapt resource value: 0x7f0700c1
			public const int StatusRow = 2131165377;
			
			// aapt resource value: 0x7f07019c
			public const int status_bar_latest_event_content = 2131165596;
			
			// aapt resource value: 0x7f0700c2
			public const int StopPtzModeButton = 2131165378;
			
			// aapt resource value: 0x7f07019d
			public const int submenuarrow = 2131165597;
			
			// aapt resource value: 0x7f07019e
			public const int submit_area = 2131165598;
			
			// aapt resource value: 0x7f0700c3
			public const int SundayButton = 2131165379;
			
			// aapt resource value: 0x7f0700c4
			public const int SwitchAlwaysEnabled = 2131165380;
			
			// aapt resource value: 0x7f0700c5
			public const int SwitchDefaultLiveOverview = 2131165381;
			
			// aapt resource value: 0x7f0700c6
			public const int SwitchProdDevSetup = 2131165382;
			
			// aapt resource value: 0x7f0700c7
			public const int SwitchScheduleState = 2131165383;
			
			// aapt resource value: 0x7f0700c8
			public const int SwitchShowFrameResolution = 2131165384;
			
			// aapt resource value: 0x7f0700c9
			public const int SwitchUsageFeedback = 2131165385;
			
			// aapt resource value: 0x7f0700a4
			public const int SYM = 2131165348;
			
			// aapt resource value: 0x7f07019f
			public const int tabMode = 2131165599;
			
			// aapt resource value: 0x7f0701a0
			public const int tag_transition_group = 2131165600;
			
			// aapt resource value: 0x7f0701a1
			public const int tag_unhandled_key_event_manager = 2131165601;
			
			// aapt resource value: 0x7f0701a2
			public const int tag_unhandled_key_listeners = 2131165602;
			
			// aapt resource value: 0x7f0700ca
			public const int TermsOfService = 2131165386;
			
			// aapt resource value: 0x7f0701a3
			public const int test = 2131165603;
			
			// aapt resource value: 0x7f0700cb
			public const int TestModeCurrentLocatorAddress = 2131165387;
			
			// aapt resource value: 0x7f0700cc
			public const int TestModeDialogButtonsContent = 2131165388;
			
			// aapt resource value: 0x7f0700cd
			public const int TestModeDialogCancel = 2131165389;
			
			// aapt resource value: 0x7f0700ce
			public const int TestModeDialogErrorContent = 2131165390;
			
			// aapt resource value: 0x7f0700cf
			public const int TestModeDialogLocatorContent = 2131165391;
			
			// aapt resource value: 0x7f0700d0
			public const int TestModeDialogTitle = 2131165392;
			
			// aapt resource value: 0x7f0700d1
			public const int TestModeDialogURLContent = 2131165393;
			
			// aapt resource value: 0x7f0700d2
			public const int TestModeDialogValidate = 2131165394;
			
			// aapt resource value: 0x7f0700d3
			public const int TestModeDialogValidateContent = 2131165395;
			
			// aapt resource value: 0x7f0700d4
			public const int TestModeDialogValidateLabel = 2131165396;
			
			// aapt resource value: 0x7f0700d5
			public const int TestModeLocatorAddress = 2131165397;
			
			// aapt resource value: 0x7f0701a4
			public const int text = 2131165604;
			
			// aapt resource value: 0x7f0701a5
			public const int text2 = 2131165605;
			
			// aapt resource value: 0x7f0700d6
			public const int TextDate = 2131165398;
			
			// aapt resource value: 0x7f0701a6
			public const int textSpacerNoButtons = 2131165606;
			
			// aapt resource value: 0x7f0701a7
			public const int textSpacerNoTitle = 2131165607;
			
			// aapt resource value: 0x7f0700d7
			public const int TextTime = 2131165399;
			
			// aapt resource value: 0x7f0700d8
			public const int TextTzAbbreviation = 2131165400;
			
			// aapt resource value: 0x7f0700d9
			public const int ThursdayButton = 2131165401;
			
			// aapt resource value: 0x7f0701a8
			public const int tile1 = 2131165608;
			
			// aapt resource value: 0x7f0701a9
			public const int tile10 = 2131165609;
			
			// aapt resource value: 0x7f0701aa
			public const int tile11 = 2131165610;
			
			// aapt resource value: 0x7f0701ab
			public const int tile12 = 2131165611;
			
			// aapt resource value: 0x7f0701ac
			public const int tile13 = 2131165612;
			
			// aapt resource value: 0x7f0701ad
			public const int tile14 = 2131165613;
			
			// aapt resource value: 0x7f0701ae
			public const int tile15 = 2131165614;
			
			// aapt resource value: 0x7f0701af
			public const int tile16 = 2131165615;
			
			// aapt resource value: 0x7f0701b0
			public const int tile17 = 2131165616;
			
			// aapt resource value: 0x7f0701b1
			public const int tile18 = 2131165617;
			
			// aapt resource value: 0x7f0701b2
			public const int tile19 = 2131165618;
			
			// aapt resource value: 0x7f0701b3
			public const int tile2 = 2131165619;
			
			// aapt resource value: 0x7f0701b4
			public const int tile20 = 2131165620;
			
			// aapt resource value: 0x7f0701b5
			public const int tile21 = 2131165621;
			
			// aapt resource value: 0x7f0701b6
			public const int tile22 = 2131165622;
			
			// aapt resource value: 0x7f0701b7
			public const int tile23 = 2131165623;
			
			// aapt resource value: 0x7f0701b8
			public const int tile24 = 2131165624;
			
			// aapt resource value: 0x7f0701b9
			public const int tile25 = 2131165625;
			
			// aapt resource value: 0x7f0701ba
			public const int tile26 = 2131165626;
			
			// aapt resource value: 0x7f0701bb
			public const int tile27 = 2131165627;
			
			// aapt resource value: 0x7f0701bc
			public const int tile28 = 2131165628;
			
			// aapt resource value: 0x7f0701bd
			public const int tile29 = 2131165629;
			
			// aapt resource value: 0x7f0701be
			public const int tile3 = 2131165630;
			
			// aapt resource value: 0x7f0701bf
			public const int tile30 = 2131165631;
			
			// aapt resource value: 0x7f0701c0
			public const int tile31 = 2131165632;
			
			// aapt resource value: 0x7f0701c1
			public const int tile32 = 2131165633;
			
			// aapt resource value: 0x7f0701c2
			public const int tile33 = 2131165634;
			
			// aapt resource value: 0x7f0701c3
			public const int tile34 = 2131165635;
			
			// aapt resource value: 0x7f0701c4
			public const int tile35 = 2131165636;
			
			// aapt resource value: 0x7f0701c5
			public const int tile36 = 2131165637;
			
			// aapt resource value: 0x7f0701c6
			public const int tile37 = 2131165638;
			
			// aapt resource value: 0x7f0701c7
			public const int tile38 = 2131165639;
			
			// aapt resource value: 0x7f0701c8
			public const int tile39 = 2131165640;
			
			// aapt resource value: 0x7f0701c9
			public const int tile4 = 2131165641;
			
			// aapt resource value: 0x7f0701ca
			public const int tile40 = 2131165642;
			
			// aapt resource value: 0x7f0701cb
			public const int tile41 = 2131165643;
			
			// aapt resource value: 0x7f0701cc
			public const int tile42 = 2131165644;
			
			// aapt resource value: 0x7f0701cd
			public const int tile43 = 2131165645;
			
			// aapt resource value: 0x7f0701ce
			public const int tile44 = 2131165646;
			
			// aapt resource value: 0x7f0701cf
			public const int tile45 = 2131165647;
			
			// aapt resource value: 0x7f0701d0
			public const int tile46 = 2131165648;
			
			// aapt resource value: 0x7f0701d1
			public const int tile47 = 2131165649;
			
			// aapt resource value: 0x7f0701d2
			public const int tile48 = 2131165650;
			
			// aapt resource value: 0x7f0701d3
			public const int tile49 = 2131165651;
			
			// aapt resource value: 0x7f0701d4
			public const int tile5 = 2131165652;
			
			// aapt resource value: 0x7f0701d5
			public const int tile50 = 2131165653;
			
			// aapt resource value: 0x7f0701d6
			public const int tile51 = 2131165654;
			
			// aapt resource value: 0x7f0701d7
			public const int tile52 = 2131165655;
			
			// aapt resource value: 0x7f0701d8
			public const int tile53 = 2131165656;
			
			// aapt resource value: 0x7f0701d9
			public const int tile54 = 2131165657;
			
			// aapt resource value: 0x7f0701da
			public const int tile55 = 2131165658;
			
			// aapt resource value: 0x7f0701db
			public const int tile56 = 2131165659;
			
			// aapt resource value: 0x7f0701dc
			public const int tile57 = 2131165660;
			
			// aapt resource value: 0x7f0701dd
			public const int tile58 = 2131165661;
			
			// aapt resource value: 0x7f0701de
			public const int tile59 = 2131165662;
			
			// aapt resource value: 0x7f0701df
			public const int tile6 = 2131165663;
			
			// aapt resource value: 0x7f0701e0
			public const int tile60 = 2131165664;
			
			// aapt resource value: 0x7f0701e1
			public const int tile61 = 2131165665;
			
			// aapt resource value: 0x7f0701e2
			public const int tile62 = 2131165666;
			
			// aapt resource value: 0x7f0701e3
			public const int tile63 = 2131165667;
			
			// aapt resource value: 0x7f0701e4
			public const int tile64 = 2131165668;
			
			// aapt resource value: 0x7f0701e5
			public const int tile7 = 2131165669;
			
			// aapt resource value: 0x7f0701e6
			public const int tile8 = 2131165670;
			
			// aapt resource value: 0x7f0701e7
			public const int tile9 = 2131165671;
			
			// aapt resource value: 0x7f0700da
			public const int TileFooterControls = 2131165402;
			
			// aapt resource value: 0x7f0700db
			public const int TileFooterControlsSeparator = 2131165403;
			
			// aapt resource value: 0x7f0700dc
			public const int TileFooterLiveRightSideControls = 2131165404;
			
			// aapt resource value: 0x7f0700dd
			public const int TileFooterRightSideControls = 2131165405;
			
			// aapt resource value: 0x7f0700de
			public const int TileHeaderControls = 2131165406;
			
			// aapt resource value: 0x7f0700df
			public const int TileHeaderControlsSeparator = 2131165407;
			
			// aapt resource value: 0x7f0700e0
			public const int TileHeaderLayout = 2131165408;
			
			// aapt resource value: 0x7f0700e1
			public const int TileProgressImage = 2131165409;
			
			// aapt resource value: 0x7f0700e2
			public const int TileTitleLayout = 2131165410;
			
			// aapt resource value: 0x7f0701e8
			public const int time = 2131165672;
			
			// aapt resource value: 0x7f0700e3
			public const int TimePicker = 2131165411;
			
			// aapt resource value: 0x7f0700e4
			public const int TimeSelection = 2131165412;
			
			// aapt resource value: 0x7f0700e5
			public const int TimeSelectionBackground = 2131165413;
			
			// aapt resource value: 0x7f0701e9
			public const int title = 2131165673;
			
			// aapt resource value: 0x7f0700e6
			public const int TitleCopyright = 2131165414;
			
			// aapt resource value: 0x7f0701ea
			public const int titleDividerNoCustom = 2131165674;
			
			// aapt resource value: 0x7f0700e7
			public const int TitleVersion = 2131165415;
			
			// aapt resource value: 0x7f0701eb
			public const int title_template = 2131165675;
			
			// aapt resource value: 0x7f0700e8
			public const int TokenLabel = 2131165416;
			
			// aapt resource value: 0x7f0700e9
			public const int TokenTextbox = 2131165417;
			
			// aapt resource value: 0x7f0701ec
			public const int top = 2131165676;
			
			// aapt resource value: 0x7f0701ed
			public const int topPanel = 2131165677;
			
			// aapt resource value: 0x7f0700ea
			public const int TuesdayButton = 2131165418;
			
			// aapt resource value: 0x7f0701ee
			public const int uniform = 2131165678;
			
			// aapt resource value: 0x7f0701ef
			public const int up = 2131165679;
			
			// aapt resource value: 0x7f0701f0
			public const int useLogo = 2131165680;
			
			// aapt resource value: 0x7f0700eb
			public const int UsernameEditText = 2131165419;

			// aapt resource value: 0x7f0700ec
			public const int UsernameRow = 2131165420;
			
			// aapt resource value: 0x7f0700ed
			public const int Version = 2131165421;
			
			// aapt resource value: 0x7f0700ee
			public const int VerticalCenterLayout = 2131165422;
			
			// aapt resource value: 0x7f0700ef
			public const int VideoFrameImage = 2131165423;
			
			// aapt resource value: 0x7f0700f0
			public const int VideoLiveOverviewFrameImage = 2131165424;
			
			// aapt resource value: 0x7f0701f1
			public const int volume_item_container = 2131165681;
			
			// aapt resource value: 0x7f0700f1
			public const int WarningLayout = 2131165425;
			
			// aapt resource value: 0x7f0700f2
			public const int WarningText = 2131165426;
			
			// aapt resource value: 0x7f0700f3
			public const int WednesdayButton = 2131165427;
			
			// aapt resource value: 0x7f0701f2
			public const int wide = 2131165682;
			
			// aapt resource value: 0x7f0701f3
			public const int withText = 2131165683;
			
			// aapt resource value: 0x7f0701f4
			public const int wrap_content = 2131165684;
			
			// aapt resource value: 0x7f0700f4
			public const int ZoomFactor = 2131165428;
			
			// aapt resource value: 0x7f0700f5
			public const int ZoomLevel = 2131165429;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Integer {
			
			// aapt resource value: 0x7f080000
			public const int abc_config_activityDefaultDur = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int abc_config_activityShortDur = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int cancel_button_image_alpha = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int config_tooltipAnimTime = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int google_play_services_version = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int mr_controller_volume_group_list_animation_duration_ms = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int mr_controller_volume_group_list_fade_in_duration_ms = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int mr_controller_volume_group_list_fade_out_duration_ms = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int mr_update_routes_delay_ms = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int status_bar_notification_info_maxnum = 2131230729;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public partial class Interpolator {
			
			// aapt resource value: 0x7f090000
			public const int mr_fast_out_slow_in = 2131296256;
			
			// aapt resource value: 0x7f090001
			public const int mr_linear_out_slow_in = 2131296257;
			
			static Interpolator() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Interpolator() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f0a0000
			public const int abc_action_bar_title_item = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int abc_action_bar_up_container = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public const int abc_action_menu_item_layout = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public const int abc_action_menu_layout = 2131361795;
			
			// aapt resource value: 0x7f0a0004
			public const int abc_action_mode_bar = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public const int abc_action_mode_close_item_material = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public const int abc_activity_chooser_view = 2131361798;
			
			// aapt resource value: 0x7f0a0007
			public const int abc_activity_chooser_view_list_item = 2131361799;
			
			// aapt resource value: 0x7f0a0008
			public const int abc_alert_dialog_button_bar_material = 2131361800;
			
			// aapt resource value: 0x7f0a0009
			public const int abc_alert_dialog_material = 2131361801;
			
			// aapt resource value: 0x7f0a000a
			public const int abc_alert_dialog_title_material = 2131361802;
			
			// aapt resource value: 0x7f0a000b
			public const int abc_cascading_menu_item_layout = 2131361803;
			
			// aapt resource value: 0x7f0a000c
			public const int abc_dialog_title_material = 2131361804;
			
			// aapt resource value: 0x7f0a000d
			public const int abc_expanded_menu_layout = 2131361805;
			
			// aapt resource value: 0x7f0a000e
			public const int abc_list_menu_item_checkbox = 2131361806;
			
			// aapt resource value: 0x7f0a000f
			public const int abc_list_menu_item_icon = 2131361807;
			
			// aapt resource value: 0x7f0a0010
			public const int abc_list_menu_item_layout = 2131361808;
			
			// aapt resource value: 0x7f0a0011
			public const int abc_list_menu_item_radio = 2131361809;
			
			// aapt resource value: 0x7f0a0012
			public const int abc_popup_menu_header_item_layout = 2131361810;
			
			// aapt resource value: 0x7f0a0013
			public const int abc_popup_menu_item_layout = 2131361811;
			
			// aapt resource value: 0x7f0a0014
			public const int abc_screen_content_include = 2131361812;
			
			// aapt resource value: 0x7f0a0015
			public const int abc_screen_simple = 2131361813;
			
			// aapt resource value: 0x7f0a0016
			public const int abc_screen_simple_overlay_action_mode = 2131361814;
			
			// aapt resource value: 0x7f0a0017
			public const int abc_screen_toolbar = 2131361815;
			
			// aapt resource value: 0x7f0a0018
			public const int abc_search_dropdown_item_icons_2line = 2131361816;
			
			// aapt resource value: 0x7f0a0019
			public const int abc_search_view = 2131361817;
			
			// aapt resource value: 0x7f0a001a
			public const int abc_select_dialog_material = 2131361818;
			
			// aapt resource value: 0x7f0a001b
			public const int abc_tooltip = 2131361819;
			
			// aapt resource value: 0x7f0a001c
			public const int about = 2131361820;
			
			// aapt resource value: 0x7f0a001d
			public const int add_bookmark_dialog = 2131361821;
			
			// aapt resource value: 0x7f0a001e
			public const int addSchedule_dialog = 2131361822;
			
			// aapt resource value: 0x7f0a001f
			public const int debugmodeoptions = 2131361823;
			
			// aapt resource value: 0x7f0a0020
			public const int digitalzoom = 2131361824;
			
			// aapt resource value: 0x7f0a0021
			public const int entitybrowser = 2131361825;
			
			// aapt resource value: 0x7f0a0022
			public const int entitybrowser_listitem = 2131361826;
			
			// aapt resource value: 0x7f0a0023
			public const int entityFetcherDialog = 2131361827;
			
			// aapt resource value: 0x7f0a0024
			public const int fullscreen = 2131361828;
			
			// aapt resource value: 0x7f0a0025
			public const int live_monitoring_layout = 2131361829;
			
			// aapt resource value: 0x7f0a0026
			public const int live_overview_layout = 2131361830;
			
			// aapt resource value: 0x7f0a0027
			public const int live_ptz_tile = 2131361831;
			
			// aapt resource value: 0x7f0a0028
			public const int live_tile = 2131361832;
			
			// aapt resource value: 0x7f0a0029
			public const int logicalview = 2131361833;
			
			// aapt resource value: 0x7f0a002a
			public const int login = 2131361834;
			
			// aapt resource value: 0x7f0a002b
			public const int main = 2131361835;
			
			// aapt resource value: 0x7f0a002c
			public const int monitoring_layout = 2131361836;
			
			// aapt resource value: 0x7f0a002d
			public const int mr_cast_dialog = 2131361837;
			
			// aapt resource value: 0x7f0a002e
			public const int mr_cast_group_item = 2131361838;
			
			// aapt resource value: 0x7f0a002f
			public const int mr_cast_group_volume_item = 2131361839;
			
			// aapt resource value: 0x7f0a0030
			public const int mr_cast_media_metadata = 2131361840;
			
			// aapt resource value: 0x7f0a0031
			public const int mr_cast_route_item = 2131361841;
			
			// aapt resource value: 0x7f0a0032
			public const int mr_chooser_dialog = 2131361842;
			
			// aapt resource value: 0x7f0a0033
			public const int mr_chooser_list_item = 2131361843;
			
			// aapt resource value: 0x7f0a0034
			public const int mr_controller_material_dialog_b = 2131361844;
			
			// aapt resource value: 0x7f0a0035
			public const int mr_controller_volume_item = 2131361845;
			
			// aapt resource value: 0x7f0a0036
			public const int mr_dialog_header_item = 2131361846;
			
			// aapt resource value: 0x7f0a0037
			public const int mr_picker_dialog = 2131361847;
			
			// aapt resource value: 0x7f0a0038
			public const int mr_picker_route_item = 2131361848;
			
			// aapt resource value: 0x7f0a0039
			public const int mr_playback_control = 2131361849;
			
			// aapt resource value: 0x7f0a003a
			public const int mr_volume_control = 2131361850;
			
			// aapt resource value: 0x7f0a003b
			public const int notifcationschedulesbrowser = 2131361851;
			
			// aapt resource value: 0x7f0a003c
			public const int notification_action = 2131361852;
			
			// aapt resource value: 0x7f0a003d
			public const int notification_action_tombstone = 2131361853;
			
			// aapt resource value: 0x7f0a003e
			public const int notification_media_action = 2131361854;
			
			// aapt resource value: 0x7f0a003f
			public const int notification_media_cancel_action = 2131361855;
			
			// aapt resource value: 0x7f0a0040
			public const int notification_template_big_media = 2131361856;
			
			// aapt resource value: 0x7f0a0041
			public const int notification_template_big_media_custom = 2131361857;
			
			// aapt resource value: 0x7f0a0042
			public const int notification_template_big_media_narrow = 2131361858;
			
			// aapt resource value: 0x7f0a0043
			public const int notification_template_big_media_narrow_custom = 2131361859;
			
			// aapt resource value: 0x7f0a0044
			public const int notification_template_custom_big = 2131361860;
			
			// aapt resource value: 0x7f0a0045
			public const int notification_template_icon_group = 2131361861;
			
			// aapt resource value: 0x7f0a0046
			public const int notification_template_lines_media = 2131361862;
			
			// aapt resource value: 0x7f0a0047
			public const int notification_template_media = 2131361863;
			
			// aapt resource value: 0x7f0a0048
			public const int notification_template_media_custom = 2131361864;
			
			// aapt resource value: 0x7f0a0049
			public const int notification_template_part_chronometer = 2131361865;
			
			// aapt resource value: 0x7f0a004a
			public const int notification_template_part_time = 2131361866;
			
			// aapt resource value: 0x7f0a004c
			public const int notificationsettingsview = 2131361868;
			
			// aapt resource value: 0x7f0a004b
			public const int notificationsettings_layout = 2131361867;
			
			// aapt resource value: 0x7f0a004d
			public const int notificationssettings = 2131361869;
			
			// aapt resource value: 0x7f0a004e
			public const int oldplaybackseek = 2131361870;

			// aapt resource value: 0x7f0a0051
			public const int playbackseek = 2131361873;
			
			// aapt resource value: 0x7f0a004f
			public const int playback_monitoring_layout = 2131361871;
			
			// aapt resource value: 0x7f0a0050
			public const int playback_tile = 2131361872;
			
			// aapt resource value: 0x7f0a0052
			public const int ptz_mode = 2131361874;
			
			// aapt resource value: 0x7f0a0053
			public const int schedulebrowser_listitem = 2131361875;
			
			// aapt resource value: 0x7f0a0054
			public const int select_dialog_item_material = 2131361876;
			
			// aapt resource value: 0x7f0a0055
			public const int select_dialog_multichoice_material = 2131361877;
			
			// aapt resource value: 0x7f0a0056
			public const int select_dialog_singlechoice_material = 2131361878;
			
			// aapt resource value: 0x7f0a0057
			public const int settings = 2131361879;
			
			// aapt resource value: 0x7f0a0058
			public const int splashscreen = 2131361880;
			
			// aapt resource value: 0x7f0a0059
			public const int support_simple_spinner_dropdown_item = 2131361881;
			
			// aapt resource value: 0x7f0a005a
			public const int testModeDialog = 2131361882;
			
			// aapt resource value: 0x7f0a005b
			public const int timepickerwithseconds = 2131361883;
			
			// aapt resource value: 0x7f0a005c
			public const int zoomlevel = 2131361884;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
	}
}
#pragma warning restore 1591
