#pragma warning disable 1591

namespace Lantedor.ScMobile.Android.Phone
{
	public partial class Resource
	{
		
		/// <summary>
		/// Holds the integer ID of every drawable resource in the app, one const field per resource
		/// name. Each value follows the Android resource ID layout 0xPPTTEEEE: package byte 0x7f
		/// (the app's own package), type byte 0x02 (drawables here), then a 16-bit entry index. The
		/// index runs from 0x0000 and rises by one per name in sorted order. For example,
		/// add_bookmark is 0x7f020057: 0x7f020000 is 2130837504, and 0x57 is 87, so the value is
		/// 2130837504 + 87 = 2130837591. The decimal value and the hex in each comment must always
		/// match. Adding, removing or renaming an image shifts the index of every later name. So
		/// the fields are regenerated as a set, and no single value should be copied or
		/// hand-edited. Names must stay valid C# identifiers and be unique within this class,
		/// because each maps one-to-one to a resource file name. The enclosing Resource class is
		/// partial, so other resource kinds can live as sibling nested classes in other files
		/// without touching this one.
		/// </summary>
		public class Drawable
		{
			
			// aapt resource value: 0x7f020000
			public const int abc_ab_bottom_solid_dark_holo = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int abc_ab_bottom_solid_light_holo = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int abc_ab_bottom_transparent_dark_holo = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int abc_ab_bottom_transparent_light_holo = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int abc_ab_share_pack_holo_dark = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int abc_ab_share_pack_holo_light = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int abc_ab_solid_dark_holo = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int abc_ab_solid_light_holo = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int abc_ab_stacked_solid_dark_holo = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int abc_ab_stacked_solid_light_holo = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int abc_ab_stacked_transparent_dark_holo = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int abc_ab_stacked_transparent_light_holo = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int abc_ab_transparent_dark_holo = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int abc_ab_transparent_light_holo = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int abc_cab_background_bottom_holo_dark = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int abc_cab_background_bottom_holo_light = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int abc_cab_background_top_holo_dark = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int abc_cab_background_top_holo_light = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int abc_ic_ab_back_holo_dark = 2130837522;
			
			// aapt resource value: 0x7f020013
			public const int abc_ic_ab_back_holo_light = 2130837523;
			
			// aapt resource value: 0x7f020014
			public const int abc_ic_cab_done_holo_dark = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int abc_ic_cab_done_holo_light = 2130837525;
			
			// aapt resource value: 0x7f020016
			public const int abc_ic_clear = 2130837526;
			
			// aapt resource value: 0x7f020017
			public const int abc_ic_clear_disabled = 2130837527;
			
			// aapt resource value: 0x7f020018
			public const int abc_ic_clear_holo_light = 2130837528;
			
			// aapt resource value: 0x7f020019
			public const int abc_ic_clear_normal = 2130837529;
			
			// aapt resource value: 0x7f02001a
			public const int abc_ic_clear_search_api_disabled_holo_light = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int abc_ic_clear_search_api_holo_light = 2130837531;
			
			// aapt resource value: 0x7f02001c
			public const int abc_ic_commit_search_api_holo_dark = 2130837532;
			
			// aapt resource value: 0x7f02001d
			public const int abc_ic_commit_search_api_holo_light = 2130837533;
			
			// aapt resource value: 0x7f02001e
			public const int abc_ic_go = 2130837534;
			
			// aapt resource value: 0x7f02001f
			public const int abc_ic_go_search_api_holo_light = 2130837535;
			
			// aapt resource value: 0x7f020020
			public const int abc_ic_menu_moreoverflow_normal_holo_dark = 2130837536;
			
			// aapt resource value: 0x7f020021
			public const int abc_ic_menu_moreoverflow_normal_holo_light = 2130837537;
			
			// aapt resource value: 0x7f020022
			public const int abc_ic_menu_share_holo_dark = 2130837538;
			
			// aapt resource value: 0x7f020023
			public const int abc_ic_menu_share_holo_light = 2130837539;
			
			// aapt resource value: 0x7f020024
			public const int abc_ic_search = 2130837540;
			
			// aapt resource value: 0x7f020025
			public const int abc_ic_search_api_holo_light = 2130837541;
			
			// aapt resource value: 0x7f020026
			public const int abc_ic_voice_search = 2130837542;
			
			// aapt resource value: 0x7f020027
			public const int abc_ic_voice_search_api_holo_light = 2130837543;
			
			// aapt resource value: 0x7f020028
			public const int abc_item_background_holo_dark = 2130837544;
			
			// aapt resource value: 0x7f020029
			public const int abc_item_background_holo_light = 2130837545;
			
			// aapt resource value: 0x7f02002a
			public const int abc_list_divider_holo_dark = 2130837546;
			
			// aapt resource value: 0x7f02002b
			public const int abc_list_divider_holo_light = 2130837547;
			
			// aapt resource value: 0x7f02002c
			public const int abc_list_focused_holo = 2130837548;
			
			// aapt resource value: 0x7f02002d
			public const int abc_list_longpressed_holo = 2130837549;
			
			// aapt resource value: 0x7f02002e
			public const int abc_list_pressed_holo_dark = 2130837550;
			
			// aapt resource value: 0x7f02002f
			public const int abc_list_pressed_holo_light = 2130837551;
			
			// aapt resource value: 0x7f020030
			public const int abc_list_selector_background_transition_holo_dark = 2130837552;
			
			// aapt resource value: 0x7f020031
			public const int abc_list_selector_background_transition_holo_light = 2130837553;
			
			// aapt resource value: 0x7f020032
			public const int abc_list_selector_disabled_holo_dark = 2130837554;
			
			// aapt resource value: 0x7f020033
			public const int abc_list_selector_disabled_holo_light = 2130837555;
			
			// aapt resource value: 0x7f020034
			public const int abc_list_selector_holo_dark = 2130837556;
			
			// aapt resource value: 0x7f020035
			public const int abc_list_selector_holo_light = 2130837557;
			
			// aapt resource value: 0x7f020036
			public const int abc_menu_dropdown_panel_holo_dark = 2130837558;
			
			// aapt resource value: 0x7f020037
			public const int abc_menu_dropdown_panel_holo_light = 2130837559;
			
			// aapt resource value: 0x7f020038
			public const int abc_menu_hardkey_panel_holo_dark = 2130837560;
			
			// aapt resource value: 0x7f020039
			public const int abc_menu_hardkey_panel_holo_light = 2130837561;
			
			// aapt resource value: 0x7f02003a
			public const int abc_search_dropdown_dark = 2130837562;
			
			// aapt resource value: 0x7f02003b
			public const int abc_search_dropdown_light = 2130837563;
			
			// aapt resource value: 0x7f02003c
			public const int abc_spinner_ab_default_holo_dark = 2130837564;
			
			// aapt resource value: 0x7f02003d
			public const int abc_spinner_ab_default_holo_light = 2130837565;
			
			// aapt resource value: 0x7f02003e
			public const int abc_spinner_ab_disabled_holo_dark = 2130837566;
			
			// aapt resource value: 0x7f02003f
			public const int abc_spinner_ab_disabled_holo_light = 2130837567;
			
			// aapt resource value: 0x7f020040
			public const int abc_spinner_ab_focused_holo_dark = 2130837568;
			
			// aapt resource value: 0x7f020041
			public const int abc_spinner_ab_focused_holo_light = 2130837569;
			
			// aapt resource value: 0x7f020042
			public const int abc_spinner_ab_holo_dark = 2130837570;
			
			// aapt resource value: 0x7f020043
			public const int abc_spinner_ab_holo_light = 2130837571;
			
			// aapt resource value: 0x7f020044
			public const int abc_spinner_ab_pressed_holo_dark = 2130837572;
			
			// aapt resource value: 0x7f020045
			public const int abc_spinner_ab_pressed_holo_light = 2130837573;
			
			// aapt resource value: 0x7f020046
			public const int abc_tab_indicator_ab_holo = 2130837574;
			
			// aapt resource value: 0x7f020047
			public const int abc_tab_selected_focused_holo = 2130837575;
			
			// aapt resource value: 0x7f020048
			public const int abc_tab_selected_holo = 2130837576;
			
			// aapt resource value: 0x7f020049
			public const int abc_tab_selected_pressed_holo = 2130837577;
			
			// aapt resource value: 0x7f02004a
			public const int abc_tab_unselected_pressed_holo = 2130837578;
			
			// aapt resource value: 0x7f02004b
			public const int abc_textfield_search_default_holo_dark = 2130837579;
			
			// aapt resource value: 0x7f02004c
			public const int abc_textfield_search_default_holo_light = 2130837580;
			
			// aapt resource value: 0x7f02004d
			public const int abc_textfield_search_right_default_holo_dark = 2130837581;
			
			// aapt resource value: 0x7f02004e
			public const int abc_textfield_search_right_default_holo_light = 2130837582;
			
			// aapt resource value: 0x7f02004f
			public const int abc_textfield_search_right_selected_holo_dark = 2130837583;
			
			// aapt resource value: 0x7f020050
			public const int abc_textfield_search_right_selected_holo_light = 2130837584;
			
			// aapt resource value: 0x7f020051
			public const int abc_textfield_search_selected_holo_dark = 2130837585;
			
			// aapt resource value: 0x7f020052
			public const int abc_textfield_search_selected_holo_light = 2130837586;
			
			// aapt resource value: 0x7f020053
			public const int abc_textfield_searchview_holo_dark = 2130837587;
			
			// aapt resource value: 0x7f020054
			public const int abc_textfield_searchview_holo_light = 2130837588;
			
			// aapt resource value: 0x7f020055
			public const int abc_textfield_searchview_right_holo_dark = 2130837589;
			
			// aapt resource value: 0x7f020056
			public const int abc_textfield_searchview_right_holo_light = 2130837590;
			
			// aapt resource value: 0x7f020057
			public const int add_bookmark = 2130837591;
			
			// aapt resource value: 0x7f020058
			public const int add_bookmark_disabled = 2130837592;
			
			// aapt resource value: 0x7f020059
			public const int add_bookmark_selector = 2130837593;
			
			// aapt resource value: 0x7f02005a
			public const int alarmmonitoring = 2130837594;
			
			// aapt resource value: 0x7f02005b
			public const int area64 = 2130837595;
			
			// aapt resource value: 0x7f02005c
			public const int autocomplete_listitem = 2130837596;
			
			// aapt resource value: 0x7f02005d
			public const int autocomplete_listitem_normal = 2130837597;
			
			// aapt resource value: 0x7f02005e
			public const int autocomplete_listitem_pressed = 2130837598;
			
			// aapt resource value: 0x7f02005f
			public const int autocomplete_listitembutton = 2130837599;
			
			// aapt resource value: 0x7f020060
			public const int available_recording = 2130837600;
			
			// aapt resource value: 0x7f020061
			public const int big_play = 2130837601;
			
			// aapt resource value: 0x7f020062
			public const int button = 2130837602;
			
			// aapt resource value: 0x7f020063
			public const int button_dark = 2130837603;
			
			// aapt resource value: 0x7f020064
			public const int camera256 = 2130837604;
			
			// aapt resource value: 0x7f020065
			public const int camera64 = 2130837605;
			
			// aapt resource value: 0x7f020066
			public const int cancelbutton = 2130837606;
			
			// aapt resource value: 0x7f020067
			public const int clock = 2130837607;
			
			// aapt resource value: 0x7f020068
			public const int clock_disabled = 2130837608;
			
			// aapt resource value: 0x7f020069
			public const int common_signin_btn_icon_dark = 2130837609;
			
			// aapt resource value: 0x7f02006a
			public const int common_signin_btn_icon_disabled_dark = 2130837610;
			
			// aapt resource value: 0x7f02006b
			public const int common_signin_btn_icon_disabled_focus_dark = 2130837611;
			
			// aapt resource value: 0x7f02006c
			public const int common_signin_btn_icon_disabled_focus_light = 2130837612;
			
			// aapt resource value: 0x7f02006d
			public const int common_signin_btn_icon_disabled_light = 2130837613;
			
			// aapt resource value: 0x7f02006e
			public const int common_signin_btn_icon_focus_dark = 2130837614;
			
			// aapt resource value: 0x7f02006f
			public const int common_signin_btn_icon_focus_light = 2130837615;
			
			// aapt resource value: 0x7f020070
			public const int common_signin_btn_icon_light = 2130837616;
			
			// aapt resource value: 0x7f020071
			public const int common_signin_btn_icon_normal_dark = 2130837617;
			
			// aapt resource value: 0x7f020072
			public const int common_signin_btn_icon_normal_light = 2130837618;
			
			// aapt resource value: 0x7f020073
			public const int common_signin_btn_icon_pressed_dark = 2130837619;
			
			// aapt resource value: 0x7f020074
			public const int common_signin_btn_icon_pressed_light = 2130837620;
			
			// aapt resource value: 0x7f020075
			public const int common_signin_btn_text_dark = 2130837621;
			
			// aapt resource value: 0x7f020076
			public const int common_signin_btn_text_disabled_dark = 2130837622;
			
			// aapt resource value: 0x7f020077
			public const int common_signin_btn_text_disabled_focus_dark = 2130837623;
			
			// aapt resource value: 0x7f020078
			public const int common_signin_btn_text_disabled_focus_light = 2130837624;
			
			// aapt resource value: 0x7f020079
			public const int common_signin_btn_text_disabled_light = 2130837625;
			
			// aapt resource value: 0x7f02007a
			public const int common_signin_btn_text_focus_dark = 2130837626;
			
			// aapt resource value: 0x7f02007b
			public const int common_signin_btn_text_focus_light = 2130837627;
			
			// aapt resource value: 0x7f02007c
			public const int common_signin_btn_text_light = 2130837628;
			
			// aapt resource value: 0x7f02007d
			public const int common_signin_btn_text_normal_dark = 2130837629;
			
			// aapt resource value: 0x7f02007e
			public const int common_signin_btn_text_normal_light = 2130837630;
			
			// aapt resource value: 0x7f02007f
			public const int common_signin_btn_text_pressed_dark = 2130837631;
			
			// aapt resource value: 0x7f020080
			public const int common_signin_btn_text_pressed_light = 2130837632;
			
			// aapt resource value: 0x7f020081
			public const int companylogo = 2130837633;
			
			// aapt resource value: 0x7f020082
			public const int companylogowhite = 2130837634;
			
			// aapt resource value: 0x7f020083
			public const int counter_background = 2130837635;
			
			// aapt resource value: 0x7f020084
			public const int criticalerror = 2130837636;
			
			// aapt resource value: 0x7f020085
			public const int crosshairs = 2130837637;
			
			// aapt resource value: 0x7f020086
			public const int delete = 2130837638;
			
			// aapt resource value: 0x7f020087
			public const int diagonal_stripes_1 = 2130837639;
			
			// aapt resource value: 0x7f020088
			public const int diagonal_stripes_2 = 2130837640;
			
			// aapt resource value: 0x7f020089
			public const int digital_zoom_cancel = 2130837641;
			
			// aapt resource value: 0x7f02008a
			public const int digital_zoom_on = 2130837642;
			
			// aapt resource value: 0x7f02008b
			public const int digital_zoom_on_disabled = 2130837643;
			
			// aapt resource value: 0x7f02008c
			public const int digital_zoom_on_selector = 2130837644;
			
			// aapt resource value: 0x7f02008d
			public const int disable_ptz = 2130837645;
			
			// aapt resource value: 0x7f02008e
			public const int dome256 = 2130837646;
			
			// aapt resource value: 0x7f02008f
			public const int dome64 = 2130837647;
			
			// aapt resource value: 0x7f020090
			public const int drawer_border = 2130837648;
			
			// aapt resource value: 0x7f020091
			public const int drawer_item_activated = 2130837649;
			
			// aapt resource value: 0x7f020092
			public const int drawer_item_normal = 2130837650;
			
			// aapt resource value: 0x7f020093
			public const int drawer_item_pressed = 2130837651;
			
			// aapt resource value: 0x7f020094
			public const int drawer_selector = 2130837652;
			
			// aapt resource value: 0x7f020095
			public const int edit = 2130837653;
			
			// aapt resource value: 0x7f020096
			public const int enable_ptz = 2130837654;
			
			// aapt resource value: 0x7f020097
			public const int enable_ptz_disabled = 2130837655;
			
			// aapt resource value: 0x7f020098
			public const int entitybrowser_border = 2130837656;
			
			// aapt resource value: 0x7f020099
			public const int entitybrowser_footer = 2130837657;
			
			// aapt resource value: 0x7f02009a
			public const int entitybrowser_listitem = 2130837658;
			
			// aapt resource value: 0x7f02009b
			public const int entitybrowser_listitem_normal = 2130837659;
			
			// aapt resource value: 0x7f02009c
			public const int entitybrowser_listitem_pressed = 2130837660;
			
			// aapt resource value: 0x7f02009d
			public const int entitybrowser_messageitem = 2130837661;
			
			// aapt resource value: 0x7f02009e
			public const int entitybrowser_messageitem_normal = 2130837662;
			
			// aapt resource value: 0x7f02009f
			public const int entitybrowser_messageitem_pressed = 2130837663;
			
			// aapt resource value: 0x7f0200a0
			public const int error = 2130837664;
			
			// aapt resource value: 0x7f0200a1
			public const int error_solid = 2130837665;
			
			// aapt resource value: 0x7f0200a2
			public const int expand = 2130837666;
			
			// aapt resource value: 0x7f0200a3
			public const int expand_selector = 2130837667;
			
			// aapt resource value: 0x7f0200a4
			public const int favorite_off = 2130837668;
			
			// aapt resource value: 0x7f0200a5
			public const int favorite_on = 2130837669;
			
			// aapt resource value: 0x7f0200a6
			public const int favorites = 2130837670;
			
			// aapt resource value: 0x7f0200a7
			public const int flag = 2130837671;
			
			// aapt resource value: 0x7f0200a8
			public const int go_to_live = 2130837672;
			
			// aapt resource value: 0x7f0200a9
			public const int home = 2130837673;
			
			// aapt resource value: 0x7f0200aa
			public const int ic_action_expand = 2130837674;
			
			// aapt resource value: 0x7f0200ab
			public const int ic_action_search = 2130837675;
			
			// aapt resource value: 0x7f0200ac
			public const int ic_action_up = 2130837676;
			
			// aapt resource value: 0x7f0200ad
			public const int ic_button_collapse = 2130837677;
			
			// aapt resource value: 0x7f0200ae
			public const int ic_button_expand = 2130837678;
			
			// aapt resource value: 0x7f0200af
			public const int ic_drawer = 2130837679;
			
			// aapt resource value: 0x7f0200b0
			public const int ic_plusone_medium_off_client = 2130837680;
			
			// aapt resource value: 0x7f0200b1
			public const int ic_plusone_small_off_client = 2130837681;
			
			// aapt resource value: 0x7f0200b2
			public const int ic_plusone_standard_off_client = 2130837682;
			
			// aapt resource value: 0x7f0200b3
			public const int ic_plusone_tall_off_client = 2130837683;
			
			// aapt resource value: 0x7f0200b4
			public const int icon = 2130837684;
			
			// aapt resource value: 0x7f0200b5
			public const int jumpslider_cursor = 2130837685;
			
			// aapt resource value: 0x7f0200b6
			public const int jumpslider_ticker = 2130837686;
			
			// aapt resource value: 0x7f0200b7
			public const int jumpslider_tickerguide = 2130837687;
			
			// aapt resource value: 0x7f0200b8
			public const int layouts = 2130837688;
			
			// aapt resource value: 0x7f0200b9
			public const int live_disabled = 2130837689;
			
			// aapt resource value: 0x7f0200ba
			public const int live_off = 2130837690;
			
			// aapt resource value: 0x7f0200bb
			public const int live_on = 2130837691;
			
			// aapt resource value: 0x7f0200bc
			public const int log = 2130837692;
			
			// aapt resource value: 0x7f0200bd
			public const int logicalview = 2130837693;
			
			// aapt resource value: 0x7f0200be
			public const int logo = 2130837694;
			
			// aapt resource value: 0x7f0200bf
			public const int logolantedor = 2130837695;
			
			// aapt resource value: 0x7f0200c0
			public const int logosecuritycenter = 2130837696;
			
			// aapt resource value: 0x7f0200c1
			public const int mainentrancetest = 2130837697;
			
			// aapt resource value: 0x7f0200c2
			public const int motion = 2130837698;
			
			// aapt resource value: 0x7f0200c3
			public const int mr_ic_audio_vol = 2130837699;
			
			// aapt resource value: 0x7f0200c4
			public const int mr_ic_media_route_connecting_holo_dark = 2130837700;
			
			// aapt resource value: 0x7f0200c5
			public const int mr_ic_media_route_connecting_holo_light = 2130837701;
			
			// aapt resource value: 0x7f0200c6
			public const int mr_ic_media_route_disabled_holo_dark = 2130837702;
			
			// aapt resource value: 0x7f0200c7
			public const int mr_ic_media_route_disabled_holo_light = 2130837703;
			
			// aapt resource value: 0x7f0200c8
			public const int mr_ic_media_route_holo_dark = 2130837704;
			
			// aapt resource value: 0x7f0200c9
			public const int mr_ic_media_route_holo_light = 2130837705;
			
			// aapt resource value: 0x7f0200ca
			public const int mr_ic_media_route_off_holo_dark = 2130837706;
			
			// aapt resource value: 0x7f0200cb
			public const int mr_ic_media_route_off_holo_light = 2130837707;
			
			// aapt resource value: 0x7f0200cc
			public const int mr_ic_media_route_on_0_holo_dark = 2130837708;
			
			// aapt resource value: 0x7f0200cd
			public const int mr_ic_media_route_on_0_holo_light = 2130837709;
			
			// aapt resource value: 0x7f0200ce
			public const int mr_ic_media_route_on_1_holo_dark = 2130837710;
			
			// aapt resource value: 0x7f0200cf
			public const int mr_ic_media_route_on_1_holo_light = 2130837711;
			
			// aapt resource value: 0x7f0200d0
			public const int mr_ic_media_route_on_2_holo_dark = 2130837712;
			
			// aapt resource value: 0x7f0200d1
			public const int mr_ic_media_route_on_2_holo_light = 2130837713;
			
			// aapt resource value: 0x7f0200d2
			public const int mr_ic_media_route_on_holo_dark = 2130837714;
			
			// aapt resource value: 0x7f0200d3
			public const int mr_ic_media_route_on_holo_light = 2130837715;
			
			// aapt resource value: 0x7f0200d4
			public const int password = 2130837716;
			
			// aapt resource value: 0x7f0200d5
			public const int pause = 2130837717;
			
			// aapt resource value: 0x7f0200d6
			public const int pause_disabled = 2130837718;
			
			// aapt resource value: 0x7f0200d7
			public const int pause_selector = 2130837719;
			
			// aapt resource value: 0x7f0200d8
			public const int play = 2130837720;
			
			// aapt resource value: 0x7f0200d9
			public const int play_disabled = 2130837721;
			
			// aapt resource value: 0x7f0200da
			public const int play_selector = 2130837722;
			
			// aapt resource value: 0x7f0200db
			public const int playback_jump_back = 2130837723;
			
			// aapt resource value: 0x7f0200dc
			public const int playback_jump_back_disabled = 2130837724;
			
			// aapt resource value: 0x7f0200dd
			public const int playback_jump_back_selector = 2130837725;
			
			// aapt resource value: 0x7f0200de
			public const int playback_jump_forward = 2130837726;
			
			// aapt resource value: 0x7f0200df
			public const int playback_jump_forward_disabled = 2130837727;
			
			// aapt resource value: 0x7f0200e0
			public const int playback_jump_forward_selector = 2130837728;
			
			// aapt resource value: 0x7f0200e1
			public const int playback_seek = 2130837729;
			
			// aapt resource value: 0x7f0200e2
			public const int playlight = 2130837730;
			
			// aapt resource value: 0x7f0200e3
			public const int powered_by_google_dark = 2130837731;
			
			// aapt resource value: 0x7f0200e4
			public const int powered_by_google_light = 2130837732;
			
			// aapt resource value: 0x7f0200e5
			public const int progressbar = 2130837733;
			
			// aapt resource value: 0x7f0200e6
			public const int reference = 2130837734;
			
			// aapt resource value: 0x7f0200e7
			public const int seek_bookmark = 2130837735;
			
			// aapt resource value: 0x7f0200e8
			public const int server = 2130837736;
			
			// aapt resource value: 0x7f0200e9
			public const int settings_listitem = 2130837737;
			
			// aapt resource value: 0x7f0200ea
			public const int settings_listitem_normal = 2130837738;
			
			// aapt resource value: 0x7f0200eb
			public const int settings_listitem_pressed = 2130837739;
			
			// aapt resource value: 0x7f0200ec
			public const int shrink = 2130837740;
			
			// aapt resource value: 0x7f0200ed
			public const int snapshot = 2130837741;
			
			// aapt resource value: 0x7f0200ee
			public const int snapshot_disabled = 2130837742;
			
			// aapt resource value: 0x7f0200ef
			public const int snapshot_selector = 2130837743;
			
			// aapt resource value: 0x7f0200f0
			public const int splash = 2130837744;
			
			// aapt resource value: 0x7f0200f1
			public const int start_ptz_selector = 2130837745;
			
			// aapt resource value: 0x7f0200f2
			public const int thumbnails_background = 2130837746;
			
			// aapt resource value: 0x7f0200f3
			public const int thumbnails_background_normal = 2130837747;
			
			// aapt resource value: 0x7f0200f4
			public const int thumbnails_background_pressed = 2130837748;
			
			// aapt resource value: 0x7f0200f5
			public const int thumbnails_controls_background = 2130837749;
			
			// aapt resource value: 0x7f0200f6
			public const int thumbnails_griditembutton = 2130837750;
			
			// aapt resource value: 0x7f0200f7
			public const int thumbnails_title_background = 2130837751;
			
			// aapt resource value: 0x7f0200f8
			public const int tile_background = 2130837752;
			
			// aapt resource value: 0x7f0200f9
			public const int tile_button = 2130837753;
			
			// aapt resource value: 0x7f0200fa
			public const int tile_controls_background = 2130837754;
			
			// aapt resource value: 0x7f0200fb
			public const int tile_error_background = 2130837755;
			
			// aapt resource value: 0x7f0200fc
			public const int tile_favorite_button = 2130837756;
			
			// aapt resource value: 0x7f0200fd
			public const int tile_header_background = 2130837757;
			
			// aapt resource value: 0x7f0200fe
			public const int tile_live_button = 2130837758;
			
			// aapt resource value: 0x7f0200ff
			public const int tile_message_background = 2130837759;
			
			// aapt resource value: 0x7f020100
			public const int tile_ptz_header_background = 2130837760;
			
			// aapt resource value: 0x7f020101
			public const int tile_textbutton = 2130837761;
			
			// aapt resource value: 0x7f020102
			public const int tile_textbutton_disabled = 2130837762;
			
			// aapt resource value: 0x7f020103
			public const int tile_textbutton_normal = 2130837763;
			
			// aapt resource value: 0x7f020104
			public const int tile_textbutton_pressed = 2130837764;
			
			// aapt resource value: 0x7f020105
			public const int tilebackground = 2130837765;
			
			// aapt resource value: 0x7f020106
			public const int tilebackground_droptarget = 2130837766;
			
			// aapt resource value: 0x7f020107
			public const int timeline_bookmark = 2130837767;
			
			// aapt resource value: 0x7f020108
			public const int timeline_cursor = 2130837768;
			
			// aapt resource value: 0x7f020109
			public const int timeline_future = 2130837769;
			
			// aapt resource value: 0x7f02010a
			public const int timeline_seekingcursor = 2130837770;
			
			// aapt resource value: 0x7f02010b
			public const int timeselection_background = 2130837771;
			
			// aapt resource value: 0x7f02010c
			public const int timeselection_cursor = 2130837772;
			
			// aapt resource value: 0x7f02010d
			public const int timeselection_invalid = 2130837773;
			
			// aapt resource value: 0x7f02010e
			public const int timeselection_tick = 2130837774;
			
			// aapt resource value: 0x7f02010f
			public const int top_border = 2130837775;
			
			// aapt resource value: 0x7f020110
			public const int trash = 2130837776;
			
			// aapt resource value: 0x7f020111
			public const int undo = 2130837777;
			
			// aapt resource value: 0x7f020112
			public const int user = 2130837778;
			
			// aapt resource value: 0x7f020113
			public const int videosequencequery_data_available = 2130837779;
			
			// aapt resource value: 0x7f020114
			public const int videosequencequery_inprogress = 2130837780;
			
			// aapt resource value: 0x7f020115
			public const int videosequencequery_servicenotprovidedbyserver = 2130837781;
			
			// aapt resource value: 0x7f020116
			public const int warning = 2130837782;
			
			// aapt resource value: 0x7f020117
			public const int zoom = 2130837783;
			
			/// <summary>
			/// Static constructor. The runtime calls it once per AppDomain, before the first access
			/// to a static member that is not a constant or before an instance is created. It is
			/// the hook that refreshes IDs when the table is first used. Every field above is
			/// const, so the C# compiler copies its value into each call site at build time.
			/// Reading Resource.Drawable.X therefore does not run this constructor, and nothing
			/// done here can change what such a read returns. Code that needs the refreshed IDs has
			/// to touch a static member that is not const, or otherwise force the type initializer
			/// to run.
			/// </summary>
			static Drawable()
			{
				// Asks the Xamarin.Android runtime to bring resource ID values in line with the
				// IDs the packaged app was built with. This matters when the same names are
				// compiled into several assemblies, because aapt numbers them per final package.
				// Because the call sits in the type initializer, an exception thrown here surfaces
				// as a TypeInitializationException. After that, the type cannot be used for the
				// rest of the process.
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// The private constructor means no instance can ever be created. The class is only a
			/// namespace for the constants and the static initializer. So the static constructor
			/// can only be triggered by static access, never by new.
			/// </summary>
			private Drawable()
			{
			}
		}
	}
}
#pragma warning restore 1591
