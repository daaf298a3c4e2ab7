#pragma warning disable 1591

namespace Lantedor.Dralevo.Android.Phone {
	public partial class Resource {
		public class Drawable {
			// added: named by the app's code, missing from this older table
			public const int dralevo_splash = 2131100092;

			// added: named by the app's code, missing from this older table
			public const int ic_site = 2131100093;

			// added: named by the app's code, missing from this older table
			public const int inactive_site = 2131100094;

			// added: named by the app's code, missing from this older table
			public const int logo_color = 2131100095;

			// added: named by the app's code, missing from this older table
			public const int logo_login = 2131100096;

			// added: named by the app's code, missing from this older table
			public const int logo_white = 2131100097;

			// added: named by the app's code, missing from this older table
			public const int suspended_site = 2131100098;

			
			// aapt resource value: 0x7f020000
			public const int abc_ab_share_pack_mtrl_alpha = 2131099648;
			
			// aapt resource value: 0x7f020001
			public const int abc_action_bar_item_background_material = 2131099649;
			
			// aapt resource value: 0x7f020002
			public const int abc_btn_borderless_material = 2131099650;
			
			// aapt resource value: 0x7f020003
			public const int abc_btn_check_material = 2131099651;
			
			// aapt resource value: 0x7f020004
			public const int abc_btn_check_to_on_mtrl_000 = 2131099652;
			
			// aapt resource value: 0x7f020005
			public const int abc_btn_check_to_on_mtrl_015 = 2131099653;
			
			// aapt resource value: 0x7f020006
			public const int abc_btn_colored_material = 2131099654;
			
			// aapt resource value: 0x7f020007
			public const int abc_btn_default_mtrl_shape = 2131099655;
			
			// aapt resource value: 0x7f020008
			public const int abc_btn_radio_material = 2131099656;
			
			// aapt resource value: 0x7f020009
			public const int abc_btn_radio_to_on_mtrl_000 = 2131099657;
			
			// aapt resource value: 0x7f02000a
			public const int abc_btn_radio_to_on_mtrl_015 = 2131099658;
			
			// aapt resource value: 0x7f02000b
			public const int abc_btn_switch_to_on_mtrl_00001 = 2131099659;
			
			// aapt resource value: 0x7f02000c
			public const int abc_btn_switch_to_on_mtrl_00012 = 2131099660;
			
			// aapt resource value: 0x7f02000d
			public const int abc_cab_background_internal_bg = 2131099661;
			
			// aapt resource value: 0x7f02000e
			public const int abc_cab_background_top_material = 2131099662;
			
			// aapt resource value: 0x7f02000f
			public const int abc_cab_background_top_mtrl_alpha = 2131099663;
			
			// aapt resource value: 0x7f020010
			public const int abc_control_background_material = 2131099664;
			
			// aapt resource value: 0x7f020011
			public const int abc_dialog_material_background = 2131099665;
			
			// aapt resource value: 0x7f020012
			public const int abc_edit_text_material = 2131099666;
			
			// aapt resource value: 0x7f020013
			public const int abc_ic_ab_back_material = 2131099667;
			
			// aapt resource value: 0x7f020014
			public const int abc_ic_arrow_drop_right_black_24dp = 2131099668;
			
			// aapt resource value: 0x7f020015
			public const int abc_ic_clear_material = 2131099669;
			
			// aapt resource value: 0x7f020016
			public const int abc_ic_commit_search_api_mtrl_alpha = 2131099670;
			
			// aapt resource value: 0x7f020017
			public const int abc_ic_go_search_api_material = 2131099671;
			
			// aapt resource value: 0x7f020018
			public const int abc_ic_menu_copy_mtrl_am_alpha = 2131099672;
			
			// aapt resource value: 0x7f020019
			public const int abc_ic_menu_cut_mtrl_alpha = 2131099673;
			
			// aapt resource value: 0x7f02001a
			public const int abc_ic_menu_overflow_material = 2131099674;
			
			// aapt resource value: 0x7f02001b
			public const int abc_ic_menu_paste_mtrl_am_alpha = 2131099675;
			
			// aapt resource value: 0x7f02001c
			public const int abc_ic_menu_selectall_mtrl_alpha = 2131099676;
			
			// aapt resource value: 0x7f02001d
			public const int abc_ic_menu_share_mtrl_alpha = 2131099677;
			
			// aapt resource value: 0x7f02001e
			public const int abc_ic_search_api_material = 2131099678;
			
			// aapt resource value: 0x7f02001f
			public const int abc_ic_star_black_16dp = 2131099679;
			
			// aapt resource value: 0x7f020020
			public const int abc_ic_star_black_36dp = 2131099680;
			
			// aapt resource value: 0x7f020021
			public const int abc_ic_star_black_48dp = 2131099681;
			
			// aapt resource value: 0x7f020022
			public const int abc_ic_star_half_black_16dp = 2131099682;
			
			// aapt resource value: 0x7f020023
			public const int abc_ic_star_half_black_36dp = 2131099683;
			
			// aapt resource value: 0x7f020024
			public const int abc_ic_star_half_black_48dp = 2131099684;
			
			// aapt resource value: 0x7f020025
			public const int abc_ic_voice_search_api_material = 2131099685;
			
			// aapt resource value: 0x7f020026
			public const int abc_item_background_holo_dark = 2131099686;
			
			// aapt resource value: 0x7f020027
			public const int abc_item_background_holo_light = 2131099687;
			
			// aapt resource value: 0x7f020028
			public const int abc_list_divider_material = 2131099688;
			
			// aapt resource value: 0x7f020029
			public const int abc_list_divider_mtrl_alpha = 2131099689;
			
			// aapt resource value: 0x7f02002a
			public const int abc_list_focused_holo = 2131099690;
			
			// aapt resource value: 0x7f02002b
			public const int abc_list_longpressed_holo = 2131099691;
			
			// aapt resource value: 0x7f02002c
			public const int abc_list_pressed_holo_dark = 2131099692;
			
			// aapt resource value: 0x7f02002d
			public const int abc_list_pressed_holo_light = 2131099693;
			
			// aapt resource value: 0x7f02002e
			public const int abc_list_selector_background_transition_holo_dark = 2131099694;
			
			// aapt resource value: 0x7f02002f
			public const int abc_list_selector_background_transition_holo_light = 2131099695;
			
			// aapt resource value: 0x7f020030
			public const int abc_list_selector_disabled_holo_dark = 2131099696;
			
			// aapt resource value: 0x7f020031
			public const int abc_list_selector_disabled_holo_light = 2131099697;
			
			// aapt resource value: 0x7f020032
			public const int abc_list_selector_holo_dark = 2131099698;
			
			// aapt resource value: 0x7f020033
			public const int abc_list_selector_holo_light = 2131099699;
			
			// aapt resource value: 0x7f020034
			public const int abc_menu_hardkey_panel_mtrl_mult = 2131099700;
			
			// aapt resource value: 0x7f020035
			public const int abc_popup_background_mtrl_mult = 2131099701;
			
			// aapt resource value: 0x7f020036
			public const int abc_ratingbar_indicator_material = 2131099702;
			
			// aapt resource value: 0x7f020037
			public const int abc_ratingbar_material = 2131099703;
			
			// aapt resource value: 0x7f020038
			public const int abc_ratingbar_small_material = 2131099704;
			
			// aapt resource value: 0x7f020039
			public const int abc_scrubber_control_off_mtrl_alpha = 2131099705;
			
			// aapt resource value: 0x7f02003a
			public const int abc_scrubber_control_to_pressed_mtrl_000 = 2131099706;
			
			// aapt resource value: 0x7f02003b
			public const int abc_scrubber_control_to_pressed_mtrl_005 = 2131099707;
			
			// aapt resource value: 0x7f02003c
			public const int abc_scrubber_primary_mtrl_alpha = 2131099708;
			
			// aapt resource value: 0x7f02003d
			public const int abc_scrubber_track_mtrl_alpha = 2131099709;
			
			// aapt resource value: 0x7f02003e
			public const int abc_seekbar_thumb_material = 2131099710;
			
			// aapt resource value: 0x7f02003f
			public const int abc_seekbar_tick_mark_material = 2131099711;
			
			// aapt resource value: 0x7f020040
			public const int abc_seekbar_track_material = 2131099712;
			
			// aapt resource value: 0x7f020041
			public const int abc_spinner_mtrl_am_alpha = 2131099713;
			
			// aapt resource value: 0x7f020042
			public const int abc_spinner_textfield_background_material = 2131099714;
			
			// aapt resource value: 0x7f020043
			public const int abc_switch_thumb_material = 2131099715;
			
			// aapt resource value: 0x7f020044
			public const int abc_switch_track_mtrl_alpha = 2131099716;
			
			// aapt resource value: 0x7f020045
			public const int abc_tab_indicator_material = 2131099717;
			
			// aapt resource value: 0x7f020046
			public const int abc_tab_indicator_mtrl_alpha = 2131099718;
			
			// aapt resource value: 0x7f02004e
			public const int abc_textfield_activated_mtrl_alpha = 2131099726;
			
			// aapt resource value: 0x7f02004f
			public const int abc_textfield_default_mtrl_alpha = 2131099727;
			
			// aapt resource value: 0x7f020050
			public const int abc_textfield_search_activated_mtrl_alpha = 2131099728;
			
			// aapt resource value: 0x7f020051
			public const int abc_textfield_search_default_mtrl_alpha = 2131099729;
			
			// aapt resource value: 0x7f020052
			public const int abc_textfield_search_material = 2131099730;
			
			// aapt resource value: 0x7f020047
			public const int abc_text_cursor_material = 2131099719;
			
			// aapt resource value: 0x7f020048
			public const int abc_text_select_handle_left_mtrl_dark = 2131099720;
			
			// aapt resource value: 0x7f020049
			public const int abc_text_select_handle_left_mtrl_light = 2131099721;
			
			// aapt resource value: 0x7f02004a
			public const int abc_text_select_handle_middle_mtrl_dark = 2131099722;
			
			// aapt resource value: 0x7f02004b
			public const int abc_text_select_handle_middle_mtrl_light = 2131099723;
			
			// aapt resource value: 0x7f02004c
			public const int abc_text_select_handle_right_mtrl_dark = 2131099724;
			
			// aapt resource value: 0x7f02004d
			public const int abc_text_select_handle_right_mtrl_light = 2131099725;
			
			// aapt resource value: 0x7f020053
			public const int abc_vector_test = 2131099731;
			
			// aapt resource value: 0x7f020057
			public const int addButton = 2131099735;
			
			// aapt resource value: 0x7f020054
			public const int add_bookmark = 2131099732;
			
			// aapt resource value: 0x7f020055
			public const int add_bookmark_disabled = 2131099733;
			
			// aapt resource value: 0x7f020056
			public const int add_bookmark_selector = 2131099734;
			
			// aapt resource value: 0x7f020058
			public const int app_logo = 2131099736;
			
			// aapt resource value: 0x7f020059
			public const int app_logo_dark = 2131099737;
			
			// aapt resource value: 0x7f02005a
			public const int area64 = 2131099738;
			
			// aapt resource value: 0x7f02005b
			public const int available_recording = 2131099739;
			
			// aapt resource value: 0x7f02005c
			public const int big_play = 2131099740;
			
			// aapt resource value: 0x7f02005d
			public const int button = 2131099741;
			
			// aapt resource value: 0x7f02005e
			public const int camera256 = 2131099742;
			
			// aapt resource value: 0x7f02005f
			public const int camera64 = 2131099743;
			
			// aapt resource value: 0x7f020060
			public const int cancelbutton = 2131099744;
			
			// aapt resource value: 0x7f020061
			public const int client_account_accessible = 2131099745;
			
			// aapt resource value: 0x7f020062
			public const int client_account_private = 2131099746;
			
			// aapt resource value: 0x7f020063
			public const int clock = 2131099747;
			
			// aapt resource value: 0x7f020064
			public const int clock_disabled = 2131099748;
			
			// aapt resource value: 0x7f020065
			public const int common_full_open_on_phone = 2131099749;
			
			// aapt resource value: 0x7f020066
			public const int common_google_signin_btn_icon_dark = 2131099750;
			
			// aapt resource value: 0x7f020067
			public const int common_google_signin_btn_icon_dark_focused = 2131099751;
			
			// aapt resource value: 0x7f020068
			public const int common_google_signin_btn_icon_dark_normal = 2131099752;
			
			// aapt resource value: 0x7f020069
			public const int common_google_signin_btn_icon_dark_normal_background = 2131099753;
			
			// aapt resource value: 0x7f02006a
			public const int common_google_signin_btn_icon_disabled = 2131099754;
			
			// aapt resource value: 0x7f02006b
			public const int common_google_signin_btn_icon_light = 2131099755;
			
			// aapt resource value: 0x7f02006c
			public const int common_google_signin_btn_icon_light_focused = 2131099756;
			
			// aapt resource value: 0x7f02006d
			public const int common_google_signin_btn_icon_light_normal = 2131099757;
			
			// aapt resource value: 0x7f02006e
			public const int common_google_signin_btn_icon_light_normal_background = 2131099758;
			
			// aapt resource value: 0x7f02006f
			public const int common_google_signin_btn_text_dark = 2131099759;
			
			// aapt resource value: 0x7f020070
			public const int common_google_signin_btn_text_dark_focused = 2131099760;
			
			// aapt resource value: 0x7f020071
			public const int common_google_signin_btn_text_dark_normal = 2131099761;
			
			// aapt resource value: 0x7f020072
			public const int common_google_signin_btn_text_dark_normal_background = 2131099762;
			
			// aapt resource value: 0x7f020073
			public const int common_google_signin_btn_text_disabled = 2131099763;
			
			// aapt resource value: 0x7f020074
			public const int common_google_signin_btn_text_light = 2131099764;
			
			// aapt resource value: 0x7f020075
			public const int common_google_signin_btn_text_light_focused = 2131099765;
			
			// aapt resource value: 0x7f020076
			public const int common_google_signin_btn_text_light_normal = 2131099766;
			
			// aapt resource value: 0x7f020077
			public const int common_google_signin_btn_text_light_normal_background = 2131099767;
			
			// aapt resource value: 0x7f020078
			public const int companylogowhite = 2131099768;
			
			// aapt resource value: 0x7f020079
			public const int criticalerror = 2131099769;
			
			// aapt resource value: 0x7f02007a
			public const int crosshairs = 2131099770;
			
			// aapt resource value: 0x7f02007b
			public const int current_timestamp_background = 2131099771;
			
			// aapt resource value: 0x7f02007c
			public const int diagonal_stripes_1 = 2131099772;
			
			// aapt resource value: 0x7f02007d
			public const int diagonal_stripes_2 = 2131099773;
			
			// aapt resource value: 0x7f02007e
			public const int digital_zoom_cancel = 2131099774;
			
			// aapt resource value: 0x7f02007f
			public const int digital_zoom_on = 2131099775;
			
			// aapt resource value: 0x7f020080
			public const int digital_zoom_on_disabled = 2131099776;
			
			// aapt resource value: 0x7f020081
			public const int digital_zoom_on_selector = 2131099777;
			
			// aapt resource value: 0x7f020082
			public const int disable_ptz = 2131099778;
			
			// aapt resource value: 0x7f020083
			public const int dome256 = 2131099779;
			
			// aapt resource value: 0x7f020084
			public const int dome64 = 2131099780;
			
			// aapt resource value: 0x7f020085
			public const int enable_ptz = 2131099781;
			
			// aapt resource value: 0x7f020086
			public const int eng_log_icon = 2131099782;
			
			// aapt resource value: 0x7f020087
			public const int entitybrowser_border = 2131099783;
			
			// aapt resource value: 0x7f020088
			public const int entitybrowser_cancel = 2131099784;
			
			// aapt resource value: 0x7f020089
			public const int entitybrowser_footer = 2131099785;
			
			// aapt resource value: 0x7f02008a
			public const int entitybrowser_listitem = 2131099786;
			
			// aapt resource value: 0x7f02008b
			public const int entitybrowser_listitem_normal = 2131099787;
			
			// aapt resource value: 0x7f02008c
			public const int entitybrowser_listitem_pressed = 2131099788;
			
			// aapt resource value: 0x7f02008d
			public const int entitybrowser_messageitem = 2131099789;
			
			// aapt resource value: 0x7f02008e
			public const int entitybrowser_messageitem_normal = 2131099790;
			
			// aapt resource value: 0x7f02008f
			public const int entitybrowser_messageitem_pressed = 2131099791;
			
			// aapt resource value: 0x7f020090
			public const int EntitySelected = 2131099792;
			
			// aapt resource value: 0x7f020091
			public const int error = 2131099793;
			
			// aapt resource value: 0x7f020092
			public const int error_solid = 2131099794;
			
			// aapt resource value: 0x7f020093
			public const int expand = 2131099795;
			
			// aapt resource value: 0x7f020094
			public const int favorite_off = 2131099796;
			
			// aapt resource value: 0x7f020095
			public const int favorite_on = 2131099797;
			
			// aapt resource value: 0x7f020096
			public const int flag = 2131099798;
			
			// aapt resource value: 0x7f020098
			public const int googleg_disabled_color_18 = 2131099800;
			
			// aapt resource value: 0x7f020099
			public const int googleg_standard_color_18 = 2131099801;
			
			// aapt resource value: 0x7f020097
			public const int go_to_live = 2131099799;
			
			// aapt resource value: 0x7f02009a
			public const int ic_action_expand = 2131099802;
			
			// aapt resource value: 0x7f02009b
			public const int ic_action_search = 2131099803;
			
			// aapt resource value: 0x7f02009c
			public const int ic_action_up = 2131099804;
			
			// aapt resource value: 0x7f02009d
			public const int ic_audiotrack_dark = 2131099805;
			
			// aapt resource value: 0x7f02009e
			public const int ic_audiotrack_light = 2131099806;
			
			// aapt resource value: 0x7f02009f
			public const int ic_button_collapse = 2131099807;
			
			// aapt resource value: 0x7f0200a0
			public const int ic_button_expand = 2131099808;
			
			// aapt resource value: 0x7f0200a1
			public const int ic_dialog_close_dark = 2131099809;
			
			// aapt resource value: 0x7f0200a2
			public const int ic_dialog_close_light = 2131099810;
			
			// aapt resource value: 0x7f0200a3
			public const int ic_group_collapse_00 = 2131099811;
			
			// aapt resource value: 0x7f0200a4
			public const int ic_group_collapse_01 = 2131099812;
			
			// aapt resource value: 0x7f0200a5
			public const int ic_group_collapse_02 = 2131099813;
			
			// aapt resource value: 0x7f0200a6
			public const int ic_group_collapse_03 = 2131099814;
			
			// aapt resource value: 0x7f0200a7
			public const int ic_group_collapse_04 = 2131099815;
			
			// aapt resource value: 0x7f0200a8
			public const int ic_group_collapse_05 = 2131099816;
			
			// aapt resource value: 0x7f0200a9
			public const int ic_group_collapse_06 = 2131099817;
			
			// aapt resource value: 0x7f0200aa
			public const int ic_group_collapse_07 = 2131099818;
			
			// aapt resource value: 0x7f0200ab
			public const int ic_group_collapse_08 = 2131099819;
			
			// aapt resource value: 0x7f0200ac
			public const int ic_group_collapse_09 = 2131099820;
			
			// aapt resource value: 0x7f0200ad
			public const int ic_group_collapse_10 = 2131099821;
			
			// aapt resource value: 0x7f0200ae
			public const int ic_group_collapse_11 = 2131099822;
			
			// aapt resource value: 0x7f0200af
			public const int ic_group_collapse_12 = 2131099823;
			
			// aapt resource value: 0x7f0200b0
			public const int ic_group_collapse_13 = 2131099824;
			
			// aapt resource value: 0x7f0200b1
			public const int ic_group_collapse_14 = 2131099825;
			
			// aapt resource value: 0x7f0200b2
			public const int ic_group_collapse_15 = 2131099826;
			
			// aapt resource value: 0x7f0200b3
			public const int ic_group_expand_00 = 2131099827;
			
			// aapt resource value: 0x7f0200b4
			public const int ic_group_expand_01 = 2131099828;
			
			// aapt resource value: 0x7f0200b5
			public const int ic_group_expand_02 = 2131099829;
			
			// aapt resource value: 0x7f0200b6
			public const int ic_group_expand_03 = 2131099830;
			
			// aapt resource value: 0x7f0200b7
			public const int ic_group_expand_04 = 2131099831;
			
			// aapt resource value: 0x7f0200b8
			public const int ic_group_expand_05 = 2131099832;
			
			// aapt resource value: 0x7f0200b9
			public const int ic_group_expand_06 = 2131099833;
			
			// aapt resource value: 0x7f0200ba
			public const int ic_group_expand_07 = 2131099834;
			
			// aapt resource value: 0x7f0200bb
			public const int ic_group_expand_08 = 2131099835;
			
			// aapt resource value: 0x7f0200bc
			public const int ic_group_expand_09 = 2131099836;
			
			// aapt resource value: 0x7f0200bd
			public const int ic_group_expand_10 = 2131099837;
			
			// aapt resource value: 0x7f0200be
			public const int ic_group_expand_11 = 2131099838;
			
			// aapt resource value: 0x7f0200bf
			public const int ic_group_expand_12 = 2131099839;
			
			// aapt resource value: 0x7f0200c0
			public const int ic_group_expand_13 = 2131099840;
			
			// aapt resource value: 0x7f0200c1
			public const int ic_group_expand_14 = 2131099841;
			
			// aapt resource value: 0x7f0200c2
			public const int ic_group_expand_15 = 2131099842;
			
			// aapt resource value: 0x7f0200c3
			public const int ic_media_pause_dark = 2131099843;
			
			// aapt resource value: 0x7f0200c4
			public const int ic_media_pause_light = 2131099844;
			
			// aapt resource value: 0x7f0200c5
			public const int ic_media_play_dark = 2131099845;
			
			// aapt resource value: 0x7f0200c6
			public const int ic_media_play_light = 2131099846;
			
			// aapt resource value: 0x7f0200c7
			public const int ic_media_stop_dark = 2131099847;
			
			// aapt resource value: 0x7f0200c8
			public const int ic_media_stop_light = 2131099848;
			
			// aapt resource value: 0x7f0200c9
			public const int ic_mr_button_connected_00_dark = 2131099849;
			
			// aapt resource value: 0x7f0200ca
			public const int ic_mr_button_connected_00_light = 2131099850;
			
			// aapt resource value: 0x7f0200cb
			public const int ic_mr_button_connected_01_dark = 2131099851;
			
			// aapt resource value: 0x7f0200cc
			public const int ic_mr_button_connected_01_light = 2131099852;
			
			// aapt resource value: 0x7f0200cd
			public const int ic_mr_button_connected_02_dark = 2131099853;
			
			// aapt resource value: 0x7f0200ce
			public const int ic_mr_button_connected_02_light = 2131099854;
			
			// aapt resource value: 0x7f0200cf
			public const int ic_mr_button_connected_03_dark = 2131099855;
			
			// aapt resource value: 0x7f0200d0
			public const int ic_mr_button_connected_03_light = 2131099856;
			
			// aapt resource value: 0x7f0200d1
			public const int ic_mr_button_connected_04_dark = 2131099857;
			
			// aapt resource value: 0x7f0200d2
			public const int ic_mr_button_connected_04_light = 2131099858;
			
			// aapt resource value: 0x7f0200d3
			public const int ic_mr_button_connected_05_dark = 2131099859;
			
			// aapt resource value: 0x7f0200d4
			public const int ic_mr_button_connected_05_light = 2131099860;
			
			// aapt resource value: 0x7f0200d5
			public const int ic_mr_button_connected_06_dark = 2131099861;
			
			// aapt resource value: 0x7f0200d6
			public const int ic_mr_button_connected_06_light = 2131099862;
			
			// aapt resource value: 0x7f0200d7
			public const int ic_mr_button_connected_07_dark = 2131099863;
			
			// aapt resource value: 0x7f0200d8
			public const int ic_mr_button_connected_07_light = 2131099864;
			
			// aapt resource value: 0x7f0200d9
			public const int ic_mr_button_connected_08_dark = 2131099865;
			
			// aapt resource value: 0x7f0200da
			public const int ic_mr_button_connected_08_light = 2131099866;
			
			// aapt resource value: 0x7f0200db
			public const int ic_mr_button_connected_09_dark = 2131099867;
			
			// aapt resource value: 0x7f0200dc
			public const int ic_mr_button_connected_09_light = 2131099868;
			
			// aapt resource value: 0x7f0200dd
			public const int ic_mr_button_connected_10_dark = 2131099869;
			
			// aapt resource value: 0x7f0200de
			public const int ic_mr_button_connected_10_light = 2131099870;
			
			// aapt resource value: 0x7f0200df
			public const int ic_mr_button_connected_11_dark = 2131099871;
			
			// aapt resource value: 0x7f0200e0
			public const int ic_mr_button_connected_11_light = 2131099872;
			
			// aapt resource value: 0x7f0200e1
			public const int ic_mr_button_connected_12_dark = 2131099873;
			
			// aapt resource value: 0x7f0200e2
			public const int ic_mr_button_connected_12_light = 2131099874;
			
			// aapt resource value: 0x7f0200e3
			public const int ic_mr_button_connected_13_dark = 2131099875;
			
			// aapt resource value: 0x7f0200e4
			public const int ic_mr_button_connected_13_light = 2131099876;
			
			// aapt resource value: 0x7f0200e5
			public const int ic_mr_button_connected_14_dark = 2131099877;
			
			// aapt resource value: 0x7f0200e6
			public const int ic_mr_button_connected_14_light = 2131099878;
			
			// aapt resource value: 0x7f0200e7
			public const int ic_mr_button_connected_15_dark = 2131099879;
			
			// aapt resource value: 0x7f0200e8
			public const int ic_mr_button_connected_15_light = 2131099880;
			
			// aapt resource value: 0x7f0200e9
			public const int ic_mr_button_connected_16_dark = 2131099881;
			
			// aapt resource value: 0x7f0200ea
			public const int ic_mr_button_connected_16_light = 2131099882;
			
			// aapt resource value: 0x7f0200eb
			public const int ic_mr_button_connected_17_dark = 2131099883;
			
			// aapt resource value: 0x7f0200ec
			public const int ic_mr_button_connected_17_light = 2131099884;
			
			// aapt resource value: 0x7f0200ed
			public const int ic_mr_button_connected_18_dark = 2131099885;
			
			// aapt resource value: 0x7f0200ee
			public const int ic_mr_button_connected_18_light = 2131099886;
			
			// aapt resource value: 0x7f0200ef
			public const int ic_mr_button_connected_19_dark = 2131099887;
			
			// aapt resource value: 0x7f0200f0
			public const int ic_mr_button_connected_19_light = 2131099888;
			
			// aapt resource value: 0x7f0200f1
			public const int ic_mr_button_connected_20_dark = 2131099889;
			
			// aapt resource value: 0x7f0200f2
			public const int ic_mr_button_connected_20_light = 2131099890;
			
			// aapt resource value: 0x7f0200f3
			public const int ic_mr_button_connected_21_dark = 2131099891;
			
			// aapt resource value: 0x7f0200f4
			public const int ic_mr_button_connected_21_light = 2131099892;
			
			// aapt resource value: 0x7f0200f5
			public const int ic_mr_button_connected_22_dark = 2131099893;
			
			// aapt resource value: 0x7f0200f6
			public const int ic_mr_button_connected_22_light = 2131099894;
			
			// aapt resource value: 0x7f0200f7
			public const int ic_mr_button_connected_23_dark = 2131099895;
			
			// aapt resource value: 0x7f0200f8
			public const int ic_mr_button_connected_23_light = 2131099896;
			
			// aapt resource value: 0x7f0200f9
			public const int ic_mr_button_connected_24_dark = 2131099897;
			
			// aapt resource value: 0x7f0200fa
			public const int ic_mr_button_connected_24_light = 2131099898;
			
			// aapt resource value: 0x7f0200fb
			public const int ic_mr_button_connected_25_dark = 2131099899;
			
			// aapt resource value: 0x7f0200fc
			public const int ic_mr_button_connected_25_light = 2131099900;
			
			// aapt resource value: 0x7f0200fd
			public const int ic_mr_button_connected_26_dark = 2131099901;
			
			// aapt resource value: 0x7f0200fe
			public const int ic_mr_button_connected_26_light = 2131099902;
			
			// aapt resource value: 0x7f0200ff
			public const int ic_mr_button_connected_27_dark = 2131099903;
			
			// aapt resource value: 0x7f020100
			public const int ic_mr_button_connected_27_light = 2131099904;
			
			// aapt resource value: 0x7f020101
			public const int ic_mr_button_connected_28_dark = 2131099905;
			
			// aapt resource value: 0x7f020102
			public const int ic_mr_button_connected_28_light = 2131099906;
			
			// aapt resource value: 0x7f020103
			public const int ic_mr_button_connected_29_dark = 2131099907;
			
			// aapt resource value: 0x7f020104
			public const int ic_mr_button_connected_29_light = 2131099908;
			
			// aapt resource value: 0x7f020105
			public const int ic_mr_button_connected_30_dark = 2131099909;
			
			// aapt resource value: 0x7f020106
			public const int ic_mr_button_connected_30_light = 2131099910;
			
			// aapt resource value: 0x7f020107
			public const int ic_mr_button_connecting_00_dark = 2131099911;
			
			// aapt resource value: 0x7f020108
			public const int ic_mr_button_connecting_00_light = 2131099912;
			
			// aapt resource value: 0x7f020109
			public const int ic_mr_button_connecting_01_dark = 2131099913;
			
			// aapt resource value: 0x7f02010a
			public const int ic_mr_button_connecting_01_light = 2131099914;
			
			// aapt resource value: 0x7f02010b
			public const int ic_mr_button_connecting_02_dark = 2131099915;
			
			// aapt resource value: 0x7f02010c
			public const int ic_mr_button_connecting_02_light = 2131099916;
			
			// aapt resource value: 0x7f02010d
			public const int ic_mr_button_connecting_03_dark = 2131099917;
			
			// aapt resource value: 0x7f02010e
			public const int ic_mr_button_connecting_03_light = 2131099918;
			
			// aapt resource value: 0x7f02010f
			public const int ic_mr_button_connecting_04_dark = 2131099919;
			
			// aapt resource value: 0x7f020110
			public const int ic_mr_button_connecting_04_light = 2131099920;
			
			// aapt resource value: 0x7f020111
			public const int ic_mr_button_connecting_05_dark = 2131099921;
			
			// aapt resource value: 0x7f020112
			public const int ic_mr_button_connecting_05_light = 2131099922;
			
			// aapt resource value: 0x7f020113
			public const int ic_mr_button_connecting_06_dark = 2131099923;
			
			// aapt resource value: 0x7f020114
			public const int ic_mr_button_connecting_06_light = 2131099924;
			
			// aapt resource value: 0x7f020115
			public const int ic_mr_button_connecting_07_dark = 2131099925;
			
			// aapt resource value: 0x7f020116
			public const int ic_mr_button_connecting_07_light = 2131099926;
			
			// aapt resource value: 0x7f020117
			public const int ic_mr_button_connecting_08_dark = 2131099927;
			
			// aapt resource value: 0x7f020118
			public const int ic_mr_button_connecting_08_light = 2131099928;
			
			// aapt resource value: 0x7f020119
			public const int ic_mr_button_connecting_09_dark = 2131099929;
			
			// aapt resource value: 0x7f02011a
			public const int ic_mr_button_connecting_09_light = 2131099930;
			
			// aapt resource value: 0x7f02011b
			public const int ic_mr_button_connecting_10_dark = 2131099931;
			
			// aapt resource value: 0x7f02011c
			public const int ic_mr_button_connecting_10_light = 2131099932;
			
			// aapt resource value: 0x7f02011d
			public const int ic_mr_button_connecting_11_dark = 2131099933;
			
			// aapt resource value: 0x7f02011e
			public const int ic_mr_button_connecting_11_light = 2131099934;
			
			// aapt resource value: 0x7f02011f
			public const int ic_mr_button_connecting_12_dark = 2131099935;
			
			// aapt resource value: 0x7f020120
			public const int ic_mr_button_connecting_12_light = 2131099936;
			
			// aapt resource value: 0x7f020121
			public const int ic_mr_button_connecting_13_dark = 2131099937;
			
			// aapt resource value: 0x7f020122
			public const int ic_mr_button_connecting_13_light = 2131099938;
			
			// aapt resource value: 0x7f020123
			public const int ic_mr_button_connecting_14_dark = 2131099939;
			
			// aapt resource value: 0x7f020124
			public const int ic_mr_button_connecting_14_light = 2131099940;
			
			// aapt resource value: 0x7f020125
			public const int ic_mr_button_connecting_15_dark = 2131099941;
			
			// aapt resource value: 0x7f020126
			public const int ic_mr_button_connecting_15_light = 2131099942;
			
			// aapt resource value: 0x7f020127
			public const int ic_mr_button_connecting_16_dark = 2131099943;
			
			// aapt resource value: 0x7f020128
			public const int ic_mr_button_connecting_16_light = 2131099944;
			
			// aapt resource value: 0x7f020129
			public const int ic_mr_button_connecting_17_dark = 2131099945;
			
			// aapt resource value: 0x7f02012a
			public const int ic_mr_button_connecting_17_light = 2131099946;
			
			// aapt resource value: 0x7f02012b
			public const int ic_mr_button_connecting_18_dark = 2131099947;
			
			// aapt resource value: 0x7f02012c
			public const int ic_mr_button_connecting_18_light = 2131099948;
			
			// aapt resource value: 0x7f02012d
			public const int ic_mr_button_connecting_19_dark = 2131099949;
			
			// aapt resource value: 0x7f02012e
			public const int ic_mr_button_connecting_19_light = 2131099950;
			
			// aapt resource value: 0x7f02012f
			public const int ic_mr_button_connecting_20_dark = 2131099951;
			
			// aapt resource value: 0x7f020130
			public const int ic_mr_button_connecting_20_light = 2131099952;
			
			// aapt resource value: 0x7f020131
			public const int ic_mr_button_connecting_21_dark = 2131099953;
			
			// aapt resource value: 0x7f020132
			public const int ic_mr_button_connecting_21_light = 2131099954;
			
			// aapt resource value: 0x7f020133
			public const int ic_mr_button_connecting_22_dark = 2131099955;
			
			// aapt resource value: 0x7f020134
			public const int ic_mr_button_connecting_22_light = 2131099956;
			
			// aapt resource value: 0x7f020135
			public const int ic_mr_button_connecting_23_dark = 2131099957;
			
			// aapt resource value: 0x7f020136
			public const int ic_mr_button_connecting_23_light = 2131099958;
			
			// aapt resource value: 0x7f020137
			public const int ic_mr_button_connecting_24_dark = 2131099959;
			
			// aapt resource value: 0x7f020138
			public const int ic_mr_button_connecting_24_light = 2131099960;
			
			// aapt resource value: 0x7f020139
			public const int ic_mr_button_connecting_25_dark = 2131099961;
			
			// aapt resource value: 0x7f02013a
			public const int ic_mr_button_connecting_25_light = 2131099962;
			
			// aapt resource value: 0x7f02013b
			public const int ic_mr_button_connecting_26_dark = 2131099963;
			
			// aapt resource value: 0x7f02013c
			public const int ic_mr_button_connecting_26_light = 2131099964;
			
			// aapt resource value: 0x7f02013d
			public const int ic_mr_button_connecting_27_dark = 2131099965;
			
			// aapt resource value: 0x7f02013e
			public const int ic_mr_button_connecting_27_light = 2131099966;
			
			// aapt resource value: 0x7f02013f
			public const int ic_mr_button_connecting_28_dark = 2131099967;
			
			// aapt resource value: 0x7f020140
			public const int ic_mr_button_connecting_28_light = 2131099968;
			
			// aapt resource value: 0x7f020141
			public const int ic_mr_button_connecting_29_dark = 2131099969;
			
			// aapt resource value: 0x7f020142
			public const int ic_mr_button_connecting_29_light = 2131099970;
			
			// aapt resource value: 0x7f020143
			public const int ic_mr_button_connecting_30_dark = 2131099971;
			
			// aapt resource value: 0x7f020144
			public const int ic_mr_button_connecting_30_light = 2131099972;
			
			// aapt resource value: 0x7f020145
			public const int ic_mr_button_disabled_dark = 2131099973;
			
			// aapt resource value: 0x7f020146
			public const int ic_mr_button_disabled_light = 2131099974;
			
			// aapt resource value: 0x7f020147
			public const int ic_mr_button_disconnected_dark = 2131099975;
			
			// aapt resource value: 0x7f020148
			public const int ic_mr_button_disconnected_light = 2131099976;
			
			// aapt resource value: 0x7f020149
			public const int ic_mr_button_grey = 2131099977;
			
			// aapt resource value: 0x7f02014a
			public const int ic_vol_type_speaker_dark = 2131099978;
			
			// aapt resource value: 0x7f02014b
			public const int ic_vol_type_speaker_group_dark = 2131099979;
			
			// aapt resource value: 0x7f02014c
			public const int ic_vol_type_speaker_group_light = 2131099980;
			
			// aapt resource value: 0x7f02014d
			public const int ic_vol_type_speaker_light = 2131099981;
			
			// aapt resource value: 0x7f02014e
			public const int ic_vol_type_tv_dark = 2131099982;
			
			// aapt resource value: 0x7f02014f
			public const int ic_vol_type_tv_light = 2131099983;
			
			// aapt resource value: 0x7f020150
			public const int jumpslider_cursor = 2131099984;
			
			// aapt resource value: 0x7f020151
			public const int jumpslider_ticker = 2131099985;
			
			// aapt resource value: 0x7f020152
			public const int jumpslider_tickerguide = 2131099986;
			
			// aapt resource value: 0x7f020153
			public const int live_off = 2131099987;
			
			// aapt resource value: 0x7f020154
			public const int live_on = 2131099988;
			
			// aapt resource value: 0x7f020155
			public const int logicalview = 2131099989;
			
			// aapt resource value: 0x7f020156
			public const int motion = 2131099990;
			
			// aapt resource value: 0x7f020157
			public const int mr_button_connected_dark = 2131099991;
			
			// aapt resource value: 0x7f020158
			public const int mr_button_connected_light = 2131099992;
			
			// aapt resource value: 0x7f020159
			public const int mr_button_connecting_dark = 2131099993;
			
			// aapt resource value: 0x7f02015a
			public const int mr_button_connecting_light = 2131099994;
			
			// aapt resource value: 0x7f02015b
			public const int mr_button_dark = 2131099995;
			
			// aapt resource value: 0x7f02015c
			public const int mr_button_light = 2131099996;
			
			// aapt resource value: 0x7f02015d
			public const int mr_dialog_close_dark = 2131099997;
			
			// aapt resource value: 0x7f02015e
			public const int mr_dialog_close_light = 2131099998;
			
			// aapt resource value: 0x7f02015f
			public const int mr_dialog_material_background_dark = 2131099999;
			
			// aapt resource value: 0x7f020160
			public const int mr_dialog_material_background_light = 2131100000;
			
			// aapt resource value: 0x7f020161
			public const int mr_group_collapse = 2131100001;
			
			// aapt resource value: 0x7f020162
			public const int mr_group_expand = 2131100002;
			
			// aapt resource value: 0x7f020163
			public const int mr_media_pause_dark = 2131100003;
			
			// aapt resource value: 0x7f020164
			public const int mr_media_pause_light = 2131100004;
			
			// aapt resource value: 0x7f020165
			public const int mr_media_play_dark = 2131100005;
			
			// aapt resource value: 0x7f020166
			public const int mr_media_play_light = 2131100006;
			
			// aapt resource value: 0x7f020167
			public const int mr_media_stop_dark = 2131100007;
			
			// aapt resource value: 0x7f020168
			public const int mr_media_stop_light = 2131100008;
			
			// aapt resource value: 0x7f020169
			public const int mr_vol_type_audiotrack_dark = 2131100009;
			
			// aapt resource value: 0x7f02016a
			public const int mr_vol_type_audiotrack_light = 2131100010;
			
			// aapt resource value: 0x7f02016b
			public const int notification = 2131100011;
			
			// aapt resource value: 0x7f02016c
			public const int notification_action_background = 2131100012;
			
			// aapt resource value: 0x7f02016d
			public const int notification_bg = 2131100013;
			
			// aapt resource value: 0x7f02016e
			public const int notification_bg_low = 2131100014;
			
			// aapt resource value: 0x7f02016f
			public const int notification_bg_low_normal = 2131100015;
			
			// aapt resource value: 0x7f020170
			public const int notification_bg_low_pressed = 2131100016;
			
			// aapt resource value: 0x7f020171
			public const int notification_bg_normal = 2131100017;
			
			// aapt resource value: 0x7f020172
			public const int notification_bg_normal_pressed = 2131100018;
			
			// aapt resource value: 0x7f020173
			public const int notification_icon_background = 2131100019;
			
			// aapt resource value: 0x7f020174
			public const int notification_template_icon_bg = 2131100020;
			
			// aapt resource value: 0x7f020175
			public const int notification_template_icon_low_bg = 2131100021;
			
			// aapt resource value: 0x7f020176
			public const int notification_tile_bg = 2131100022;
			
			// aapt resource value: 0x7f020177
			public const int notify_panel_notification_icon_bg = 2131100023;
			
			// aapt resource value: 0x7f020178
			public const int pause = 2131100024;
			
			// aapt resource value: 0x7f020179
			public const int pause_disabled = 2131100025;
			
			// aapt resource value: 0x7f02017a
			public const int pause_selector = 2131100026;
			
			// aapt resource value: 0x7f02017b
			public const int play = 2131100027;
			
			// aapt resource value: 0x7f02017e
			public const int playback_jump_back = 2131100030;
			
			// aapt resource value: 0x7f02017f
			public const int playback_jump_back_disabled = 2131100031;
			
			// aapt resource value: 0x7f020180
			public const int playback_jump_back_selector = 2131100032;
			
			// aapt resource value: 0x7f020181
			public const int playback_jump_forward = 2131100033;
			
			// aapt resource value: 0x7f020182
			public const int playback_jump_forward_disabled = 2131100034;
			
			// aapt resource value: 0x7f020183
			public const int playback_jump_forward_selector = 2131100035;
			
			// aapt resource value: 0x7f020184
			public const int playback_seek = 2131100036;
			
			// aapt resource value: 0x7f020185
			public const int playlight = 2131100037;
			
			// aapt resource value: 0x7f02017c
			public const int play_disabled = 2131100028;
			
			// aapt resource value: 0x7f02017d
			public const int play_selector = 2131100029;
			
			// aapt resource value: 0x7f020186
			public const int progressbar = 2131100038;
			
			// aapt resource value: 0x7f020187
			public const int ptz_arrow = 2131100039;
			
			// aapt resource value: 0x7f020188
			public const int reference = 2131100040;
			
			// aapt resource value: 0x7f020189
			public const int schedulebrowser_cancel = 2131100041;
			
			// aapt resource value: 0x7f02018a
			public const int schedulebrowser_messageitem = 2131100042;
			
			// aapt resource value: 0x7f02018b
			public const int schedulebrowser_messageitem_normal = 2131100043;
			
			// aapt resource value: 0x7f02018c
			public const int schedulebrowser_messageitem_pressed = 2131100044;
			
			// aapt resource value: 0x7f02018d
			public const int seek_bookmark = 2131100045;
			
			// aapt resource value: 0x7f02018e
			public const int server = 2131100046;
			
			// aapt resource value: 0x7f02018f
			public const int settings_listitem = 2131100047;
			
			// aapt resource value: 0x7f020190
			public const int settings_listitem_normal = 2131100048;
			
			// aapt resource value: 0x7f020191
			public const int settings_listitem_pressed = 2131100049;
			
			// aapt resource value: 0x7f020192
			public const int shrink = 2131100050;
			
			// aapt resource value: 0x7f020193
			public const int site = 2131100051;
			
			// aapt resource value: 0x7f020194
			public const int site_inactive = 2131100052;
			
			// aapt resource value: 0x7f020195
			public const int site_suspended = 2131100053;
			
			// aapt resource value: 0x7f020196
			public const int snapshot = 2131100054;
			
			// aapt resource value: 0x7f020197
			public const int snapshot_disabled = 2131100055;
			
			// aapt resource value: 0x7f020198
			public const int snapshot_selector = 2131100056;
			
			// aapt resource value: 0x7f020199
			public const int tile_background = 2131100057;
			
			// aapt resource value: 0x7f02019a
			public const int tile_bottom_controls_background = 2131100058;
			
			// aapt resource value: 0x7f02019b
			public const int tile_button = 2131100059;
			
			// aapt resource value: 0x7f02019c
			public const int tile_controls_background = 2131100060;
			
			// aapt resource value: 0x7f02019d
			public const int tile_error_background = 2131100061;
			
			// aapt resource value: 0x7f02019e
			public const int tile_header_background = 2131100062;
			
			// aapt resource value: 0x7f02019f
			public const int tile_live_button = 2131100063;
			
			// aapt resource value: 0x7f0201a0
			public const int tile_message_background = 2131100064;
			
			// aapt resource value: 0x7f0201a1
			public const int tile_ptz_header_background = 2131100065;
			
			// aapt resource value: 0x7f0201a2
			public const int tile_textbutton = 2131100066;
			
			// aapt resource value: 0x7f0201a3
			public const int tile_textbutton_disabled = 2131100067;
			
			// aapt resource value: 0x7f0201a4
			public const int tile_textbutton_normal = 2131100068;
			
			// aapt resource value: 0x7f0201a5
			public const int tile_textbutton_pressed = 2131100069;
			
			// aapt resource value: 0x7f0201a6
			public const int tilebackground = 2131100070;
			
			// aapt resource value: 0x7f0201a7
			public const int tilebackground_droptarget = 2131100071;
			
			// aapt resource value: 0x7f0201a8
			public const int timeline_bookmark = 2131100072;
			
			// aapt resource value: 0x7f0201a9
			public const int timeline_cursor = 2131100073;
			
			// aapt resource value: 0x7f0201aa
			public const int timeline_future = 2131100074;
			
			// aapt resource value: 0x7f0201ab
			public const int timeline_seekingcursor = 2131100075;
			
			// aapt resource value: 0x7f0201ac
			public const int timeselection_background = 2131100076;
			
			// aapt resource value: 0x7f0201ad
			public const int timeselection_cursor = 2131100077;
			
			// aapt resource value: 0x7f0201ae
			public const int timeselection_invalid = 2131100078;
			
			// aapt resource value: 0x7f0201af
			public const int timeselection_tick = 2131100079;
			
			// aapt resource value: 0x7f0201b0
			public const int title_smartoffice = 2131100080;
			
			// aapt resource value: 0x7f0201b1
			public const int title_smartoffice_small = 2131100081;
			
			// aapt resource value: 0x7f0201b2
			public const int toggleButton = 2131100082;
			
			// aapt resource value: 0x7f0201b3
			public const int tooltip_frame_dark = 2131100083;
			
			// aapt resource value: 0x7f0201b4
			public const int tooltip_frame_light = 2131100084;
			
			// aapt resource value: 0x7f0201b5
			public const int trash = 2131100085;
			
			// aapt resource value: 0x7f0201b6
			public const int undo = 2131100086;
			
			// aapt resource value: 0x7f0201b7
			public const int videosequencequery_data_available = 2131100087;
			
			// aapt resource value: 0x7f0201b8
			public const int videosequencequery_inprogress = 2131100088;
			
			// aapt resource value: 0x7f0201b9
			public const int videosequencequery_servicenotprovidedbyserver = 2131100089;
			
			// aapt resource value: 0x7f0201ba
			public const int warning = 2131100090;
			
			// aapt resource value: 0x7f0201bb
			public const int zoom = 2131100091;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
	}
}
#pragma warning restore 1591
