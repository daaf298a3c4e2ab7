#pragma warning disable 1591

namespace Lantedor.ScMobile.Android.Phone {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		public Resource() {
		}
		
		public partial class Animation {
			
			// aapt resource value: 0x7f040000
			public const int abc_fade_in = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int abc_fade_out = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int abc_slide_in_bottom = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int abc_slide_in_top = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int abc_slide_out_bottom = 2130968580;
			
			// aapt resource value: 0x7f040005
			public const int abc_slide_out_top = 2130968581;
			
			// aapt resource value: 0x7f040006
			public const int anim_in = 2130968582;
			
			// aapt resource value: 0x7f040007
			public const int anim_out = 2130968583;
			
			static Animation() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation() {
			}
		}
		
		public partial class Attribute {
			
			// aapt resource value: 0x7f010014
			public const int actionBarDivider = 2130771988;
			
			// aapt resource value: 0x7f010015
			public const int actionBarItemBackground = 2130771989;
			
			// aapt resource value: 0x7f010013
			public const int actionBarSize = 2130771987;
			
			// aapt resource value: 0x7f010011
			public const int actionBarSplitStyle = 2130771985;
			
			// aapt resource value: 0x7f010010
			public const int actionBarStyle = 2130771984;
			
			// aapt resource value: 0x7f01000d
			public const int actionBarTabBarStyle = 2130771981;
			
			// aapt resource value: 0x7f01000c
			public const int actionBarTabStyle = 2130771980;
			
			// aapt resource value: 0x7f01000e
			public const int actionBarTabTextStyle = 2130771982;
			
			// aapt resource value: 0x7f010012
			public const int actionBarWidgetTheme = 2130771986;
			
			// aapt resource value: 0x7f01001b
			public const int actionButtonStyle = 2130771995;
			
			// aapt resource value: 0x7f01004c
			public const int actionDropDownStyle = 2130772044;
			
			// aapt resource value: 0x7f010053
			public const int actionLayout = 2130772051;
			
			// aapt resource value: 0x7f010016
			public const int actionMenuTextAppearance = 2130771990;
			
			// aapt resource value: 0x7f010017
			public const int actionMenuTextColor = 2130771991;
			
			// aapt resource value: 0x7f010041
			public const int actionModeBackground = 2130772033;
			
			// aapt resource value: 0x7f010040
			public const int actionModeCloseButtonStyle = 2130772032;
			
			// aapt resource value: 0x7f010043
			public const int actionModeCloseDrawable = 2130772035;
			
			// aapt resource value: 0x7f010045
			public const int actionModeCopyDrawable = 2130772037;
			
			// aapt resource value: 0x7f010044
			public const int actionModeCutDrawable = 2130772036;
			
			// aapt resource value: 0x7f010049
			public const int actionModeFindDrawable = 2130772041;
			
			// aapt resource value: 0x7f010046
			public const int actionModePasteDrawable = 2130772038;
			
			// aapt resource value: 0x7f01004b
			public const int actionModePopupWindowStyle = 2130772043;
			
			// aapt resource value: 0x7f010047
			public const int actionModeSelectAllDrawable = 2130772039;
			
			// aapt resource value: 0x7f010048
			public const int actionModeShareDrawable = 2130772040;
			
			// aapt resource value: 0x7f010042
			public const int actionModeSplitBackground = 2130772034;
			
			// aapt resource value: 0x7f01003f
			public const int actionModeStyle = 2130772031;
			
			// aapt resource value: 0x7f01004a
			public const int actionModeWebSearchDrawable = 2130772042;
			
			// aapt resource value: 0x7f01000f
			public const int actionOverflowButtonStyle = 2130771983;
			
			// aapt resource value: 0x7f010055
			public const int actionProviderClass = 2130772053;
			
			// aapt resource value: 0x7f010054
			public const int actionViewClass = 2130772052;
			
			// aapt resource value: 0x7f010071
			public const int activityChooserViewStyle = 2130772081;
			
			// aapt resource value: 0x7f010073
			public const int adSize = 2130772083;
			
			// aapt resource value: 0x7f010074
			public const int adSizes = 2130772084;
			
			// aapt resource value: 0x7f010075
			public const int adUnitId = 2130772085;
			
			// aapt resource value: 0x7f010097
			public const int attachedslider = 2130772119;
			
			// aapt resource value: 0x7f010034
			public const int background = 2130772020;
			
			// aapt resource value: 0x7f010036
			public const int backgroundSplit = 2130772022;
			
			// aapt resource value: 0x7f010035
			public const int backgroundStacked = 2130772021;
			
			// aapt resource value: 0x7f01009c
			public const int bottomBound = 2130772124;
			
			// aapt resource value: 0x7f01001d
			public const int buttonBarButtonStyle = 2130771997;
			
			// aapt resource value: 0x7f01001c
			public const int buttonBarStyle = 2130771996;
			
			// aapt resource value: 0x7f01008b
			public const int buyButtonAppearance = 2130772107;
			
			// aapt resource value: 0x7f010088
			public const int buyButtonHeight = 2130772104;
			
			// aapt resource value: 0x7f01008a
			public const int buyButtonText = 2130772106;
			
			// aapt resource value: 0x7f010089
			public const int buyButtonWidth = 2130772105;
			
			// aapt resource value: 0x7f010077
			public const int cameraBearing = 2130772087;
			
			// aapt resource value: 0x7f010078
			public const int cameraTargetLat = 2130772088;
			
			// aapt resource value: 0x7f010079
			public const int cameraTargetLng = 2130772089;
			
			// aapt resource value: 0x7f01007a
			public const int cameraTilt = 2130772090;
			
			// aapt resource value: 0x7f01007b
			public const int cameraZoom = 2130772091;
			
			// aapt resource value: 0x7f010037
			public const int customNavigationLayout = 2130772023;
			
			// aapt resource value: 0x7f010059
			public const int disableChildrenWhenDisabled = 2130772057;
			
			// aapt resource value: 0x7f01002d
			public const int displayOptions = 2130772013;
			
			// aapt resource value: 0x7f010033
			public const int divider = 2130772019;
			
			// aapt resource value: 0x7f010020
			public const int dividerHorizontal = 2130772000;
			
			// aapt resource value: 0x7f01005b
			public const int dividerPadding = 2130772059;
			
			// aapt resource value: 0x7f01001f
			public const int dividerVertical = 2130771999;
			
			// aapt resource value: 0x7f010026
			public const int dropDownListViewStyle = 2130772006;
			
			// aapt resource value: 0x7f01004d
			public const int dropdownListPreferredItemHeight = 2130772045;
			
			// aapt resource value: 0x7f010085
			public const int environment = 2130772101;
			
			// aapt resource value: 0x7f010070
			public const int expandActivityOverflowButtonDrawable = 2130772080;
			
			// aapt resource value: 0x7f010000
			public const int externalRouteEnabledDrawable = 2130771968;
			
			// aapt resource value: 0x7f010087
			public const int fragmentMode = 2130772103;
			
			// aapt resource value: 0x7f010086
			public const int fragmentStyle = 2130772102;
			
			// aapt resource value: 0x7f01002b
			public const int height = 2130772011;
			
			// aapt resource value: 0x7f010018
			public const int homeAsUpIndicator = 2130771992;
			
			// aapt resource value: 0x7f010038
			public const int homeLayout = 2130772024;
			
			// aapt resource value: 0x7f010031
			public const int icon = 2130772017;
			
			// aapt resource value: 0x7f01005f
			public const int iconifiedByDefault = 2130772063;
			
			// aapt resource value: 0x7f01003a
			public const int indeterminateProgressStyle = 2130772026;
			
			// aapt resource value: 0x7f01006f
			public const int initialActivityCount = 2130772079;
			
			// aapt resource value: 0x7f01005e
			public const int isLightTheme = 2130772062;
			
			// aapt resource value: 0x7f01003c
			public const int itemPadding = 2130772028;
			
			// aapt resource value: 0x7f010099
			public const int leftBound = 2130772121;
			
			// aapt resource value: 0x7f010093
			public const int levelsdescription = 2130772115;
			
			// aapt resource value: 0x7f010051
			public const int listChoiceBackgroundIndicator = 2130772049;
			
			// aapt resource value: 0x7f010027
			public const int listPopupWindowStyle = 2130772007;
			
			// aapt resource value: 0x7f010021
			public const int listPreferredItemHeight = 2130772001;
			
			// aapt resource value: 0x7f010023
			public const int listPreferredItemHeightLarge = 2130772003;
			
			// aapt resource value: 0x7f010022
			public const int listPreferredItemHeightSmall = 2130772002;
			
			// aapt resource value: 0x7f010024
			public const int listPreferredItemPaddingLeft = 2130772004;
			
			// aapt resource value: 0x7f010025
			public const int listPreferredItemPaddingRight = 2130772005;
			
			// aapt resource value: 0x7f010032
			public const int logo = 2130772018;
			
			// aapt resource value: 0x7f010076
			public const int mapType = 2130772086;
			
			// aapt resource value: 0x7f01008e
			public const int maskedWalletDetailsBackground = 2130772110;
			
			// aapt resource value: 0x7f010090
			public const int maskedWalletDetailsButtonBackground = 2130772112;
			
			// aapt resource value: 0x7f01008f
			public const int maskedWalletDetailsButtonTextAppearance = 2130772111;
			
			// aapt resource value: 0x7f01008d
			public const int maskedWalletDetailsHeaderTextAppearance = 2130772109;
			
			// aapt resource value: 0x7f010092
			public const int maskedWalletDetailsLogoImageType = 2130772114;
			
			// aapt resource value: 0x7f010091
			public const int maskedWalletDetailsLogoTextColor = 2130772113;
			
			// aapt resource value: 0x7f01008c
			public const int maskedWalletDetailsTextAppearance = 2130772108;
			
			// aapt resource value: 0x7f010001
			public const int mediaRouteButtonStyle = 2130771969;
			
			// aapt resource value: 0x7f010003
			public const int mediaRouteConnectingDrawable = 2130771971;
			
			// aapt resource value: 0x7f010002
			public const int mediaRouteOffDrawable = 2130771970;
			
			// aapt resource value: 0x7f010004
			public const int mediaRouteOnDrawable = 2130771972;
			
			// aapt resource value: 0x7f01002c
			public const int navigationMode = 2130772012;
			
			// aapt resource value: 0x7f010098
			public const int numberofdays = 2130772120;
			
			// aapt resource value: 0x7f01003e
			public const int paddingEnd = 2130772030;
			
			// aapt resource value: 0x7f01003d
			public const int paddingStart = 2130772029;
			
			// aapt resource value: 0x7f010050
			public const int panelMenuListTheme = 2130772048;
			
			// aapt resource value: 0x7f01004f
			public const int panelMenuListWidth = 2130772047;
			
			// aapt resource value: 0x7f01004e
			public const int popupMenuStyle = 2130772046;
			
			// aapt resource value: 0x7f010058
			public const int popupPromptView = 2130772056;
			
			// aapt resource value: 0x7f01003b
			public const int progressBarPadding = 2130772027;
			
			// aapt resource value: 0x7f010039
			public const int progressBarStyle = 2130772025;
			
			// aapt resource value: 0x7f010056
			public const int prompt = 2130772054;
			
			// aapt resource value: 0x7f010060
			public const int queryHint = 2130772064;
			
			// aapt resource value: 0x7f01009b
			public const int rightBound = 2130772123;
			
			// aapt resource value: 0x7f010061
			public const int searchDropdownBackground = 2130772065;
			
			// aapt resource value: 0x7f01006a
			public const int searchResultListItemHeight = 2130772074;
			
			// aapt resource value: 0x7f01006e
			public const int searchViewAutoCompleteTextView = 2130772078;
			
			// aapt resource value: 0x7f010062
			public const int searchViewCloseIcon = 2130772066;
			
			// aapt resource value: 0x7f010066
			public const int searchViewEditQuery = 2130772070;
			
			// aapt resource value: 0x7f010067
			public const int searchViewEditQueryBackground = 2130772071;
			
			// aapt resource value: 0x7f010063
			public const int searchViewGoIcon = 2130772067;
			
			// aapt resource value: 0x7f010064
			public const int searchViewSearchIcon = 2130772068;
			
			// aapt resource value: 0x7f010068
			public const int searchViewTextField = 2130772072;
			
			// aapt resource value: 0x7f010069
			public const int searchViewTextFieldRight = 2130772073;
			
			// aapt resource value: 0x7f010065
			public const int searchViewVoiceIcon = 2130772069;
			
			// aapt resource value: 0x7f01001e
			public const int selectableItemBackground = 2130771998;
			
			// aapt resource value: 0x7f010052
			public const int showAsAction = 2130772050;
			
			// aapt resource value: 0x7f01005a
			public const int showDividers = 2130772058;
			
			// aapt resource value: 0x7f010094
			public const int slider = 2130772116;
			
			// aapt resource value: 0x7f01005d
			public const int spinnerDropDownItemStyle = 2130772061;
			
			// aapt resource value: 0x7f010057
			public const int spinnerMode = 2130772055;
			
			// aapt resource value: 0x7f01005c
			public const int spinnerStyle = 2130772060;
			
			// aapt resource value: 0x7f01002e
			public const int subtitle = 2130772014;
			
			// aapt resource value: 0x7f010030
			public const int subtitleTextStyle = 2130772016;
			
			// aapt resource value: 0x7f010072
			public const int textAllCaps = 2130772082;
			
			// aapt resource value: 0x7f010019
			public const int textAppearanceLargePopupMenu = 2130771993;
			
			// aapt resource value: 0x7f010028
			public const int textAppearanceListItem = 2130772008;
			
			// aapt resource value: 0x7f010029
			public const int textAppearanceListItemSmall = 2130772009;
			
			// aapt resource value: 0x7f01006c
			public const int textAppearanceSearchResultSubtitle = 2130772076;
			
			// aapt resource value: 0x7f01006b
			public const int textAppearanceSearchResultTitle = 2130772075;
			
			// aapt resource value: 0x7f01001a
			public const int textAppearanceSmallPopupMenu = 2130771994;
			
			// aapt resource value: 0x7f01006d
			public const int textColorSearchUrl = 2130772077;
			
			// aapt resource value: 0x7f010084
			public const int theme = 2130772100;
			
			// aapt resource value: 0x7f010096
			public const int ticker = 2130772118;
			
			// aapt resource value: 0x7f010095
			public const int tickerguide = 2130772117;
			
			// aapt resource value: 0x7f01002a
			public const int title = 2130772010;
			
			// aapt resource value: 0x7f01002f
			public const int titleTextStyle = 2130772015;
			
			// aapt resource value: 0x7f01009a
			public const int topBound = 2130772122;
			
			// aapt resource value: 0x7f01007c
			public const int uiCompass = 2130772092;
			
			// aapt resource value: 0x7f01007d
			public const int uiRotateGestures = 2130772093;
			
			// aapt resource value: 0x7f01007e
			public const int uiScrollGestures = 2130772094;
			
			// aapt resource value: 0x7f01007f
			public const int uiTiltGestures = 2130772095;
			
			// aapt resource value: 0x7f010080
			public const int uiZoomControls = 2130772096;
			
			// aapt resource value: 0x7f010081
			public const int uiZoomGestures = 2130772097;
			
			// aapt resource value: 0x7f010082
			public const int useViewLifecycle = 2130772098;
			
			// aapt resource value: 0x7f010005
			public const int windowActionBar = 2130771973;
			
			// aapt resource value: 0x7f010006
			public const int windowActionBarOverlay = 2130771974;
			
			// aapt resource value: 0x7f01000b
			public const int windowFixedHeightMajor = 2130771979;
			
			// aapt resource value: 0x7f010009
			public const int windowFixedHeightMinor = 2130771977;
			
			// aapt resource value: 0x7f010008
			public const int windowFixedWidthMajor = 2130771976;
			
			// aapt resource value: 0x7f01000a
			public const int windowFixedWidthMinor = 2130771978;
			
			// aapt resource value: 0x7f010007
			public const int windowSplitActionBar = 2130771975;
			
			// aapt resource value: 0x7f010083
			public const int zOrderOnTop = 2130772099;
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public partial class Boolean {
			
			// aapt resource value: 0x7f070000
			public const int abc_action_bar_embed_tabs_pre_jb = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int abc_action_bar_expanded_action_views_exclusive = 2131165185;
			
			// aapt resource value: 0x7f070005
			public const int abc_config_actionMenuItemAllCaps = 2131165189;
			
			// aapt resource value: 0x7f070004
			public const int abc_config_allowActionMenuItemTextWithIcon = 2131165188;
			
			// aapt resource value: 0x7f070003
			public const int abc_config_showMenuShortcutsWhenKeyboardPresent = 2131165187;
			
			// aapt resource value: 0x7f070002
			public const int abc_split_action_bar_is_narrow = 2131165186;
			
			static Boolean() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Boolean() {
			}
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7f08004e
			public const int abc_search_url_text_holo = 2131230798;
			
			// aapt resource value: 0x7f080000
			public const int abc_search_url_text_normal = 2131230720;
			
			// aapt resource value: 0x7f080002
			public const int abc_search_url_text_pressed = 2131230722;
			
			// aapt resource value: 0x7f080001
			public const int abc_search_url_text_selected = 2131230721;
			
			// aapt resource value: 0x7f08004f
			public const int button_dark_text = 2131230799;
			
			// aapt resource value: 0x7f080050
			public const int button_text = 2131230800;
			
			// aapt resource value: 0x7f080051
			public const int cancelbutton_text = 2131230801;
			
			// aapt resource value: 0x7f08000c
			public const int common_action_bar_splitter = 2131230732;
			
			// aapt resource value: 0x7f080003
			public const int common_signin_btn_dark_text_default = 2131230723;
			
			// aapt resource value: 0x7f080005
			public const int common_signin_btn_dark_text_disabled = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int common_signin_btn_dark_text_focused = 2131230726;
			
			// aapt resource value: 0x7f080004
			public const int common_signin_btn_dark_text_pressed = 2131230724;
			
			// aapt resource value: 0x7f08000b
			public const int common_signin_btn_default_background = 2131230731;
			
			// aapt resource value: 0x7f080007
			public const int common_signin_btn_light_text_default = 2131230727;
			
			// aapt resource value: 0x7f080009
			public const int common_signin_btn_light_text_disabled = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int common_signin_btn_light_text_focused = 2131230730;
			
			// aapt resource value: 0x7f080008
			public const int common_signin_btn_light_text_pressed = 2131230728;
			
			// aapt resource value: 0x7f080052
			public const int common_signin_btn_text_dark = 2131230802;
			
			// aapt resource value: 0x7f080053
			public const int common_signin_btn_text_light = 2131230803;
			
			// aapt resource value: 0x7f08001d
			public const int lantedor_mobile_almostblack_0Percent = 2131230749;
			
			// aapt resource value: 0x7f080025
			public const int lantedor_mobile_almostblack_100Percent = 2131230757;
			
			// aapt resource value: 0x7f08001e
			public const int lantedor_mobile_almostblack_13Percent = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int lantedor_mobile_almostblack_20Percent = 2131230751;
			
			// aapt resource value: 0x7f080020
			public const int lantedor_mobile_almostblack_26Percent = 2131230752;
			
			// aapt resource value: 0x7f080021
			public const int lantedor_mobile_almostblack_40Percent = 2131230753;
			
			// aapt resource value: 0x7f080022
			public const int lantedor_mobile_almostblack_53Percent = 2131230754;
			
			// aapt resource value: 0x7f080023
			public const int lantedor_mobile_almostblack_60Percent = 2131230755;
			
			// aapt resource value: 0x7f080024
			public const int lantedor_mobile_almostblack_73Percent = 2131230756;
			
			// aapt resource value: 0x7f08003e
			public const int lantedor_mobile_babyblue_100Percent = 2131230782;
			
			// aapt resource value: 0x7f08001c
			public const int lantedor_mobile_black_100Percent = 2131230748;
			
			// aapt resource value: 0x7f08001a
			public const int lantedor_mobile_black_50Percent = 2131230746;
			
			// aapt resource value: 0x7f08001b
			public const int lantedor_mobile_black_66Percent = 2131230747;
			
			// aapt resource value: 0x7f080043
			public const int lantedor_mobile_blue_100Percent = 2131230787;
			
			// aapt resource value: 0x7f08003d
			public const int lantedor_mobile_bluegreen_100Percent = 2131230781;
			
			// aapt resource value: 0x7f08003c
			public const int lantedor_mobile_bluegreen_40Percent = 2131230780;
			
			// aapt resource value: 0x7f08003f
			public const int lantedor_mobile_darkbluegray_100Percent = 2131230783;
			
			// aapt resource value: 0x7f08002c
			public const int lantedor_mobile_darkgray_100Percent = 2131230764;
			
			// aapt resource value: 0x7f08002b
			public const int lantedor_mobile_darkgray_50Percent = 2131230763;
			
			// aapt resource value: 0x7f08004d
			public const int lantedor_mobile_darkorange_100Percent = 2131230797;
			
			// aapt resource value: 0x7f080048
			public const int lantedor_mobile_darkred_100Percent = 2131230792;
			
			// aapt resource value: 0x7f08002d
			public const int lantedor_mobile_gray_20Percent = 2131230765;
			
			// aapt resource value: 0x7f08002e
			public const int lantedor_mobile_gray_26Percent = 2131230766;
			
			// aapt resource value: 0x7f08002f
			public const int lantedor_mobile_gray_40Percent = 2131230767;
			
			// aapt resource value: 0x7f080030
			public const int lantedor_mobile_gray_53Percent = 2131230768;
			
			// aapt resource value: 0x7f080036
			public const int lantedor_mobile_gray2_100Percent = 2131230774;
			
			// aapt resource value: 0x7f080037
			public const int lantedor_mobile_gray3_100Percent = 2131230775;
			
			// aapt resource value: 0x7f080039
			public const int lantedor_mobile_gray4_100Percent = 2131230777;
			
			// aapt resource value: 0x7f080038
			public const int lantedor_mobile_gray4_53Percent = 2131230776;
			
			// aapt resource value: 0x7f08003a
			public const int lantedor_mobile_graygreen_13Percent = 2131230778;
			
			// aapt resource value: 0x7f08003b
			public const int lantedor_mobile_graygreen_26Percent = 2131230779;
			
			// aapt resource value: 0x7f08004c
			public const int lantedor_mobile_green_100Percent = 2131230796;
			
			// aapt resource value: 0x7f080029
			public const int lantedor_mobile_kindawhite_100Percent = 2131230761;
			
			// aapt resource value: 0x7f080027
			public const int lantedor_mobile_kindawhite_13Percent = 2131230759;
			
			// aapt resource value: 0x7f080028
			public const int lantedor_mobile_kindawhite_66Percent = 2131230760;
			
			// aapt resource value: 0x7f080042
			public const int lantedor_mobile_lightblue_100Percent = 2131230786;
			
			// aapt resource value: 0x7f080044
			public const int lantedor_mobile_lightblue2_100Percent = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int lantedor_mobile_lightblue3_50Percent = 2131230789;
			
			// aapt resource value: 0x7f080040
			public const int lantedor_mobile_lightbluegray_100Percent = 2131230784;
			
			// aapt resource value: 0x7f080041
			public const int lantedor_mobile_lightbluegray2_100Percent = 2131230785;
			
			// aapt resource value: 0x7f080034
			public const int lantedor_mobile_lightgray_100Percent = 2131230772;
			
			// aapt resource value: 0x7f080031
			public const int lantedor_mobile_lightgray_13Percent = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int lantedor_mobile_lightgray_40Percent = 2131230770;
			
			// aapt resource value: 0x7f080033
			public const int lantedor_mobile_lightgray_53Percent = 2131230771;
			
			// aapt resource value: 0x7f080049
			public const int lantedor_mobile_prettymuchred_100Percent = 2131230793;
			
			// aapt resource value: 0x7f080026
			public const int lantedor_mobile_prettymuchwhite_100Percent = 2131230758;
			
			// aapt resource value: 0x7f08004b
			public const int lantedor_mobile_purple_100Percent = 2131230795;
			
			// aapt resource value: 0x7f080046
			public const int lantedor_mobile_red_100Percent = 2131230790;
			
			// aapt resource value: 0x7f080047
			public const int lantedor_mobile_red2_100Percent = 2131230791;
			
			// aapt resource value: 0x7f08004a
			public const int lantedor_mobile_redwine_60Percent = 2131230794;
			
			// aapt resource value: 0x7f080035
			public const int lantedor_mobile_verylightgray_100Percent = 2131230773;
			
			// aapt resource value: 0x7f08002a
			public const int lantedor_mobile_white_100Percent = 2131230762;
			
			// aapt resource value: 0x7f080012
			public const int wallet_bright_foreground_disabled_holo_light = 2131230738;
			
			// aapt resource value: 0x7f08000d
			public const int wallet_bright_foreground_holo_dark = 2131230733;
			
			// aapt resource value: 0x7f080013
			public const int wallet_bright_foreground_holo_light = 2131230739;
			
			// aapt resource value: 0x7f08000f
			public const int wallet_dim_foreground_disabled_holo_dark = 2131230735;
			
			// aapt resource value: 0x7f08000e
			public const int wallet_dim_foreground_holo_dark = 2131230734;
			
			// aapt resource value: 0x7f080011
			public const int wallet_dim_foreground_inverse_disabled_holo_dark = 2131230737;
			
			// aapt resource value: 0x7f080010
			public const int wallet_dim_foreground_inverse_holo_dark = 2131230736;
			
			// aapt resource value: 0x7f080017
			public const int wallet_highlighted_text_holo_dark = 2131230743;
			
			// aapt resource value: 0x7f080016
			public const int wallet_highlighted_text_holo_light = 2131230742;
			
			// aapt resource value: 0x7f080015
			public const int wallet_hint_foreground_holo_dark = 2131230741;
			
			// aapt resource value: 0x7f080014
			public const int wallet_hint_foreground_holo_light = 2131230740;
			
			// aapt resource value: 0x7f080018
			public const int wallet_holo_blue_light = 2131230744;
			
			// aapt resource value: 0x7f080019
			public const int wallet_link_text_light = 2131230745;
			
			// aapt resource value: 0x7f080054
			public const int wallet_primary_text_holo_light = 2131230804;
			
			// aapt resource value: 0x7f080055
			public const int wallet_secondary_text_holo_dark = 2131230805;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Dimension {
			
			// aapt resource value: 0x7f090002
			public const int abc_action_bar_default_height = 2131296258;
			
			// aapt resource value: 0x7f090003
			public const int abc_action_bar_icon_vertical_padding = 2131296259;
			
			// aapt resource value: 0x7f09000a
			public const int abc_action_bar_progress_bar_size = 2131296266;
			
			// aapt resource value: 0x7f090009
			public const int abc_action_bar_stacked_max_height = 2131296265;
			
			// aapt resource value: 0x7f090001
			public const int abc_action_bar_stacked_tab_max_width = 2131296257;
			
			// aapt resource value: 0x7f090007
			public const int abc_action_bar_subtitle_bottom_margin = 2131296263;
			
			// aapt resource value: 0x7f090005
			public const int abc_action_bar_subtitle_text_size = 2131296261;
			
			// aapt resource value: 0x7f090006
			public const int abc_action_bar_subtitle_top_margin = 2131296262;
			
			// aapt resource value: 0x7f090004
			public const int abc_action_bar_title_text_size = 2131296260;
			
			// aapt resource value: 0x7f090008
			public const int abc_action_button_min_width = 2131296264;
			
			// aapt resource value: 0x7f090000
			public const int abc_config_prefDialogWidth = 2131296256;
			
			// aapt resource value: 0x7f090010
			public const int abc_dropdownitem_icon_width = 2131296272;
			
			// aapt resource value: 0x7f09000e
			public const int abc_dropdownitem_text_padding_left = 2131296270;
			
			// aapt resource value: 0x7f09000f
			public const int abc_dropdownitem_text_padding_right = 2131296271;
			
			// aapt resource value: 0x7f09000b
			public const int abc_panel_menu_list_width = 2131296267;
			
			// aapt resource value: 0x7f09000d
			public const int abc_search_view_preferred_width = 2131296269;
			
			// aapt resource value: 0x7f09000c
			public const int abc_search_view_text_min_width = 2131296268;
			
			// aapt resource value: 0x7f090013
			public const int dialog_fixed_height_major = 2131296275;
			
			// aapt resource value: 0x7f090014
			public const int dialog_fixed_height_minor = 2131296276;
			
			// aapt resource value: 0x7f090011
			public const int dialog_fixed_width_major = 2131296273;
			
			// aapt resource value: 0x7f090012
			public const int dialog_fixed_width_minor = 2131296274;
			
			// aapt resource value: 0x7f090024
			public const int ptz_centeronclick_progress_size = 2131296292;
			
			// aapt resource value: 0x7f090022
			public const int ptz_pantilt_arrow_height = 2131296290;
			
			// aapt resource value: 0x7f09001c
			public const int ptz_pantilt_arrow_stroke = 2131296284;
			
			// aapt resource value: 0x7f090021
			public const int ptz_pantilt_arrow_width = 2131296289;
			
			// aapt resource value: 0x7f09001f
			public const int ptz_pantilt_circle_stroke = 2131296287;
			
			// aapt resource value: 0x7f090020
			public const int ptz_pantilt_directiondelimiter_stroke = 2131296288;
			
			// aapt resource value: 0x7f09001e
			public const int ptz_pantilt_largecircle_radius = 2131296286;
			
			// aapt resource value: 0x7f090023
			public const int ptz_pantilt_progress_size = 2131296291;
			
			// aapt resource value: 0x7f09001d
			public const int ptz_pantilt_smallcircle_radius = 2131296285;
			
			// aapt resource value: 0x7f090019
			public const int ptz_preset_circle_radius = 2131296281;
			
			// aapt resource value: 0x7f09001a
			public const int ptz_preset_circle_stroke = 2131296282;
			
			// aapt resource value: 0x7f09001b
			public const int ptz_preset_progress_size = 2131296283;
			
			// aapt resource value: 0x7f090015
			public const int ptz_zoom_circle_radius = 2131296277;
			
			// aapt resource value: 0x7f090016
			public const int ptz_zoom_circle_stroke = 2131296278;
			
			// aapt resource value: 0x7f090018
			public const int ptz_zoom_plus_size = 2131296280;
			
			// aapt resource value: 0x7f090017
			public const int ptz_zoom_plus_stroke = 2131296279;
			
			static Dimension() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension() {
			}
		}
	}
}
#pragma warning restore 1591
