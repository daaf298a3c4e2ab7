/*
 * A composite Android view that edits the time of day of a DateTime using separate hour, minute
 * and second NumberPickers, plus an AM/PM picker shown only in 12-hour mode. The Time setter
 * stores the value, and Refresh pushes each component into the pickers under m_internalRefresh,
 * which makes the ValueChanged handlers ignore those programmatic writes. A user edit builds a new
 * DateTime from the stored date with one component replaced and hands it to DoTimeChange, which
 * sets Time and raises TimeSelectionChanged with the old and new values. The hour picker always
 * holds 0–23; in 12-hour mode only its labels differ, and the AM/PM picker moves the hour by
 * twelve.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Diagnostics;
using Java.Lang;
using DateFormat = Android.Text.Format.DateFormat;
using Exception = System.Exception;

namespace Lantedor.ScMobile.Android.Core
{
    public class TimePickerWithSeconds : LinearLayout
    {
        /// <summary>
        /// Labels the 0–23 hour picker and derives from Java.Lang.Object so Android can call it
        /// through the Java formatter interface. In 24-hour mode it shows two digits (7 gives
        /// "07"). In 12-hour mode 0 gives "12", 12 gives "12" and 13 gives "01".
        /// </summary>
        private class TwoDigitHourFormatter : Java.Lang.Object, NumberPicker.IFormatter
        {
            private readonly bool m_is24Hour;

            public TwoDigitHourFormatter(bool is24Hour)
            {
                m_is24Hour = is24Hour;
            }

            public string Format(int value)
            {
                if (m_is24Hour)
                {
                    return value.ToString("D2");
                }

                if (value == 0)
                {
                    return "12";
                }

                if (value > 12)
                {
                    value -= 12;
                }

                return value.ToString("D2");
            }
        }

        /// <summary>
        /// Pads minutes and seconds to two digits, so 5 shows as "05".
        /// </summary>
        private class TwoDigitFormatter : Java.Lang.Object, NumberPicker.IFormatter
        {
            public string Format(int value)
            {
                return value.ToString("D2");
            }
        }

        /// <summary>
        /// Raised for user edits only, where NewValue keeps OldValue's date and changes the time of
        /// day.
        /// </summary>
        public class TimeChangedEventArgs : EventArgs
        {
            public DateTime OldValue { get; set; }

            public DateTime NewValue { get; set; }
        }

        public event EventHandler<TimeChangedEventArgs> TimeSelectionChanged;

        public DateTime Time
        {
            get
            {
                return m_timeValue;
            }
            // Setting Time from code refreshes the pickers but raises no TimeSelectionChanged.
            set
            {
                m_timeValue = value;
                Refresh();
            }
        }

        /// <summary>
        /// Localized AM and PM labels, indexed by IndexAm and IndexPm, which are also the AM/PM
        /// picker's values.
        /// </summary>
        private static readonly string[] AmPm;
        private const int IndexAm = 0;
        private const int IndexPm = 1;

        private NumberPicker m_amPmPicker;
        private NumberPicker m_hourPicker;
        /// <summary>
        /// True while Refresh writes to the pickers, so their ValueChanged handlers don't treat
        /// those writes as user edits.
        /// </summary>
        private bool m_internalRefresh;
        private bool m_is24Hours;
        private NumberPicker m_minutePicker;

        /// <summary>
        /// True while any picker is being dragged or flung; the idle scroll state clears it.
        /// </summary>
        private bool m_scrollInProgress;
        private NumberPicker m_secondPicker;
        private DateTime m_timeValue;

        /// <summary>
        /// The labels are loaded once, from the application context rather than from a view's
        /// context.
        /// </summary>
        static TimePickerWithSeconds()
        {
            AmPm = new string[2];
            AmPm[IndexAm] = Application.Context.Resources.GetString(Resource.String.LabelTimeAm);
            AmPm[IndexPm] = Application.Context.Resources.GetString(Resource.String.LabelTimePm);
        }

        public TimePickerWithSeconds(Context context) : base(context)
        {
            Initialize(context);
        }

        public TimePickerWithSeconds(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public TimePickerWithSeconds(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java object; Initialize is not run on this path.
        /// </summary>
        protected TimePickerWithSeconds(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                m_hourPicker.ValueChanged -= OnHourPickerValueChanged;
                m_hourPicker.Scroll -= OnPickerScrolling;
                m_hourPicker.Dispose();
                m_hourPicker = null;

                m_minutePicker.ValueChanged -= OnMinutePickerValueChanged;
                m_minutePicker.Scroll -= OnPickerScrolling;
                m_minutePicker.Dispose();
                m_minutePicker = null;

                m_secondPicker.ValueChanged -= OnSecondPickerValueChanged;
                m_secondPicker.Scroll -= OnPickerScrolling;
                m_secondPicker.Dispose();
                m_secondPicker = null;

                m_amPmPicker.ValueChanged -= OnAmPmPickerValueChanged;
                m_amPmPicker.Scroll -= OnPickerScrolling;
                m_amPmPicker.Dispose();
                m_amPmPicker = null;
            }
        }

        private void OnAmPmPickerValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            if (m_internalRefresh)
            {
                return;
            }

            // m_hourPicker.Value is the 24-hour hour. Choosing AM takes 12 off a PM hour (15
            // becomes 3), and choosing PM adds 12 to an AM hour (9 becomes 21). If the hour is
            // already on the chosen side, nothing changes and no event is raised.
            var newHour = m_hourPicker.Value;
            var hourChanged = false;

            if (e.NewVal == IndexAm)
            {
                if (newHour >= 12)
                {
                    newHour -= 12;
                    hourChanged = true;
                }
            }
            else
            {
                if (newHour < 12)
                {
                    newHour += 12;
                    hourChanged = true;
                }
            }

            if (hourChanged)
            {
                DoTimeChange(new DateTime(m_timeValue.Year, m_timeValue.Month, m_timeValue.Day, newHour, m_timeValue.Minute, m_timeValue.Second, DateTimeKind.Local));
            }
        }

        private void OnHourPickerValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            if (m_internalRefresh)
            {
                return;
            }

            // NewVal is used directly as the hour, because the picker holds 0–23 in both modes.
            DoTimeChange(new DateTime(m_timeValue.Year, m_timeValue.Month, m_timeValue.Day, e.NewVal, m_timeValue.Minute, m_timeValue.Second, DateTimeKind.Local));
        }

        private void OnMinutePickerValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            if (m_internalRefresh)
            {
                return;
            }

            DoTimeChange(new DateTime(m_timeValue.Year, m_timeValue.Month, m_timeValue.Day, m_timeValue.Hour, e.NewVal, m_timeValue.Second, DateTimeKind.Local));
        }

        private void OnPickerScrolling(object sender, NumberPicker.ScrollEventArgs e)
        {
            m_scrollInProgress = e.ScrollState == NumberPickerScrollState.Fling || e.ScrollState == NumberPickerScrollState.TouchScroll;
        }

        private void OnSecondPickerValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            if (m_internalRefresh)
            {
                return;
            }

            DoTimeChange(new DateTime(m_timeValue.Year, m_timeValue.Month, m_timeValue.Day, m_timeValue.Hour, m_timeValue.Minute, e.NewVal, DateTimeKind.Local));
        }

        private void DoTimeChange(DateTime newTime)
        {
            // Time is set before the event fires, so handlers that read Time see the new value.
            // The setter's Refresh runs under m_internalRefresh, so it doesn't re-enter these
            // handlers.
            var oldTime = m_timeValue;
            Time = newTime;
            var handler = TimeSelectionChanged;
            handler?.Invoke(this, new TimeChangedEventArgs
                                      {
                                          OldValue = oldTime,
                                          NewValue = newTime
                                      });
        }

        /// <summary>
        /// Searches depth-first for the first EditText among the picker's descendants. It returns
        /// null if none is found, or if walking the views throws, in which case the error is
        /// logged.
        /// </summary>
        private EditText FindEditTextInput(ViewGroup np)
        {
            try
            {
                var count = np.ChildCount;
                for (var i = 0; i < count; i++)
                {
                    var child = np.GetChildAt(i);
                    var viewGroup = child as ViewGroup;
                    if (viewGroup != null)
                    {
                        var nestedEditText = FindEditTextInput(viewGroup);
                        if (nestedEditText != null)
                        {
                            return nestedEditText;
                        }
                    }
                    else
                    {
                        var editText = child as EditText;
                        if (editText != null)
                        {
                            return editText;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.TraceError("Exception in TimePickerWithSeconds.FindEditTextInput: {0}", e);
            }
            return null;
        }

        private void Initialize(Context context)
        {
            // Read once, so a later change to the system's 12/24-hour setting doesn't affect this
            // instance.
            m_is24Hours = DateFormat.Is24HourFormat(context);

            var inflater = (LayoutInflater)(context.GetSystemService(Context.LayoutInflaterService));
            // Attaches the inflated layout to this view, so FindViewById below can find the
            // pickers.
            inflater.Inflate(Resource.Layout.timepickerwithseconds, this, true);

            m_hourPicker = FindViewById<NumberPicker>(Resource.Id.HourPicker);
            m_hourPicker.ValueChanged += OnHourPickerValueChanged;
            m_hourPicker.Scroll += OnPickerScrolling;
            // The hour range stays 0–23 in 12-hour mode too; the formatter alone turns it into
            // 12-hour labels.
            m_hourPicker.SetFormatter(new TwoDigitHourFormatter(m_is24Hours));
            m_hourPicker.MinValue = 0;
            m_hourPicker.MaxValue = 23;

            m_minutePicker = FindViewById<NumberPicker>(Resource.Id.MinutePicker);
            m_minutePicker.ValueChanged += OnMinutePickerValueChanged;
            m_minutePicker.Scroll += OnPickerScrolling;
            m_minutePicker.SetFormatter(new TwoDigitFormatter());
            m_minutePicker.MinValue = 0;
            m_minutePicker.MaxValue = 59;

            m_secondPicker = FindViewById<NumberPicker>(Resource.Id.SecondPicker);
            m_secondPicker.ValueChanged += OnSecondPickerValueChanged;
            m_secondPicker.Scroll += OnPickerScrolling;
            m_secondPicker.SetFormatter(new TwoDigitFormatter());
            m_secondPicker.MinValue = 0;
            m_secondPicker.MaxValue = 59;

            m_amPmPicker = FindViewById<NumberPicker>(Resource.Id.AmPmPicker);
            // Sets the labels and the 0–1 range before the value-changed handler is attached.
            InitializeAmPm();
            m_amPmPicker.ValueChanged += OnAmPmPickerValueChanged;
            m_amPmPicker.Scroll += OnPickerScrolling;

            // Runs only after all four pickers are found, because the setter's Refresh writes to
            // each of them.
            Time = DateTime.Now;

            // Gives typed entry in the hour, minute and second fields the numeric input type. A
            // field that can't be found is skipped, and the AM/PM picker is left unchanged.
            var editHour = FindEditTextInput(m_hourPicker);
            if (editHour != null) editHour.InputType = InputTypes.ClassNumber;

            var editMinute = FindEditTextInput(m_minutePicker);
            if (editMinute != null) editMinute.InputType = InputTypes.ClassNumber;

            var editSeconds = FindEditTextInput(m_secondPicker);
            if (editSeconds != null) editSeconds.InputType = InputTypes.ClassNumber;
        }

        private void InitializeAmPm()
        {
            m_amPmPicker.SetDisplayedValues(AmPm);
            m_amPmPicker.MinValue = IndexAm;
            m_amPmPicker.MaxValue = IndexPm;

            // Gone rather than invisible, so in 24-hour mode the picker takes no space.
            m_amPmPicker.Visibility = m_is24Hours ? ViewStates.Gone : ViewStates.Visible;
        }

        private void Refresh()
        {
            // Held for the whole update so that all four ValueChanged handlers return early.
            m_internalRefresh = true;

            m_minutePicker.Value = Time.Minute;
            m_secondPicker.Value = Time.Second;
            m_hourPicker.Value = Time.Hour;

            // Hours 0–11 select AM and 12–23 select PM. For example, 14:05:09 in 12-hour mode
            // shows "02", "05", "09" and PM.
            if (Time.Hour < 12)
            {
                m_amPmPicker.Value = IndexAm;
            }
            else
            {
                m_amPmPicker.Value = IndexPm;
            }
            m_internalRefresh = false;
        }
    }
}
