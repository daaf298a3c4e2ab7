#pragma warning disable 1591
// Resource names the app's code and Lantedor.Sollarel.Android.Core use that the generated tables above lack
// (added with free ids of the same kind), and the declarations of the Styleable arrays the static constructor fills.

namespace Lantedor.Sollarel.Android.Phone
{
	public partial class Resource
	{
		public partial class Animation
		{
			/// <summary>
			/// These ids are const, so the compiler copies them into every caller, and a changed
			/// value needs the callers rebuilt. Each id must differ from every id the generated
			/// table uses for the same kind.
			/// </summary>
			public const int anim_in = 2130771968;
			public const int anim_out = 2130771969;

			/// <summary>
			/// A class can have only one static constructor across all its partial parts, so the
			/// generated part of Animation must not declare one. This one runs UpdateIdValues on
			/// first use of the class; Color, Dimension, Style and Attribute below follow the same
			/// rule.
			/// </summary>
			static Animation()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Color
		{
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

		public partial class Dimension
		{
			public const int ptz_zoom_circle_radius = 2131034230;
			public const int ptz_zoom_circle_stroke = 2131034231;
			public const int ptz_zoom_plus_size = 2131034232;
			public const int ptz_zoom_plus_stroke = 2131034233;

			static Dimension()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
		}

		public partial class Id
		{
			public const int DoNotSellMyPersonalInformation = 2131165685;
			public const int LiveJumpBackSlider = 2131165686;
			public const int PlaybackJumpBackAttachedSlider = 2131165687;
			public const int PlaybackJumpForwardAttachedSlider = 2131165688;
		}

		public partial class Style
		{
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
			/// These ids sit in gaps between the generated attribute ids rather than in one run, so
			/// a new id must be checked against each generated value.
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
			/// Only declared here. The static constructor fills them, and C# runs it before any of
			/// these fields is first read.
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
			/// Indexes into AttachedSlider. The array has to hold levelsdescription, slider, ticker
			/// and tickerguide at positions 0 to 3 in this order, or values read through these
			/// indexes come from the wrong attribute.
			/// </summary>
			public const int AttachedSlider_levelsdescription = 0;
			public const int AttachedSlider_slider = 1;
			public const int AttachedSlider_ticker = 2;
			public const int AttachedSlider_tickerguide = 3;
			/// <summary>
			/// Index 0 into SlidingButton, so that array has to start with the attachedslider
			/// attribute.
			/// </summary>
			public const int SlidingButton_attachedslider = 0;
		}
	}
}
#pragma warning restore 1591
