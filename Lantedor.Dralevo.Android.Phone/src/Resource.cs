/*
 * Holds the integer tables of the app's Resource class: the nested Styleable class fills a series
 * of int arrays in its static constructor, and the nested Xml class exposes one integer constant.
 * Both nested classes have private constructors, so they are used only through static members. In
 * Styleable, every array is assigned first and ResourceIdManager.UpdateIdValues is called last, so
 * that call runs after all arrays are in place. The values are positional: any code that reads an
 * entry by index depends on each array's exact order and length. Each array here lists its values
 * in ascending order.
 */
namespace Lantedor.Dralevo.Android.Phone{
    
    
    public partial class Resource {
        
        public partial class Styleable {
            
            /// <summary>
            /// Runs once, before the first use of any non-constant static member of Styleable, and
            /// the runtime lets only one thread run it. If any statement here throws, the type
            /// becomes unusable and later accesses throw TypeInitializationException. The arrays
            /// are assigned one after another and have no dependency on each other, but the final
            /// UpdateIdValues call must stay after all of them.
            /// </summary>
            static Styleable() {
                // Shares its first two entries, 2130837554 and 2130837555 at indexes 0 and 1, with
                // ActionMode, but index 2 differs: 2130837556 here versus 2130837578 in
                // ActionMode. An index is therefore only meaningful against its own array. Many
                // later entries, such as 2130837595 through 2130837600, also appear in Toolbar at
                // other positions.
                ActionBar = new int[] {
                        2130837554,
                        2130837555,
                        2130837556,
                        2130837595,
                        2130837596,
                        2130837597,
                        2130837598,
                        2130837599,
                        2130837600,
                        2130837603,
                        2130837608,
                        2130837609,
                        2130837620,
                        2130837642,
                        2130837643,
                        2130837644,
                        2130837645,
                        2130837646,
                        2130837653,
                        2130837656,
                        2130837680,
                        2130837700,
                        2130837712,
                        2130837715,
                        2130837716,
                        2130837748,
                        2130837751,
                        2130837780,
                        2130837789};
                // Holds a single value at index 0; the same value also opens
                // CoordinatorLayout_Layout and LinearLayoutCompat_Layout, each at index 0.
                ActionBarLayout = new int[] {
                        16842931};
                ActionMenuItemView = new int[] {
                        16843071};
                ActionMenuView = new int[] {
                        -1};
                // Six entries, with 2130837554, 2130837555, 2130837642, 2130837751 and 2130837789
                // also present in ActionBar. Adding a value in the middle would shift the indexes
                // of every entry after it.
                ActionMode = new int[] {
                        2130837554,
                        2130837555,
                        2130837578,
                        2130837642,
                        2130837751,
                        2130837789};
                ActivityChooserView = new int[] {
                        2130837621,
                        2130837654};
                AlertDialog = new int[] {
                        16842994,
                        2130837567,
                        2130837568,
                        2130837671,
                        2130837672,
                        2130837697,
                        2130837734,
                        2130837735};
                // Holds the same six values, in the same order, as StateListDrawable further down.
                // The two are separate array instances, so writing into one element does not
                // change the other.
                AnimatedStateListDrawableCompat = new int[] {
                        16843036,
                        16843156,
                        16843157,
                        16843158,
                        16843532,
                        16843533};
                // Its second value, 16843161, is also the first of
                // AnimatedStateListDrawableTransition and the only entry of StateListDrawableItem.
                AnimatedStateListDrawableItem = new int[] {
                        16842960,
                        16843161};
                AnimatedStateListDrawableTransition = new int[] {
                        16843161,
                        16843849,
                        16843850,
                        16843851};
                AppCompatImageView = new int[] {
                        16843033,
                        2130837742,
                        2130837778,
                        2130837779};
                AppCompatSeekBar = new int[] {
                        16843074,
                        2130837773,
                        2130837774,
                        2130837775};
                // Seven entries that begin with 16842804, the same first value as
                // AppCompatTextView; the rest of this array differs from that one.
                AppCompatTextHelper = new int[] {
                        16842804,
                        16843117,
                        16843118,
                        16843119,
                        16843120,
                        16843666,
                        16843667};
                // Eleven entries; 2130837630 sits at index 7 and 2130837757 at index 10 here,
                // while in TextAppearance the same two values sit at indexes 11 and 12.
                AppCompatTextView = new int[] {
                        16842804,
                        2130837549,
                        2130837550,
                        2130837551,
                        2130837552,
                        2130837553,
                        2130837628,
                        2130837630,
                        2130837658,
                        2130837668,
                        2130837757};
                // The longest array in this class. Because readers depend on position, inserting,
                // removing or reordering one entry moves the index of every entry after it, which
                // would make indexed lookups return the value of a neighbouring entry.
                AppCompatTheme = new int[] {
                        16842839,
                        16842926,
                        2130837504,
                        2130837505,
                        2130837506,
                        2130837507,
                        2130837508,
                        2130837509,
                        2130837510,
                        2130837511,
                        2130837512,
                        2130837513,
                        2130837514,
                        2130837515,
                        2130837516,
                        2130837518,
                        2130837519,
                        2130837520,
                        2130837521,
                        2130837522,
                        2130837523,
                        2130837524,
                        2130837525,
                        2130837526,
                        2130837527,
                        2130837528,
                        2130837529,
                        2130837530,
                        2130837531,
                        2130837532,
                        2130837533,
                        2130837534,
                        2130837537,
                        2130837538,
                        2130837539,
                        2130837540,
                        2130837541,
                        2130837548,
                        2130837560,
                        2130837561,
                        2130837562,
                        2130837563,
                        2130837564,
                        2130837565,
                        2130837570,
                        2130837571,
                        2130837574,
                        2130837575,
                        2130837582,
                        2130837583,
                        2130837584,
                        2130837585,
                        2130837586,
                        2130837587,
                        2130837588,
                        2130837589,
                        2130837590,
                        2130837592,
                        2130837601,
                        2130837605,
                        2130837606,
                        2130837607,
                        2130837610,
                        2130837612,
                        2130837615,
                        2130837616,
                        2130837617,
                        2130837618,
                        2130837619,
                        2130837644,
                        2130837652,
                        2130837669,
                        2130837670,
                        2130837673,
                        2130837674,
                        2130837675,
                        2130837676,
                        2130837677,
                        2130837678,
                        2130837679,
                        2130837708,
                        2130837709,
                        2130837710,
                        2130837711,
                        2130837713,
                        2130837719,
                        2130837720,
                        2130837721,
                        2130837722,
                        2130837727,
                        2130837728,
                        2130837729,
                        2130837730,
                        2130837739,
                        2130837740,
                        2130837755,
                        2130837758,
                        2130837759,
                        2130837760,
                        2130837761,
                        2130837762,
                        2130837763,
                        2130837764,
                        2130837765,
                        2130837766,
                        2130837767,
                        2130837790,
                        2130837791,
                        2130837792,
                        2130837793,
                        2130837799,
                        2130837801,
                        2130837802,
                        2130837803,
                        2130837804,
                        2130837805,
                        2130837806,
                        2130837807,
                        2130837808,
                        2130837809,
                        2130837810};
                AttachedSlider = new int[] {
                        2130837667,
                        2130837736,
                        2130837776,
                        2130837777};
                ButtonBarLayout = new int[] {
                        2130837542};
                ColorStateListItem = new int[] {
                        16843173,
                        16843551,
                        2130837543};
                CompoundButton = new int[] {
                        16843015,
                        2130837572,
                        2130837573};
                CoordinatorLayout = new int[] {
                        2130837657,
                        2130837745};
                // Starts with the same value as ActionBarLayout and LinearLayoutCompat_Layout,
                // followed by six values that occur in no other array here.
                CoordinatorLayout_Layout = new int[] {
                        16842931,
                        2130837661,
                        2130837662,
                        2130837663,
                        2130837664,
                        2130837665,
                        2130837666};
                DrawerArrowToggle = new int[] {
                        2130837545,
                        2130837546,
                        2130837559,
                        2130837581,
                        2130837613,
                        2130837640,
                        2130837738,
                        2130837769};
                FontFamily = new int[] {
                        2130837631,
                        2130837632,
                        2130837633,
                        2130837634,
                        2130837635,
                        2130837636};
                // Ten entries: five in the 1684xxxx range followed by five larger values, all kept
                // in ascending order.
                FontFamilyFont = new int[] {
                        16844082,
                        16844083,
                        16844095,
                        16844143,
                        16844144,
                        2130837629,
                        2130837637,
                        2130837638,
                        2130837639,
                        2130837798};
                // Twelve entries; its first value is not shared with GradientColorItem, whose
                // entries are 16843173 and 16844052, and 16843173 also opens ColorStateListItem.
                GradientColor = new int[] {
                        16843165,
                        16843166,
                        16843169,
                        16843170,
                        16843171,
                        16843172,
                        16843265,
                        16843275,
                        16844048,
                        16844049,
                        16844050,
                        16844051};
                GradientColorItem = new int[] {
                        16843173,
                        16844052};
                HorizontalDateSpinner = new int[] {
                        2130837701};
                // Nine entries; 2130837609 at index 5 is also found in ActionBar at index 11,
                // another case where one value has different positions in different arrays.
                LinearLayoutCompat = new int[] {
                        16842927,
                        16842948,
                        16843046,
                        16843047,
                        16843048,
                        2130837609,
                        2130837611,
                        2130837683,
                        2130837732};
                LinearLayoutCompat_Layout = new int[] {
                        16842931,
                        16842996,
                        16842997,
                        16843137};
                ListPopupWindow = new int[] {
                        16843436,
                        16843437};
                LoadingImageView = new int[] {
                        2130837576,
                        2130837650,
                        2130837651};
                MediaRouteButton = new int[] {
                        16843071,
                        16843072,
                        2130837622,
                        2130837686};
                // Every value in this array also appears in MenuItem, but at different indexes:
                // 16842960 is index 2 here and index 2 there, while 16843230 is index 3 here and
                // index 5 there.
                MenuGroup = new int[] {
                        16842766,
                        16842960,
                        16843156,
                        16843230,
                        16843231,
                        16843232};
                // Twenty-three entries, the second longest after AppCompatTheme and Toolbar, so
                // its positional layout is easy to disturb with a single edit.
                MenuItem = new int[] {
                        16842754,
                        16842766,
                        16842960,
                        16843014,
                        16843156,
                        16843230,
                        16843231,
                        16843233,
                        16843234,
                        16843235,
                        16843236,
                        16843237,
                        16843375,
                        2130837517,
                        2130837535,
                        2130837536,
                        2130837544,
                        2130837594,
                        2130837647,
                        2130837648,
                        2130837702,
                        2130837731,
                        2130837794};
                MenuView = new int[] {
                        16842926,
                        16843052,
                        16843053,
                        16843054,
                        16843055,
                        16843056,
                        16843057,
                        2130837714,
                        2130837746};
                PopupWindow = new int[] {
                        16843126,
                        16843465,
                        2130837703};
                PopupWindowBackgroundState = new int[] {
                        2130837744};
                RecycleListView = new int[] {
                        2130837704,
                        2130837707};
                RecyclerView = new int[] {
                        16842948,
                        16842993,
                        2130837623,
                        2130837624,
                        2130837625,
                        2130837626,
                        2130837627,
                        2130837660,
                        2130837723,
                        2130837737,
                        2130837743};
                // Seventeen entries; 16842970 at index 0 is also the second entry of View.
                SearchView = new int[] {
                        16842970,
                        16843039,
                        16843296,
                        16843364,
                        2130837577,
                        2130837593,
                        2130837604,
                        2130837641,
                        2130837649,
                        2130837659,
                        2130837717,
                        2130837718,
                        2130837725,
                        2130837726,
                        2130837747,
                        2130837752,
                        2130837800};
                SignInButton = new int[] {
                        2130837569,
                        2130837591,
                        2130837724};
                SlidingButton = new int[] {
                        2130837547};
                // Contains 2130837712, which also appears in ActionBar and Toolbar.
                Spinner = new int[] {
                        16842930,
                        16843126,
                        16843131,
                        16843362,
                        2130837712};
                // Same contents as AnimatedStateListDrawableCompat; keep the two in step only if
                // both are meant to hold the same values, since nothing here links them.
                StateListDrawable = new int[] {
                        16843036,
                        16843156,
                        16843157,
                        16843158,
                        16843532,
                        16843533};
                StateListDrawableItem = new int[] {
                        16843161};
                // Fourteen entries, beginning with three values in the 16843xxx range and then
                // eleven larger ones.
                SwitchCompat = new int[] {
                        16843044,
                        16843045,
                        16843074,
                        2130837733,
                        2130837741,
                        2130837753,
                        2130837754,
                        2130837756,
                        2130837770,
                        2130837771,
                        2130837772,
                        2130837795,
                        2130837796,
                        2130837797};
                // Thirteen entries; the last two, at indexes 11 and 12, are the same values
                // AppCompatTextView holds at indexes 7 and 10.
                TextAppearance = new int[] {
                        16842901,
                        16842902,
                        16842903,
                        16842904,
                        16842906,
                        16842907,
                        16843105,
                        16843106,
                        16843107,
                        16843108,
                        16843692,
                        2130837630,
                        2130837757};
                // Twenty-nine entries, the same count as ActionBar, with which it shares several
                // values at different indexes.
                Toolbar = new int[] {
                        16842927,
                        16843072,
                        2130837566,
                        2130837579,
                        2130837580,
                        2130837595,
                        2130837596,
                        2130837597,
                        2130837598,
                        2130837599,
                        2130837600,
                        2130837680,
                        2130837681,
                        2130837682,
                        2130837698,
                        2130837699,
                        2130837712,
                        2130837748,
                        2130837749,
                        2130837750,
                        2130837780,
                        2130837781,
                        2130837782,
                        2130837783,
                        2130837784,
                        2130837785,
                        2130837786,
                        2130837787,
                        2130837788};
                View = new int[] {
                        16842752,
                        16842970,
                        2130837705,
                        2130837706,
                        2130837768};
                ViewBackgroundHelper = new int[] {
                        16842964,
                        2130837557,
                        2130837558};
                ViewStubCompat = new int[] {
                        16842960,
                        16842994,
                        16842995};
                // Called only after every array above has been assigned, so whatever this runtime
                // call does with resource values sees the complete set; moving it earlier would
                // run it before later arrays exist.
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            /// <summary>
            /// Private and empty, so Styleable cannot be instantiated and is reached only through
            /// its static members.
            /// </summary>
            private Styleable() {
            }
        }
        
        /// <summary>Flat list of all resources in this category.</summary>
        public class Xml {
            
            // aapt resource value: 0x7F0E0000
            public const int file_paths = 2131623936;
            
            /// <summary>
            /// Because file_paths is a const, callers have its value compiled into their own code,
            /// so reading it does not trigger this static constructor; a changed value also reaches
            /// other assemblies only once they are recompiled.
            /// </summary>
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            /// <summary>
            /// Private and empty, so Xml cannot be instantiated and its constant is read through
            /// the type name.
            /// </summary>
            private Xml() {
            }
        }
    }
}
