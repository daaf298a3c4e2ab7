using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Text.Format;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Lantedor.Sollarel.Android.Core
{
	/// <Summary>
	/// First version of the Date Picker provided by Android (Android.Widget.DatePicker)
	/// is heavily flawed in the UI department and too difficult to control.
	/// If re-implenting it to our needs, it would consume too much valuable resources.
	/// I have ended up writing this class that provide a time picker similar to
	/// Apple's stock one in iOS.
	/// </Summary>
	public class TimePickerWithSeconds : LinearLayout
	{
		/// <Summary>
		/// Build the list of AM / PM values once.
		/// </Summary>
		private static readonly string[] AmPm;

		/// <Summary>
		/// AM index in m_amPmPicker
		/// </Summary>
		private const int IndexAm = 0;

		/// <Summary>
		/// PM index in m_amPmPicker
		/// </Summary>
		private const int IndexPm = 1;

		private NumberPicker m_amPmPicker;

		private NumberPicker m_hourPicker;

		private bool m_internalRefresh;

		private bool m_is24Hours;

		private NumberPicker m_minutePicker;

		private bool m_scrollInProgress;

		private NumberPicker m_secondPicker;

		private DateTime m_timeValue;

		/// <Summary>
		/// Current value selected by the picker (local time)
		/// </Summary>
		public DateTime Time
		{
			get => m_timeValue;
			set
			{
				m_timeValue = value;
				Refresh();
			}
		}

		/// <Summary>
		/// Raised when the user changes the selected time
		/// </Summary>
		public event EventHandler<TimeChangedEventArgs> TimeSelectionChanged;

		static TimePickerWithSeconds()
		{
			// Labels are read once from the application resources and shared by all instances.
			AmPm = new string[2];
			AmPm[0] = Application.Context.Resources.GetString(Resource.String.LabelTimeAm);
			AmPm[1] = Application.Context.Resources.GetString(Resource.String.LabelTimePm);
		}

		public TimePickerWithSeconds(Context context)
			: base(context)
		{
			Initialize(context);
		}

		public TimePickerWithSeconds(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			Initialize(context);
		}

		public TimePickerWithSeconds(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			Initialize(context);
		}

		/// <summary>
		/// Used when the runtime wraps an existing Java object; Initialize is not called, so the
		/// wheel fields stay null here.
		/// </summary>
		protected TimePickerWithSeconds(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		/// <Summary>
		/// Release resources
		/// </Summary>
		protected override void Dispose(bool disposing)
		{
			// After this, the wheel fields are null, so the handlers and Refresh must not run
			// again.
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

		/// <Summary>
		/// User is selecting AM / PM
		/// </Summary>
		private void OnAmPmPickerValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
		{
			if (m_internalRefresh)
			{
				return;
			}

			int newHour = m_hourPicker.Value;
			bool changed = false;

			// The hour wheel always holds 0-23, so AM is 0-11 and PM is 12-23.
			if (e.NewVal == IndexAm /* AM */)
			{
				if (newHour >= 12)
				{
					newHour -= 12;
					changed = true;
				}
			}
			else
			{
				if (newHour < 12)
				{
					newHour += 12;
					changed = true;
				}
			}

			// Only the hour is moved by 12; minutes and seconds are kept. Example: 09:15:30 with
			// PM chosen becomes 21:15:30. No event is raised if the hour already sits in the
			// chosen half.
			if (changed) DoTimeChange(new DateTime(m_timeValue.Year, m_timeValue.Month, m_timeValue.Day, newHour, m_timeValue.Minute, m_timeValue.Second, DateTimeKind.Local));
		}

		/// <Summary>
		/// User is changing hour
		/// </Summary>
		private void OnHourPickerValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
		{
			if (m_internalRefresh)
			{
				return;
			}

			DoTimeChange(new DateTime(m_timeValue.Year, m_timeValue.Month, m_timeValue.Day, e.NewVal, m_timeValue.Minute, m_timeValue.Second, DateTimeKind.Local));
		}

		/// <Summary>
		/// User is changing minutes
		/// </Summary>
		private void OnMinutePickerValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
		{
			if (m_internalRefresh)
			{
				return;
			}

			// When using OnPickerScrolling() + ValueChanged() together, there is a problem
			// because Android use height to calculate the number appearing above and below the
			// current ones, resulting in gaps above or below, especially when switching from
			// 59 to 0 minutes

			int newHour = m_timeValue.Hour;

			// Recalc the hour value if needed
			if (m_scrollInProgress)
			{
				// A jump of more than one step during a drag or fling can only come from the wheel
				// wrapping past its end, e.g. 59 -> 0 gives +59... wait, that is -59, read as the
				// minute going up, so the hour is advanced; 0 -> 59 gives +59, read as going down,
				// so the hour goes back.
				int valueChange = e.NewVal - e.OldVal;
				if (Math.Abs(valueChange) > 1)
				{
					if (valueChange > 0)
					{
						// Subtract hour, min was decreased
						if (--newHour < 0)
						{
							newHour = 23;
						}
					}
					else
					{
						// Add hour, min was increased
						if (++newHour > 23)
						{
							newHour = 0;
						}
					}
				}
			}

			// The date part is always kept from the current value, so a carry past midnight wraps
			// the hour without changing the day.
			DoTimeChange(new DateTime(m_timeValue.Year, m_timeValue.Month, m_timeValue.Day, newHour, e.NewVal, m_timeValue.Second, DateTimeKind.Local));
		}

		/// <Summary>
		/// User is scrolling one of the fields
		/// </Summary>
		private void OnPickerScrolling(object sender, NumberPicker.ScrollEventArgs e)
		{
			// Set true only while the finger drags or the wheel flings; the carry logic in the
			// value-changed handlers relies on it, so taps and typed values never carry into the
			// next wheel.
			m_scrollInProgress = e.ScrollState == NumberPickerScrollState.Fling ||
				e.ScrollState == NumberPickerScrollState.TouchScroll;
		}

		/// <Summary>
		/// User is changing seconds
		/// </Summary>
		private void OnSecondPickerValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
		{
			if (m_internalRefresh)
			{
				return;
			}

			// When using OnPickerScrolling() + ValueChanged() together, there is a problem
			// because Android use height to calculate the number appearing above and below the
			// current ones, resulting in gaps above or below, especially when switching from
			// 59 to 0 minutes

			int newHour = m_timeValue.Hour;
			int newMin = m_timeValue.Minute;

			if (m_scrollInProgress)
			{
				// Same wrap detection as the minute wheel, but it carries into the minute and,
				// when the minute itself wraps, on into the hour. Example: 23:59:59 dragged to :00
				// gives -59, so minute 59 -> 0 and hour 23 -> 0.
				int valueChange = e.NewVal - e.OldVal;
				if (Math.Abs(valueChange) > 1)
				{
					if (valueChange > 0)
					{
						if (--newMin < 0)
						{
							newMin = 59;

							// Subtract hour, min was decreased
							if (--newHour < 0)
							{
								newHour = 23;
							}
						}
					}
					else
					{
						if (++newMin > 59)
						{
							newMin = 0;

							// Add hour, min was increased
							if (++newHour > 23)
							{
								newHour = 0;
							}
						}
					}
				}
			}

			DoTimeChange(new DateTime(m_timeValue.Year, m_timeValue.Month, m_timeValue.Day, newHour, newMin, e.NewVal, DateTimeKind.Local));
		}

		/// <Summary>
		/// Change m_timeValue and propagates back to user with the TimeSelectionChanged event.
		/// </Summary>
		private void DoTimeChange(DateTime newTime)
		{
			// Captured before the setter overwrites m_timeValue so the event can report both the
			// old and the new value.
			var oldTime = m_timeValue;
			// Goes through the Time setter so the wheels are redrawn, e.g. the AM/PM wheel follows
			// an hour crossing 12, and the hour wheel follows a carry from minutes or seconds.
			Time = newTime;
			TimeSelectionChanged?.Invoke(this, new TimeChangedEventArgs { OldValue = oldTime, NewValue = newTime });
		}

		/// <Summary>
		/// Find editable EditText in a ViewGroup
		/// No checking for IndexOutOfRange because layout xml should be consistant
		/// and modiffied by UI designer only.
		/// </Summary>
		private EditText FindEditTextInput(ViewGroup np)
		{
			try
			{
				var count = np.ChildCount;
				for (var i = 0; i < count; ++i)
				{
					var child = np.GetChildAt(i);
					if (child is ViewGroup)
					{
						// The result of the nested search is not returned, so only a direct
						// EditText child of np can be found; otherwise null comes back.
						FindEditTextInput((ViewGroup)child);
					}
					else if (child is EditText)
					{
						return (EditText)child;
					}
				}
			}
			catch (Exception ex)
			{
				Lantedor.Mobile.Core.Diagnostics.Logger.TraceError("Exception in TimePickerWithSeconds.FindEditTextInput: {0}", ex);
			}

			return null;
		}

		/// <Summary>
		/// Common Initialization function (called by all constructors)
		/// </Summary>
		private void Initialize(Context context)
		{
			// Read once per instance; the AM/PM wheel visibility and the hour formatter are fixed
			// from this value.
			m_is24Hours = DateFormat.Is24HourFormat(context);

			var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
			// Inflating with attach set to true puts the layout inside this control, so the
			// FindViewById calls below search its children.
			inflater.Inflate(Resource.Layout.timepickerwithseconds, /* Attach to */ this, true);

			// Setup Hour NumberPicker
			m_hourPicker = FindViewById<NumberPicker>(Resource.Id.HourPicker);
			m_hourPicker.ValueChanged += OnHourPickerValueChanged;
			m_hourPicker.Scroll += OnPickerScrolling;
			m_hourPicker.SetFormatter(new TwoDigitHourFormatter(m_is24Hours));
			// The hour wheel always stores 0-23 even in 12-hour mode; only the formatter shows
			// 12-hour labels.
			m_hourPicker.MinValue = 0;
			m_hourPicker.MaxValue = 23;

			// Setup Minutes NumberPicker
			m_minutePicker = FindViewById<NumberPicker>(Resource.Id.MinutePicker);
			m_minutePicker.ValueChanged += OnMinutePickerValueChanged;
			m_minutePicker.Scroll += OnPickerScrolling;
			m_minutePicker.SetFormatter(new TwoDigitFormatter());
			m_minutePicker.MinValue = 0;
			m_minutePicker.MaxValue = 59;

			// Setup Seconds NumberPicker
			m_secondPicker = FindViewById<NumberPicker>(Resource.Id.SecondPicker);
			m_secondPicker.ValueChanged += OnSecondPickerValueChanged;
			m_secondPicker.Scroll += OnPickerScrolling;
			m_secondPicker.SetFormatter(new TwoDigitFormatter());
			m_secondPicker.MinValue = 0;
			m_secondPicker.MaxValue = 59;

			// Setup AM /PM NumberPicker
			m_amPmPicker = FindViewById<NumberPicker>(Resource.Id.AmPmPicker);
			// Configured before its handler is attached, so setting its range does not reach
			// OnAmPmPickerValueChanged.
			InitializeAmPm();
			m_amPmPicker.ValueChanged += OnAmPmPickerValueChanged;
			m_amPmPicker.Scroll += OnPickerScrolling;

			// Set default time
			Time = DateTime.Now;

			// Solve Emulator issue
			var editText = FindEditTextInput(m_hourPicker);
			if (editText != null)
			{
				// Limits the editable field of each wheel to numeric entry.
				editText.InputType = InputTypes.ClassNumber;
			}

			editText = FindEditTextInput(m_minutePicker);
			if (editText != null)
			{
				editText.InputType = InputTypes.ClassNumber;
			}

			editText = FindEditTextInput(m_secondPicker);
			if (editText != null)
			{
				editText.InputType = InputTypes.ClassNumber;
			}
		}

		/// <Summary>
		/// Setup AM / PM selector (hide if in 24 hours more)
		/// </Summary>
		private void InitializeAmPm()
		{
			// Index 0 is AM and 1 is PM, matching IndexAm and IndexPm.
			m_amPmPicker.SetDisplayedValues(AmPm);
			m_amPmPicker.MinValue = 0;
			m_amPmPicker.MaxValue = 1;
			m_amPmPicker.Visibility = m_is24Hours ? ViewStates.Gone : ViewStates.Visible;
		}

		/// <Summary>
		/// Refresh the content of the date pickers according to the m_timeValue
		/// </Summary>
		private void Refresh()
		{
			// Setting Value on the wheels fires their ValueChanged handlers; this flag makes those
			// handlers return early so a refresh does not raise TimeSelectionChanged again or loop
			// back into Time.
			m_internalRefresh = true;

			m_minutePicker.Value = Time.Minute;
			m_secondPicker.Value = Time.Second;
			m_hourPicker.Value = Time.Hour;
			// Kept in step with the hour wheel even when the AM/PM wheel is hidden in 24-hour
			// mode.
			m_amPmPicker.Value = Time.Hour < 12 ? IndexAm : IndexPm;

			m_internalRefresh = false;
		}

		/// <Summary>
		/// Time selection changed event arguments
		/// </Summary>
		public class TimeChangedEventArgs : EventArgs
		{
			/// <Summary>
			/// Selected value
			/// </Summary>
			public DateTime NewValue { get; set; }

			/// <Summary>
			/// Old value
			/// </Summary>
			public DateTime OldValue { get; set; }
		}

		/// <Summary>
		/// Format numbers according to the 24 hour mode.
		/// Hour between 0 and 12 are displayed as such in 12 hour mode.
		/// Value is always >= 0 and <= 23
		/// </Summary>
		private class TwoDigitHourFormatter : Java.Lang.Object, NumberPicker.IFormatter
		{
			private readonly bool m_is24Hour;

			/// <Summary>
			/// Default constructor
			/// </Summary>
			public TwoDigitHourFormatter(bool is24Hour)
			{
				m_is24Hour = is24Hour;
			}

			/// <Summary>
			/// Formats a number to be displayed
			/// </Summary>
			public string Format(int value)
			{
				if (m_is24Hour)
				{
					return value.ToString(@"D2");
				}
				else
				{
					// Example in 12-hour mode: 0 shows "12", 13 shows "01", 12 stays "12".
					if (value == 0) return "12";
					if (value > 12) value = value - 12;
					return value.ToString(@"D2");
				}
			}
		}

		/// <Summary>
		/// Always show 2 digits, 0 padded.
		/// Used for minutes
		/// </Summary>
		private class TwoDigitFormatter : Java.Lang.Object, NumberPicker.IFormatter
		{
			/// <Summary>
			/// Formats a number to be displayed
			/// </Summary>
			public string Format(int value)
			{
				return value.ToString(@"D2");
			}
		}
	}
}
