/*
 * Runs a dialog activity for picking a playback seek time for one camera. OnCreate reads the
 * camera, the current playback time and the camera's server-side time zone id from the intent.
 * SetBindings then creates a view model wrapper and binds each control one way to the wrapper's
 * properties, converting UTC to camera-local values through its time zone helper. SetEditMode
 * swaps between a summary layout and two picker layouts; Done converts the picked time back to
 * UTC, and timeline drags also write SeekTimeUtc directly.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using System.Globalization;
    using System.Linq;

    using global::Android.App;
    using global::Android.Content;
    using global::Android.Content.PM;
    using global::Android.Graphics.Drawables;
    using global::Android.OS;
    using global::Android.Runtime;
    using global::Android.Views;
    using global::Android.Widget;

    using Lantedor.Mobile.Core;
    using Lantedor.Mobile.Core.Android.Mvvm;
    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.ScMobile.Core;
    using Lantedor.ScMobile.Core.Entities;

    [Activity(Theme = "@style/Lantedor.Styles.Dialog.PlaybackSeek", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Exported = false, NoHistory = true)]
    public class PlaybackSeek : Lantedor.ScMobile.Android.Core.Activities.BaseDialog
    {
        /// <summary>
        /// Summary mode shows the date and time buttons, the timeline and the Seek button; each
        /// editable mode shows one picker together with the Done button.
        /// </summary>
        private enum EditionMode
        {
            NotEditable,
            DateEditable,
            TimeEditable
        }

        /// <summary>
        /// Set in OnCreate before SetBindings runs, because the view model wrapper is handed this
        /// width.
        /// </summary>
        private int m_calculatedDialogWidth;

        /// <summary>
        /// According to local camera timezone
        /// </summary>
        private LocalToUtcConverter m_cameraLocalToUtcConverter;

        /// <summary>
        /// Starts as NotEditable, the enum's first member and so the field default, and changes
        /// only in SetEditMode.
        /// </summary>
        private EditionMode m_currentEditionMode;
        private DatePicker m_datePicker;
        private Button m_doneButton;
        private ImageView m_imageQueryState;

        /// <summary>
        /// This converter and m_shortDateConverter turn SeekTimeUtc into the time and date button
        /// text, shown in camera-local time.
        /// </summary>
        private UtcToLocalLongTimeConverter m_longTimeConverter;
        private LinearLayout m_rootView;
        private Button m_seekButton;
        private UtcToLocalShortDateConverter m_shortDateConverter;
        private Button m_textDate;
        private Button m_textTime;
        private TextView m_textTimeAbbreviation;
        private TimePickerWithSeconds m_timePicker;
        private TimeSelection m_timeSelection;

        private StringFormatConverter m_tzAbbreviationConverter;

        /// <summary>
        /// Turns SeekTimeUtc into camera-local time for both pickers and for the reload in
        /// SetEditMode; m_cameraLocalToUtcConverter does the reverse for Done.
        /// </summary>
        private UtcToLocalConverter m_utcToCameraLocalConverter;

        public PlaybackSeekViewModelWrapper ViewModel { get; private set; }

        /// <summary>
        /// Only the views and the timeline are released here; the view model wrapper is disposed in
        /// OnDestroy instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_imageQueryState?.Dispose();
                    m_imageQueryState = null;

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

                    m_timeSelection?.Dispose();
                    m_timeSelection = null;

                    m_rootView?.Dispose();
                    m_rootView = null;
                }
            }

            base.Dispose(disposing);
        }

        public override void OnBackPressed()
        {
            // Back from an editing mode returns to the summary instead of closing; only a back
            // press in summary mode closes the dialog.
            if (m_currentEditionMode != EditionMode.NotEditable)
            {
                SetEditMode(EditionMode.NotEditable);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            if (hasFocus)
            {
                // Sizes the query image to the timeline area minus its text strip: a 600 by 200
                // timeline with 40 of text gives 600 by 160. Sizing waits for focus so the
                // timeline's measured size is available.
                m_imageQueryState.LayoutParameters = new global::Android.Widget.RelativeLayout.LayoutParams(m_timeSelection.Width, m_timeSelection.Height - m_timeSelection.TextHeight);
                var animSeqQuery = m_imageQueryState.Drawable as AnimationDrawable;
                // Starts the animation only if the drawable is an animation that is not already
                // running, so repeated focus gains leave a running one alone.
                if (animSeqQuery != null && !animSeqQuery.IsRunning)
                {
                    animSeqQuery.Start();
                }
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.playbackseek);

            Action<DateTime> seekCallback = null;
            // The seek callback is passed by key through IObjectRelay rather than inside the
            // intent; without a key it stays null.
            var callbackKey = Intent.GetStringExtra(IntentParameterType.RelayedObjectKey.ToExtraString());
            if (!String.IsNullOrEmpty(callbackKey))
            {
                seekCallback = DependencyResolver.Container.Resolve<IObjectRelay>().Retrieve<Action<DateTime>>(callbackKey);
            }

            var cameraXml = Intent.GetStringExtra(IntentParameterType.SerializedEntity.ToExtraString());
            // A result that does not deserialize as a Camera aborts creation with an exception.
            var camera = EntityModelSerializationHelper.XmlDeserialize(cameraXml) as Camera;
            if (camera == null)
            {
                throw new Exception(string.Format("Failed to parse intent \"{0}\"", IntentParameterType.SerializedEntity.ToExtraString()));
            }

            var currentReportedPlaybackTimeUtcString = Intent.GetStringExtra(IntentParameterType.FrameTimeUtc.ToExtraString());
            DateTime currentReportedPlaybackTimeUtc = DateTime.UtcNow;
            // Expects the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss. A missing string keeps the
            // current UTC time. A failed parse is reset to that time, because TryParseExact leaves
            // DateTime.MinValue in the out value on failure.
            if (!String.IsNullOrEmpty(currentReportedPlaybackTimeUtcString)
                && !DateTime.TryParseExact(currentReportedPlaybackTimeUtcString, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out currentReportedPlaybackTimeUtc))
            {
                currentReportedPlaybackTimeUtc = DateTime.UtcNow;
            }

            var scCameraTzId = Intent.GetStringExtra(IntentParameterType.FrameTimeServerSideTimezoneId.ToExtraString());
            // Unlike the playback time, the camera time zone id has no fallback.
            if (string.IsNullOrEmpty(scCameraTzId))
            {
                throw new Exception(string.Format("Missing mandatory intent parameter: {0}", IntentParameterType.FrameTimeServerSideTimezoneId.ToExtraString()));
            }

            // Set dialog width
            int seekWindowWidth = Math.Min(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels);
            // Example: a 1080 by 1920 screen gives a minimum of 1080, and 1080 * 95 / 100 = 1026
            // pixels in integer arithmetic.
            m_calculatedDialogWidth = seekWindowWidth * 95 / 100; // 95% of the smallest dimention

            // Must come after SetContentView, because it looks up views, and after the width is
            // computed, because the wrapper receives m_calculatedDialogWidth.
            SetBindings(camera, currentReportedPlaybackTimeUtc, scCameraTzId, seekCallback);

            m_rootView = FindViewById<LinearLayout>(Resource.Id.RootLayout);
            // Summary mode uses this fixed width; SetEditMode switches between it and
            // wrap-content.
            m_rootView.LayoutParameters = new global::Android.Widget.FrameLayout.LayoutParams(m_calculatedDialogWidth, global::Android.Widget.FrameLayout.LayoutParams.WrapContent);
        }

        protected override void OnDestroy()
        {
            // ViewModel is cleared before Dispose, so anything reading the property afterwards
            // sees null rather than a disposed wrapper.
            var vmToDestroy = ViewModel;
            ViewModel = null;
            vmToDestroy?.Dispose();

            base.OnDestroy();
        }

        private void OnDoneButtonClick(object sender, EventArgs e)
        {
            // The date comes from the date picker and the hour, minute and second from the time
            // picker, both in camera-local time.
            DateTime datePickerValue = m_datePicker.DateTime;
            DateTime timePickerValue = m_timePicker.Time;

            // Hide virtual keyboard only if there any.
            if (CurrentFocus != null)
            {
                // Hide virtual keyboard
                var imm = (global::Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.None);
            }

            m_datePicker.ClearFocus();
            m_timePicker.ClearFocus();

            // The converter built on the view model's time zone helper turns this camera-local
            // value into UTC.
            var newSeekTimeLocalCamera = new DateTime(
                datePickerValue.Year,
                datePickerValue.Month,
                datePickerValue.Day,
                timePickerValue.Hour,
                timePickerValue.Minute,
                timePickerValue.Second,
                DateTimeKind.Local);

            // The conversion is asynchronous: a fault is only logged, and a cancellation leaves
            // SeekTimeUtc unchanged. The summary mode below is entered without waiting for the
            // result.
            m_cameraLocalToUtcConverter.ConvertAsync(newSeekTimeLocalCamera)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        Logger.TraceError(t.Exception);
                    }
                    else if (!t.IsCanceled)
                    {
                        ViewModel.SeekTimeUtc = t.Result;
                    }
                });

            SetEditMode(EditionMode.NotEditable);
        }

        private void OnSeekButtonClick(object sender, EventArgs e)
        {
            // The seek itself is left to the view model's command; SeekEnabled, bound to this
            // button, decides whether it can be pressed.
            ViewModel.SeekCommand.Execute();
        }

        /// <summary>
        /// Any failure to convert the seek time closes the dialog and shows a toast. This method
        /// can be reached from a task continuation, so the UI work is posted with RunOnUiThread.
        /// </summary>
        private void OnSeekTimeUtcConversionFailure(Exception exception)
        {
            Logger.TraceError(exception);

            RunOnUiThread(() =>
                {
                    NavigateBack();
                    Toast.MakeText(this, Resource.String.TimezoneCalculationsError, ToastLength.Long).Show();
                });
        }

        private void OnSequenceQueryStateChanged(TimelineDataQueryResult state)
        {
            // Starts at -1, so states not listed in the switch clear the image.
            var drawable = -1;
            switch (state.State)
            {
                case TimelineDataQueryState.Error:
                    drawable = Resource.Drawable.error_solid;
                    Toast.MakeText(this, Resource.String.MessagePlaybackSequenceQueryError, ToastLength.Long).Show();
                    break;
                case TimelineDataQueryState.DataAvailable:
                    drawable = Resource.Drawable.videosequencequery_data_available;
                    // Only DataAvailable pushes recordings, motion blocks and bookmarks into the
                    // timeline; Error also shows a toast.
                    m_timeSelection.SetTimelineData(state.RecordingSequences, state.MotionBlocks, state.Bookmarks);
                    break;
                case TimelineDataQueryState.ServiceNotProvidedByServer:
                    drawable = Resource.Drawable.videosequencequery_servicenotprovidedbyserver;
                    break;
                case TimelineDataQueryState.Canceled:
                    // A canceled query shows the same icon as a server that does not provide the
                    // service.
                    drawable = Resource.Drawable.videosequencequery_servicenotprovidedbyserver;
                    break;
                case TimelineDataQueryState.InProgressLengthy:
                    drawable = Resource.Drawable.videosequencequery_inprogress;
                    break;
            }

            if (drawable > 0)
            {
                m_imageQueryState.SetImageResource(drawable);
            }
            else
            {
                m_imageQueryState.SetImageDrawable(null);
            }

            // Without window focus the animation is left stopped; OnWindowFocusChanged starts it
            // once focus arrives.
            if (HasWindowFocus)
            {
                var animSeqQuery = m_imageQueryState.Drawable as AnimationDrawable;
                if (animSeqQuery != null)
                {
                    animSeqQuery.Start();
                }
            }
        }

        private void OnTextDateClick(object sender, EventArgs e)
        {
            SetEditMode(EditionMode.DateEditable);
        }

        private void OnTextTimeClick(object sender, EventArgs e)
        {
            SetEditMode(EditionMode.TimeEditable);
        }

        /// <summary>
        /// The wrapper must be created first, because every converter is built from its
        /// TimeZoneHelper. Date and time text, both pickers and the timeline all follow SeekTimeUtc
        /// one way. The text and picker bindings send conversion errors to
        /// OnSeekTimeUtcConversionFailure.
        /// </summary>
        private void SetBindings(Camera camera, DateTime defaultSeekTimeUtc, string scCameraTzId, Action<DateTime> callback)
        {
            ViewModel = new PlaybackSeekViewModelWrapper(this, camera, defaultSeekTimeUtc, scCameraTzId, callback, m_calculatedDialogWidth);
            var bindingSet = ViewModel.CreateDefaultBindingSet();

            m_longTimeConverter = new UtcToLocalLongTimeConverter(ViewModel.TimeZoneHelper);
            m_shortDateConverter = new UtcToLocalShortDateConverter(ViewModel.TimeZoneHelper);

            // Wraps the abbreviation in parentheses, so EST becomes (EST).
            m_tzAbbreviationConverter = new StringFormatConverter("({0})", true);

            m_utcToCameraLocalConverter = new UtcToLocalConverter(ViewModel.TimeZoneHelper);
            m_cameraLocalToUtcConverter = new LocalToUtcConverter(ViewModel.TimeZoneHelper);

            m_imageQueryState = FindViewById<ImageView>(Resource.Id.TimeSelectionBackground);

            m_datePicker = FindViewById<DatePicker>(Resource.Id.DatePicker);
            DateTime devDate = m_datePicker.DateTime;
            m_datePicker.DateTime = devDate;

            // Shows the camera-local date of the seek time; the picker never writes back, so only
            // Done commits a picked date.
            bindingSet.BindOneWay<DatePicker, DateTime, DateTime>(
                m_datePicker,
                t => t.DateTime,
                vm => vm.SeekTimeUtc,
                m_utcToCameraLocalConverter,
                OnSeekTimeUtcConversionFailure);

            m_textDate = FindViewById<Button>(Resource.Id.TextDate);
            string textDate = m_textDate.Text;
            m_textDate.Text = textDate;

            bindingSet.BindOneWay<Button, string, DateTime>(
                m_textDate,
                t => t.Text,
                vm => vm.SeekTimeUtc,
                m_shortDateConverter,
                OnSeekTimeUtcConversionFailure);

            m_textDate.Click += OnTextDateClick;

            m_seekButton = FindViewById<Button>(Resource.Id.SeekButton);
            m_seekButton.Click += OnSeekButtonClick;
            bool seekButtonEnabled = m_seekButton.Enabled;
            m_seekButton.Enabled = seekButtonEnabled;

            // SeekEnabled also gates the time text and the timeline selection below.
            bindingSet.BindOneWay<Button, bool>(
                m_seekButton,
                b => b.Enabled,
                vm => vm.SeekEnabled);

            m_doneButton = FindViewById<Button>(Resource.Id.DoneButton);
            m_doneButton.Click += OnDoneButtonClick;

            m_textTime = FindViewById<Button>(Resource.Id.TextTime);
            string textTime = m_textTime.Text;
            m_textTime.Text = textTime;

            bindingSet.BindOneWay<Button, string, DateTime>(
                m_textTime,
                t => t.Text,
                vm => vm.SeekTimeUtc,
                m_longTimeConverter,
                OnSeekTimeUtcConversionFailure);

            m_textTime.Click += OnTextTimeClick;
            bool textTimeEnabled = m_textTime.Enabled;
            m_textTime.Enabled = textTimeEnabled;

            bindingSet.BindOneWay<Button, bool>(
                m_textTime,
                b => b.Enabled,
                vm => vm.SeekEnabled);

            m_timePicker = FindViewById<TimePickerWithSeconds>(Resource.Id.TimePicker);
            DateTime time = m_timePicker.Time;
            m_timePicker.Time = time;

            bindingSet.BindOneWay<TimePickerWithSeconds, DateTime, DateTime>(
                m_timePicker,
                t => t.Time,
                vm => vm.SeekTimeUtc,
                m_utcToCameraLocalConverter,
                OnSeekTimeUtcConversionFailure);

            m_textTimeAbbreviation = FindViewById<TextView>(Resource.Id.TextTzAbbreviation);
            string textTimeabbreviation = m_textTimeAbbreviation.Text;
            m_textTimeAbbreviation.Text = textTimeabbreviation;

            bindingSet.BindOneWay<TextView, string, string>(
                m_textTimeAbbreviation,
                t => t.Text,
                vm => vm.TimeZoneAbbr,
                m_tzAbbreviationConverter);

            m_timeSelection = FindViewById<TimeSelection>(Resource.Id.TimeSelection);
            m_timeSelection.TimeZoneHelper = ViewModel.TimeZoneHelper;

            bindingSet.BindOneWay<TimeSelection, DateTime>(
                m_timeSelection,
                t => t.SelectedTimeUtc,
                vm => vm.SeekTimeUtc);

            // The guard keeps these callbacks from touching the timeline after the activity is
            // disposed.
            bindingSet.BindAction<DateTime?>(
                t => m_timeSelection.StartInvalidTimeUtc = t,
                vm => vm.StartInvalidTimeUtc,
                () => !m_disposed);

            bindingSet.BindOneWay<TimeSelection, bool>(
                m_timeSelection,
                t => t.TimeSelectable,
                vm => vm.SeekEnabled);

            bindingSet.BindAction<TimelineDataQueryResult>(OnSequenceQueryStateChanged, vm => vm.SequenceQueryState, () => !m_disposed);
            // Applies the current query state right away, so the icon matches it before the next
            // change arrives.
            OnSequenceQueryStateChanged(ViewModel.SequenceQueryState);

            // The timeline writes back by hand; besides Done, it is the only control here that
            // changes SeekTimeUtc.
            m_timeSelection.TimeChanged += ((sender, time) =>
            {
                ViewModel.SeekTimeUtc = time;
            });
        }

        /// <summary>
        /// Switches the visible controls between the summary and one picker. Editing first
        /// reloads both pickers from the current seek time.
        /// </summary>
        private void SetEditMode(EditionMode editMode)
        {
            // The reload happens only on a change into an editable mode.
            if (m_currentEditionMode != editMode
                && editMode != EditionMode.NotEditable)
            {
                // The continuation may run on a pool thread, so picker updates are posted with
                // RunOnUiThread and may land after the visibility switch below.
                m_utcToCameraLocalConverter.ConvertAsync(ViewModel.SeekTimeUtc)
                    .ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            OnSeekTimeUtcConversionFailure(t.Exception);
                        }
                        else if (!t.IsCanceled)
                        {
                            var localSeekTime = t.Result;
                            RunOnUiThread(() =>
                                {
                                    m_timePicker.Time = localSeekTime;
                                    m_datePicker.DateTime = localSeekTime;
                                });
                        }
                    });
            }

            // Re-entering the current editable mode skips the reload but still reapplies every
            // visibility below.
            m_currentEditionMode = editMode;

            m_datePicker.Visibility = (editMode == EditionMode.DateEditable) ? ViewStates.Visible : ViewStates.Gone;

            m_seekButton.Visibility = (editMode == EditionMode.NotEditable) ? ViewStates.Visible : ViewStates.Gone;
            m_timeSelection.Visibility = (editMode == EditionMode.NotEditable) ? ViewStates.Visible : ViewStates.Gone;
            m_imageQueryState.Visibility = (editMode == EditionMode.NotEditable) ? ViewStates.Visible : ViewStates.Gone;

            m_doneButton.Visibility = (editMode != EditionMode.NotEditable) ? ViewStates.Visible : ViewStates.Gone;

            m_textDate.Visibility = (editMode == EditionMode.NotEditable) ? ViewStates.Visible : ViewStates.Gone;

            m_textTime.Visibility = (editMode == EditionMode.NotEditable) ? ViewStates.Visible : ViewStates.Gone;
            m_textTimeAbbreviation.Visibility = (editMode == EditionMode.NotEditable) ? ViewStates.Visible : ViewStates.Gone;
            m_timePicker.Visibility = (editMode == EditionMode.TimeEditable) ? ViewStates.Visible : ViewStates.Gone;

            // Example: summary mode uses the 1026-pixel width, while an editing mode wraps to the
            // picker's own width.
            m_rootView.LayoutParameters = (editMode == EditionMode.NotEditable)
                ? new global::Android.Widget.FrameLayout.LayoutParams(m_calculatedDialogWidth, global::Android.Widget.FrameLayout.LayoutParams.WrapContent)
                : new global::Android.Widget.FrameLayout.LayoutParams(global::Android.Widget.FrameLayout.LayoutParams.WrapContent, global::Android.Widget.FrameLayout.LayoutParams.WrapContent);
        }
    }
}
