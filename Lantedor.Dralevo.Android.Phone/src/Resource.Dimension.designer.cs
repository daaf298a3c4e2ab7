#pragma warning disable 1591

namespace Lantedor.Dralevo.Android.Phone {
	public partial class Resource {
		
		public partial class Dimension {
			
			// aapt resource value: 0x7f050000
			public const int abc_action_bar_content_inset_material = 2131034112;
			
			// aapt resource value: 0x7f050001
			public const int abc_action_bar_content_inset_with_nav = 2131034113;
			
			// aapt resource value: 0x7f050002
			public const int abc_action_bar_default_height_material = 2131034114;
			
			// aapt resource value: 0x7f050003
			public const int abc_action_bar_default_padding_end_material = 2131034115;
			
			// aapt resource value: 0x7f050004
			public const int abc_action_bar_default_padding_start_material = 2131034116;
			
			// aapt resource value: 0x7f050005
			public const int abc_action_bar_elevation_material = 2131034117;
			
			// aapt resource value: 0x7f050006
			public const int abc_action_bar_icon_vertical_padding_material = 2131034118;
			
			// aapt resource value: 0x7f050007
			public const int abc_action_bar_overflow_padding_end_material = 2131034119;
			
			// aapt resource value: 0x7f050008
			public const int abc_action_bar_overflow_padding_start_material = 2131034120;
			
			// aapt resource value: 0x7f050009
			public const int abc_action_bar_stacked_max_height = 2131034121;
			
			// aapt resource value: 0x7f05000a
			public const int abc_action_bar_stacked_tab_max_width = 2131034122;
			
			// aapt resource value: 0x7f05000b
			public const int abc_action_bar_subtitle_bottom_margin_material = 2131034123;
			
			// aapt resource value: 0x7f05000c
			public const int abc_action_bar_subtitle_top_margin_material = 2131034124;
			
			// aapt resource value: 0x7f05000d
			public const int abc_action_button_min_height_material = 2131034125;
			
			// aapt resource value: 0x7f05000e
			public const int abc_action_button_min_width_material = 2131034126;
			
			// aapt resource value: 0x7f05000f
			public const int abc_action_button_min_width_overflow_material = 2131034127;
			
			// aapt resource value: 0x7f050010
			public const int abc_alert_dialog_button_bar_height = 2131034128;
			
			// aapt resource value: 0x7f050011
			public const int abc_alert_dialog_button_dimen = 2131034129;
			
			// aapt resource value: 0x7f050012
			public const int abc_button_inset_horizontal_material = 2131034130;
			
			// aapt resource value: 0x7f050013
			public const int abc_button_inset_vertical_material = 2131034131;
			
			// aapt resource value: 0x7f050014
			public const int abc_button_padding_horizontal_material = 2131034132;
			
			// aapt resource value: 0x7f050015
			public const int abc_button_padding_vertical_material = 2131034133;
			
			// aapt resource value: 0x7f050016
			public const int abc_cascading_menus_min_smallest_width = 2131034134;
			
			// aapt resource value: 0x7f050017
			public const int abc_config_prefDialogWidth = 2131034135;
			
			// aapt resource value: 0x7f050018
			public const int abc_control_corner_material = 2131034136;
			
			// aapt resource value: 0x7f050019
			public const int abc_control_inset_material = 2131034137;
			
			// aapt resource value: 0x7f05001a
			public const int abc_control_padding_material = 2131034138;
			
			// aapt resource value: 0x7f05001b
			public const int abc_dialog_corner_radius_material = 2131034139;
			
			// aapt resource value: 0x7f05001c
			public const int abc_dialog_fixed_height_major = 2131034140;
			
			// aapt resource value: 0x7f05001d
			public const int abc_dialog_fixed_height_minor = 2131034141;
			
			// aapt resource value: 0x7f05001e
			public const int abc_dialog_fixed_width_major = 2131034142;
			
			// aapt resource value: 0x7f05001f
			public const int abc_dialog_fixed_width_minor = 2131034143;
			
			// aapt resource value: 0x7f050020
			public const int abc_dialog_list_padding_bottom_no_buttons = 2131034144;
			
			// aapt resource value: 0x7f050021
			public const int abc_dialog_list_padding_top_no_title = 2131034145;
			
			// aapt resource value: 0x7f050022
			public const int abc_dialog_min_width_major = 2131034146;
			
			// aapt resource value: 0x7f050023
			public const int abc_dialog_min_width_minor = 2131034147;
			
			// aapt resource value: 0x7f050024
			public const int abc_dialog_padding_material = 2131034148;
			
			// aapt resource value: 0x7f050025
			public const int abc_dialog_padding_top_material = 2131034149;
			
			// aapt resource value: 0x7f050026
			public const int abc_dialog_title_divider_material = 2131034150;
			
			// aapt resource value: 0x7f050027
			public const int abc_disabled_alpha_material_dark = 2131034151;
			
			// aapt resource value: 0x7f050028
			public const int abc_disabled_alpha_material_light = 2131034152;
			
			// aapt resource value: 0x7f050029
			public const int abc_dropdownitem_icon_width = 2131034153;
			
			// aapt resource value: 0x7f05002a
			public const int abc_dropdownitem_text_padding_left = 2131034154;
			
			// aapt resource value: 0x7f05002b
			public const int abc_dropdownitem_text_padding_right = 2131034155;
			
			// aapt resource value: 0x7f05002c
			public const int abc_edit_text_inset_bottom_material = 2131034156;
			
			// aapt resource value: 0x7f05002d
			public const int abc_edit_text_inset_horizontal_material = 2131034157;
			
			// aapt resource value: 0x7f05002e
			public const int abc_edit_text_inset_top_material = 2131034158;
			
			// aapt resource value: 0x7f05002f
			public const int abc_floating_window_z = 2131034159;
			
			// aapt resource value: 0x7f050030
			public const int abc_list_item_padding_horizontal_material = 2131034160;
			
			// aapt resource value: 0x7f050031
			public const int abc_panel_menu_list_width = 2131034161;
			
			// aapt resource value: 0x7f050032
			public const int abc_progress_bar_height_material = 2131034162;
			
			// aapt resource value: 0x7f050033
			public const int abc_search_view_preferred_height = 2131034163;
			
			// aapt resource value: 0x7f050034
			public const int abc_search_view_preferred_width = 2131034164;
			
			// aapt resource value: 0x7f050035
			public const int abc_seekbar_track_background_height_material = 2131034165;
			
			// aapt resource value: 0x7f050036
			public const int abc_seekbar_track_progress_height_material = 2131034166;
			
			// aapt resource value: 0x7f050037
			public const int abc_select_dialog_padding_start_material = 2131034167;
			
			// aapt resource value: 0x7f050038
			public const int abc_switch_padding = 2131034168;
			
			// aapt resource value: 0x7f050039
			public const int abc_text_size_body_1_material = 2131034169;
			
			// aapt resource value: 0x7f05003a
			public const int abc_text_size_body_2_material = 2131034170;
			
			// aapt resource value: 0x7f05003b
			public const int abc_text_size_button_material = 2131034171;
			
			// aapt resource value: 0x7f05003c
			public const int abc_text_size_caption_material = 2131034172;
			
			// aapt resource value: 0x7f05003d
			public const int abc_text_size_display_1_material = 2131034173;
			
			// aapt resource value: 0x7f05003e
			public const int abc_text_size_display_2_material = 2131034174;
			
			// aapt resource value: 0x7f05003f
			public const int abc_text_size_display_3_material = 2131034175;
			
			// aapt resource value: 0x7f050040
			public const int abc_text_size_display_4_material = 2131034176;
			
			// aapt resource value: 0x7f050041
			public const int abc_text_size_headline_material = 2131034177;
			
			// aapt resource value: 0x7f050042
			public const int abc_text_size_large_material = 2131034178;
			
			// aapt resource value: 0x7f050043
			public const int abc_text_size_medium_material = 2131034179;
			
			// aapt resource value: 0x7f050044
			public const int abc_text_size_menu_header_material = 2131034180;
			
			// aapt resource value: 0x7f050045
			public const int abc_text_size_menu_material = 2131034181;
			
			// aapt resource value: 0x7f050046
			public const int abc_text_size_small_material = 2131034182;
			
			// aapt resource value: 0x7f050047
			public const int abc_text_size_subhead_material = 2131034183;
			
			// aapt resource value: 0x7f050048
			public const int abc_text_size_subtitle_material_toolbar = 2131034184;
			
			// aapt resource value: 0x7f050049
			public const int abc_text_size_title_material = 2131034185;
			
			// aapt resource value: 0x7f05004a
			public const int abc_text_size_title_material_toolbar = 2131034186;
			
			// aapt resource value: 0x7f05004b
			public const int compat_button_inset_horizontal_material = 2131034187;
			
			// aapt resource value: 0x7f05004c
			public const int compat_button_inset_vertical_material = 2131034188;
			
			// aapt resource value: 0x7f05004d
			public const int compat_button_padding_horizontal_material = 2131034189;
			
			// aapt resource value: 0x7f05004e
			public const int compat_button_padding_vertical_material = 2131034190;
			
			// aapt resource value: 0x7f05004f
			public const int compat_control_corner_material = 2131034191;
			
			// aapt resource value: 0x7f050050
			public const int compat_notification_large_icon_max_height = 2131034192;
			
			// aapt resource value: 0x7f050051
			public const int compat_notification_large_icon_max_width = 2131034193;
			
			// aapt resource value: 0x7f050052
			public const int disabled_alpha_material_dark = 2131034194;
			
			// aapt resource value: 0x7f050053
			public const int disabled_alpha_material_light = 2131034195;
			
			// aapt resource value: 0x7f050054
			public const int fastscroll_default_thickness = 2131034196;
			
			// aapt resource value: 0x7f050055
			public const int fastscroll_margin = 2131034197;
			
			// aapt resource value: 0x7f050056
			public const int fastscroll_minimum_range = 2131034198;
			
			// aapt resource value: 0x7f050057
			public const int highlight_alpha_material_colored = 2131034199;
			
			// aapt resource value: 0x7f050058
			public const int highlight_alpha_material_dark = 2131034200;
			
			// aapt resource value: 0x7f050059
			public const int highlight_alpha_material_light = 2131034201;
			
			// aapt resource value: 0x7f05005a
			public const int hint_alpha_material_dark = 2131034202;
			
			// aapt resource value: 0x7f05005b
			public const int hint_alpha_material_light = 2131034203;
			
			// aapt resource value: 0x7f05005c
			public const int hint_pressed_alpha_material_dark = 2131034204;
			
			// aapt resource value: 0x7f05005d
			public const int hint_pressed_alpha_material_light = 2131034205;
			
			// aapt resource value: 0x7f05005e
			public const int item_touch_helper_max_drag_scroll_per_frame = 2131034206;
			
			// aapt resource value: 0x7f05005f
			public const int item_touch_helper_swipe_escape_max_velocity = 2131034207;
			
			// aapt resource value: 0x7f050060
			public const int item_touch_helper_swipe_escape_velocity = 2131034208;
			
			// aapt resource value: 0x7f050061
			public const int mr_controller_volume_group_list_item_height = 2131034209;
			
			// aapt resource value: 0x7f050062
			public const int mr_controller_volume_group_list_item_icon_size = 2131034210;
			
			// aapt resource value: 0x7f050063
			public const int mr_controller_volume_group_list_max_height = 2131034211;
			
			// aapt resource value: 0x7f050064
			public const int mr_controller_volume_group_list_padding_top = 2131034212;
			
			// aapt resource value: 0x7f050065
			public const int mr_dialog_fixed_width_major = 2131034213;
			
			// aapt resource value: 0x7f050066
			public const int mr_dialog_fixed_width_minor = 2131034214;
			
			// aapt resource value: 0x7f050067
			public const int notification_action_icon_size = 2131034215;
			
			// aapt resource value: 0x7f050068
			public const int notification_action_text_size = 2131034216;
			
			// aapt resource value: 0x7f050069
			public const int notification_big_circle_margin = 2131034217;
			
			// aapt resource value: 0x7f05006a
			public const int notification_content_margin_start = 2131034218;
			
			// aapt resource value: 0x7f05006b
			public const int notification_large_icon_height = 2131034219;
			
			// aapt resource value: 0x7f05006c
			public const int notification_large_icon_width = 2131034220;
			
			// aapt resource value: 0x7f05006d
			public const int notification_main_column_padding_top = 2131034221;
			
			// aapt resource value: 0x7f05006e
			public const int notification_media_narrow_margin = 2131034222;
			
			// aapt resource value: 0x7f05006f
			public const int notification_right_icon_size = 2131034223;
			
			// aapt resource value: 0x7f050070
			public const int notification_right_side_padding_top = 2131034224;
			
			// aapt resource value: 0x7f050071
			public const int notification_small_icon_background_padding = 2131034225;
			
			// aapt resource value: 0x7f050072
			public const int notification_small_icon_size_as_large = 2131034226;
			
			// aapt resource value: 0x7f050073
			public const int notification_subtext_size = 2131034227;
			
			// aapt resource value: 0x7f050074
			public const int notification_top_pad = 2131034228;
			
			// aapt resource value: 0x7f050075
			public const int notification_top_pad_large_text = 2131034229;
			
			// aapt resource value: 0x7f050076
			public const int ptz_zoom_circle_radius = 2131034230;
			
			// aapt resource value: 0x7f050077
			public const int ptz_zoom_circle_stroke = 2131034231;
			
			// aapt resource value: 0x7f050078
			public const int ptz_zoom_plus_size = 2131034232;
			
			// aapt resource value: 0x7f050079
			public const int ptz_zoom_plus_stroke = 2131034233;
			
			// aapt resource value: 0x7f05007a
			public const int subtitle_corner_radius = 2131034234;
			
			// aapt resource value: 0x7f05007b
			public const int subtitle_outline_width = 2131034235;
			
			// aapt resource value: 0x7f05007c
			public const int subtitle_shadow_offset = 2131034236;
			
			// aapt resource value: 0x7f05007d
			public const int subtitle_shadow_radius = 2131034237;
			
			// aapt resource value: 0x7f05007e
			public const int tooltip_corner_radius = 2131034238;
			
			// aapt resource value: 0x7f05007f
			public const int tooltip_horizontal_padding = 2131034239;
			
			// aapt resource value: 0x7f050080
			public const int tooltip_margin = 2131034240;
			
			// aapt resource value: 0x7f050081
			public const int tooltip_precise_anchor_extra_offset = 2131034241;
			
			// aapt resource value: 0x7f050082
			public const int tooltip_precise_anchor_threshold = 2131034242;
			
			// aapt resource value: 0x7f050083
			public const int tooltip_vertical_padding = 2131034243;
			
			// aapt resource value: 0x7f050084
			public const int tooltip_y_offset_non_touch = 2131034244;
			
			// aapt resource value: 0x7f050085
			public const int tooltip_y_offset_touch = 2131034245;
			
			static Dimension() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension() {
			}
		}
	}
}
#pragma warning restore 1591
