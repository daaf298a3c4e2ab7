/*
 * A dialog-style Android activity where the user picks a date and time and then runs a playback
 * seek for a camera. OnCreate reads the camera, the starting time, a time zone abbreviation, a
 * server connection id and an optional callback from the intent. SetBindings hands these to a view
 * model wrapper and binds the pickers and labels one way to its SeekTime. SetEditMode switches
 * between a summary view (text buttons and Seek) and one picker with Done. OnDoneButtonClick is
 * the only place that writes the picked value back to SeekTime.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.Sollarel.Android.Core
{
	/// <summary>
	/// NoHistory drops the activity once the user leaves it. Because the listed configuration
	/// changes are handled by the activity itself, rotating the device keeps the current pickers
	/// and view model instead of recreating them.
	/// </summary>
	[Activity(
		Theme="@style/Lantedor.Styles.Dialog.PlaybackSeek",
		ConfigurationChanges=ConfigChanges.ScreenSize | ConfigChanges.Orientation,
		NoHistory=true,
		Exported = false)
	]
	public class OldPlaybackSeek : BaseDialog
	{
		/// <summary>
		/// NotEditable is the summary view; each of the other two values shows a single picker.
		/// </summary>
		enum EditionMode
		{
			NotEditable,
			DateEditable,
			TimeEditable
		};
		/// <summary>
		/// Starts as NotEditable because it is the enum's first value, but no visibility is applied
		/// until SetEditMode runs.
		/// </summary>
		private EditionMode m_currentEditionMode;
		private DatePicker m_datePicker;
		private Button m_doneButton;
		private LongTimeConverter m_longTimeConverter;
		private Button m_seekButton;
		private ShortDateConverter m_shortDateConverter;
		private Button m_textDate;
		private Button m_textTime;
		private TextView m_textTimeAbbreviation;
		private TimePickerWithSeconds m_timePicker;
		private StringFormatConverter m_tzAbbreviationConverter;

		public OldPlaybackSeekViewModelWrapper ViewModel { get; private set; }

		/// <summary>
		/// Views are released only when disposing is true. Each is then set to null, so a repeated
		/// call finds nothing to dispose. The view model is released separately in OnDestroy.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					m_datePicker?.Dispose();
					m_datePicker = null;
					m_textDate?.Dispose();
					m_textDate = null;
					m_seekButton?.Dispose();
					m_seekButton = null;
					m_textTime?.Dispose();
					m_textTime = null;
					m_timePicker?.Dispose();
					m_timePicker = null;
					m_doneButton?.Dispose();
					m_doneButton = null;
					m_textTimeAbbreviation?.Dispose();
					m_textTimeAbbreviation = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// In a picker mode, Back returns to the summary without applying the picked value, since
		/// only Done writes SeekTime. Only from the summary does Back close the dialog.
		/// </summary>
		public override void OnBackPressed()
		{
			if (m_currentEditionMode != EditionMode.NotEditable)
			{
				SetEditMode(EditionMode.NotEditable);
			}
			else
			{
				base.OnBackPressed();
			}
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.oldplaybackseek);

            // Stays null when the intent carries no relay key; the null is passed on to the view
            // model unchanged.
            Action<DateTime> callback = null;

            var callbackKey = Intent.GetStringExtra(IntentParameterType.RelayedObjectKey.ToExtraString());
            if (!string.IsNullOrEmpty(callbackKey))
            {
                // Android intent extras cannot carry a delegate directly, so the callback is
                // fetched from the relay by the key the intent carries.
                callback = DependencyResolver.Container.Resolve<IObjectRelay>()
                                    .Retrieve<Action<DateTime>>(callbackKey);
            }
            

			var xml = Intent.GetStringExtra(IntentParameterType.SerializedEntity.ToExtraString());
			// A missing extra, or one that does not deserialize to a Camera, throws and stops the
			// activity from being created.
			var camera = EntityModelSerializationHelper.XmlDeserialize(xml) as Camera;
			if (camera == null)
			{
				throw new Exception($"Failed to parse intent \"{IntentParameterType.SerializedEntity.ToExtraString()}\"");
			}

			var seekTimeLocalToCamera = Intent.GetStringExtra(IntentParameterType.FrameTimeLocalToCamera.ToExtraString());

			var seekTime = DateTime.Now;
			if (!string.IsNullOrEmpty(seekTimeLocalToCamera))
			{
				if (!DateTime.TryParseExact(seekTimeLocalToCamera, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out seekTime))
				{

					seekTime = DateTime.Now;
				}
			}

			var tzAbbreviation = 
				Intent.GetStringExtra(IntentParameterType.FrameTimeTimezoneAbbreviation.ToExtraString()) 
				?? 
				string.Empty;

			var serverConnectionString = 
				Intent.GetStringExtra(IntentParameterType.MobileServerConnectionId.ToExtraString());
			// An empty connection id and a malformed one throw with different messages, so the log
			// shows which check failed.
			if (string.IsNullOrEmpty(serverConnectionString))
			{
				throw new Exception(
					$"Expected a Guid within intent \"{IntentParameterType.MobileServerConnectionId.ToExtraString()}\"");
			}
			Guid connectionId;
			if (!Guid.TryParse(serverConnectionString, out connectionId))
			{
				throw new Exception($"Failed to parse intent \"{IntentParameterType.MobileServerConnectionId.ToExtraString()}\"");
			}

			SetBindings(camera, connectionId, seekTime, tzAbbreviation, callback);
		}

		protected override void OnDestroy()
		{
			var viewModel = ViewModel;
			ViewModel = null;
			viewModel?.Dispose();

			base.OnDestroy();
		}

		private void OnDoneButtonClick(object sender, EventArgs e)
		{
			var date = m_datePicker.DateTime;
			var time = m_timePicker.Time;

			if (CurrentFocus != null)
			{
				//The focus can be anywhere in the view
				var imm = (InputMethodManager)GetSystemService(InputMethodService);
				imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, (HideSoftInputFlags)0);
			}
			m_datePicker.ClearFocus();
			m_timePicker.ClearFocus();
			
			// Takes the year, month and day from the date picker and the hour, minute and second
			// from the time picker; milliseconds become zero. SetEditMode loaded both pickers from
			// SeekTime, so the picker that was not shown still holds the model's value. For
			// example, if only the time was edited, the date stays as before.
			ViewModel.SeekTime = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second,
											  DateTimeKind.Local);

			SetEditMode(EditionMode.NotEditable);
		}

		private void OnSeekButtonClick(object sender, EventArgs e)
		{
			ViewModel.SeekCommand.Execute();
		}

		private void OnTextDateClick(object sender, EventArgs e)
		{
			SetEditMode(EditionMode.DateEditable);
		}

		private void OnTextTimeClick(object sender, EventArgs e)
		{
			SetEditMode(EditionMode.TimeEditable);
		}

        private void SetBindings(Camera camera, Guid connectionId, DateTime defaultSeekTimeLocalToDevice, string tzAbbreviation, Action<DateTime> callback)
		{
			// The wrapper is created first because the binding set and every binding below depend
			// on it.
			ViewModel = new OldPlaybackSeekViewModelWrapper(this, camera, defaultSeekTimeLocalToDevice, tzAbbreviation, callback, connectionId);
			var bindingSet = ViewModel.CreateDefaultBindingSet();

			m_longTimeConverter = new LongTimeConverter();
			m_shortDateConverter = new ShortDateConverter();
			// The format string wraps the bound time zone value in parentheses for the
			// abbreviation label.
			m_tzAbbreviationConverter = new StringFormatConverter("({0})", true);

			// Initialize controls.
			m_datePicker = FindViewById<DatePicker>(Resource.Id.DatePicker);
			var dateTime = m_datePicker.DateTime;
			m_datePicker.DateTime = dateTime;

			m_textDate = FindViewById<Button>(Resource.Id.TextDate);
			var text = m_textDate.Text;
			m_textDate.Text = text;

			m_seekButton = FindViewById<Button>(Resource.Id.SeekButton);

			m_doneButton = FindViewById<Button>(Resource.Id.DoneButton);

			m_textTime = FindViewById<Button>(Resource.Id.TextTime);
			var textTime = m_textTime.Text;
			m_textTime.Text = textTime;

			m_timePicker = FindViewById<TimePickerWithSeconds>(Resource.Id.TimePicker);
			var timePicker = m_timePicker.Time;
			m_timePicker.Time = timePicker;

			m_textTimeAbbreviation = FindViewById<TextView>(Resource.Id.TextTzAbbreviation);
			var abbreviation = m_textTimeAbbreviation.Text;
			m_textTimeAbbreviation.Text = abbreviation;

			// Set control's bindings.
			bindingSet.BindOneWay<DatePicker, DateTime>(m_datePicker, t => t.DateTime, vm => vm.SeekTime);

			// All bindings are one way from the view model to the views, so turning a picker never
			// changes SeekTime by itself. Both text buttons refresh from the same SeekTime through
			// different converters.
			bindingSet.BindOneWay<Button, string, DateTime>(m_textDate, t => t.Text, vm => vm.SeekTime, m_shortDateConverter);
			m_textDate.Click += OnTextDateClick;

			m_seekButton.Click += OnSeekButtonClick;

			m_doneButton.Click += OnDoneButtonClick;

			bindingSet.BindOneWay<Button, string, DateTime>(m_textTime, t => t.Text, vm => vm.SeekTime, m_longTimeConverter);
			m_textTime.Click += OnTextTimeClick;

			bindingSet.BindOneWay<TimePickerWithSeconds, DateTime>(m_timePicker, t => t.Time, vm => vm.SeekTime);

			// The label follows the view model's TimeZoneId, not the raw abbreviation string read
			// in OnCreate.
			bindingSet.BindOneWay<TextView, string, string>(m_textTimeAbbreviation, t => t.Text, vm => vm.TimeZoneId, m_tzAbbreviationConverter);
		}

		private void SetEditMode(EditionMode editMode)
		{
			if ((m_currentEditionMode != editMode) && (editMode != EditionMode.NotEditable))
			{
				// Reload both pickers from the view model when date or time editing opens, so edits
				// abandoned with Back or left over from an earlier edit are dropped. It is skipped
				// when the mode is already the requested one so a second tap does not reset
				// a picker the user is changing.
				m_datePicker.DateTime = ViewModel.SeekTime;
				m_timePicker.Time = ViewModel.SeekTime;
			}

			m_currentEditionMode = editMode;

			// Summary mode shows the text buttons, the abbreviation and Seek. Each picker mode
			// shows only its own picker plus Done, so the two groups are never visible together.
			m_datePicker.Visibility = editMode == EditionMode.DateEditable ?  ViewStates.Visible : ViewStates.Gone;
			m_seekButton.Visibility = editMode == EditionMode.NotEditable ? ViewStates.Visible : ViewStates.Gone;
			m_doneButton.Visibility = editMode != EditionMode.NotEditable ? ViewStates.Visible : ViewStates.Gone;
			m_textDate.Visibility = editMode == EditionMode.NotEditable ? ViewStates.Visible : ViewStates.Gone;
			m_textTime.Visibility = editMode == EditionMode.NotEditable ? ViewStates.Visible : ViewStates.Gone;
			m_textTimeAbbreviation.Visibility = editMode == EditionMode.NotEditable ? ViewStates.Visible : ViewStates.Gone;
			m_timePicker.Visibility = editMode == EditionMode.TimeEditable ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
