/*
 * Shows a dialog where the user picks a seek time for a camera's recorded video and then runs the
 * view model's seek command. OnCreate reads a relayed callback, a serialized camera and a default
 * frame time from the intent, sizes the root layout, and hands these to SetBindings. SetBindings
 * creates the view model wrapper and binds the views one way to it. Tapping the date or time text
 * switches SetEditMode to a picker; Done writes the picker values into ViewModel.SeekTime, while
 * Back drops them. View fields are released in Dispose, and the view model is disposed in
 * OnDestroy.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Android.Core.Activities;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Handling orientation and screen size changes in the activity keeps it from being recreated
    /// on rotation, so the view model and the view fields survive.
    /// </summary>
    [Activity(Theme = "@style/Lantedor.Styles.Dialog.PlaybackSeek", NoHistory = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class OldPlaybackSeek : BaseDialog
    {
        /// <summary>
        /// Set in SetBindings during OnCreate and cleared in OnDestroy, so it is null outside that
        /// span.
        /// </summary>
        public OldPlaybackSeekViewModelWrapper ViewModel { get; private set; }

        /// <summary>
        /// The view fields are disposed and nulled only when disposing is true and m_disposed is
        /// false. The binding actions in SetBindings check m_disposed before they touch
        /// m_timeSelection or m_imageQueryState.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_imageQueryState != null)
                        m_imageQueryState.Dispose();
                    m_imageQueryState = null;

                    if (m_datePicker != null)
                        m_datePicker.Dispose();
                    m_datePicker = null;

                    if (m_textDate != null)
                        m_textDate.Dispose();
                    m_textDate = null;

                    if (m_seekButton != null)
                        m_seekButton.Dispose();
                    m_seekButton = null;

                    if (m_textTime != null)
                        m_textTime.Dispose();
                    m_textTime = null;

                    if (m_timePicker != null)
                        m_timePicker.Dispose();
                    m_timePicker = null;

                    if (m_doneButton != null)
                        m_doneButton.Dispose();
                    m_doneButton = null;

                    if (m_textTimeAbbreviation != null)
                        m_textTimeAbbreviation.Dispose();
                    m_textTimeAbbreviation = null;

                    if (m_timeSelection != null)
                        m_timeSelection.Dispose();
                    m_timeSelection = null;

                    if (m_rootView != null)
                        m_rootView.Dispose();
                    m_rootView = null;
                }
            }
            base.Dispose(disposing);
        }

        public override void OnBackPressed()
        {
            // In either edit mode, Back leaves the edit mode and keeps the dialog open; it reaches
            // the base handler only from NotEditable.
            if (m_currentEditionMode != EditionMode.NotEditable)
            {
                // The pickers are reset to the seek time, so a later Done does not apply the abandoned edit.
                m_datePicker.DateTime = ViewModel.SeekTime;
                m_timePicker.Time = ViewModel.SeekTime;
                SetEditMode(EditionMode.NotEditable);
                return;
            }
            base.OnBackPressed();
        }

        /// <summary>
        /// Called when the window focus changes.
        /// </summary>
        /// When this is called, the Frame and Window attached to the Window
        /// have valid sizes, indicating that the window is onscreen and drawables are animated.
        /// <param name="hasFocus">Whether the window has focus</param>
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            if (hasFocus)
            {
                // HACK: Rolling wheel seems to say that we need to have a relative layout inside animationsets for it to work properly
                // So, workaround is to play around with with relative layout params after window receives focus, so its instantiation is complete since MPP wheel uses some window state
                m_imageQueryState.LayoutParameters = new RelativeLayout.LayoutParams(m_timeSelection.Width, m_timeSelection.Height - m_timeSelection.TextHeight); // Force to square
                var animatedDrawable = m_imageQueryState.Drawable as AnimationDrawable;
                // Focus can be gained many times, so an animation that is already running is not
                // restarted.
                if (animatedDrawable != null && !animatedDrawable.IsRunning)
                    animatedDrawable.Start();
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.oldplaybackseek);

            Action<DateTime> callback = null;

            // With no relay key, callback stays null and is passed to the view model as null.
            string activityGuid = Intent.GetStringExtra(ExtensionIntentParameterType.ToExtraString(IntentParameterType.RelayedObjectKey));
            if (!String.IsNullOrEmpty(activityGuid))
                callback = DependencyResolver.Container.Resolve<IObjectRelay>().Retrieve<Action<DateTime>>(activityGuid);

            // A missing extra or a result that is not a Camera throws, so the dialog cannot open
            // without a camera.
            Camera camera = EntityModelSerializationHelper.XmlDeserialize(Intent.GetStringExtra(ExtensionIntentParameterType.ToExtraString(IntentParameterType.SerializedEntity))) as Camera;
            if (camera == null)
                throw new Exception(String.Format("Failed to parse intent \"{0}\"", ExtensionIntentParameterType.ToExtraString(IntentParameterType.SerializedEntity)));

            FrameTime utcDefaultSeekTime = FrameTime.XmlDeserialize(Intent.GetStringExtra(ExtensionIntentParameterType.ToExtraString(IntentParameterType.FrameTimeInformation)));

            m_rootView = FindViewById<LinearLayout>(Resource.Id.RootLayout);
            int minDimension = Math.Min(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels);
            // Integer math gives 95% of the smaller screen side, so the width is the same in both
            // orientations. For example, 1080 by 1920 pixels gives 1080 * 95 / 100 = 1026.
            m_calculatedDialogWidth = (minDimension * (95)) / 100;
            // SetEditMode restores this same width whenever it returns to NotEditable.
            m_rootView.LayoutParameters = new FrameLayout.LayoutParams(m_calculatedDialogWidth, ViewGroup.LayoutParams.WrapContent);
            SetBindings(camera, utcDefaultSeekTime, callback);
        }

        protected override void OnDestroy()
        {
            // The property is cleared before the view model is disposed, so code that reads
            // ViewModel afterwards finds null rather than a disposed object.
            var viewModel = ViewModel;
            ViewModel = null;

            if (viewModel != null)
                viewModel.Dispose();
            base.OnDestroy();
        }

        #region Implementation
        /// <summary>
        /// NotEditable shows the summary views, the time strip and the seek button. DateEditable
        /// shows only the date picker, and TimeEditable shows only the time picker, each with the
        /// Done button. The field holding this starts at NotEditable.
        /// </summary>
        enum EditionMode
        {
            NotEditable,
            DateEditable,
            TimeEditable
        }

        void OnDoneButtonClick(object sender, EventArgs e)
        {
            // Validate if edition does not contain focus, updates UI if required
            if (CurrentFocus != null)
                ((InputMethodManager)GetSystemService(InputMethodService)).HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);

            // Focus is cleared before the pickers are read, so values still being typed are taken
            // into account.
            m_datePicker.ClearFocus();
            m_timePicker.ClearFocus();

            DateTime pickDate = m_datePicker.DateTime;
            DateTime pickTime = m_timePicker.Time;
            // Year, month and day come from the date picker, and hour, minute and second come from
            // the time picker. Milliseconds become zero and the kind is set to Local.
            ViewModel.SeekTime = new DateTime(pickDate.Year, pickDate.Month, pickDate.Day, pickTime.Hour, pickTime.Minute, pickTime.Second, DateTimeKind.Local);
            SetEditMode(EditionMode.NotEditable);
        }

        void OnSeekButtonClick(object sender, EventArgs e)
        {
            ViewModel.SeekCommand.Execute();
        }
        
        /// <summary>
        /// Each state update first refreshes the recorded ranges on the strip and then picks the
        /// status image.
        /// </summary>
        void OnSequenceQueryStateChanged(AvailableRecordingQueryResult state)
        {
            m_timeSelection.SetTimeRangesWithRecordedVideo(state.RecordingSequences);

            // States without a case keep -1, which clears the image.
            int resourceId = -1;
            switch (state.State)
            {
                case PlaybackSequenceQueryState.InProgressLengthy: resourceId = Resource.Drawable.videosequencequery_inprogress; break;
                case PlaybackSequenceQueryState.Error: resourceId = Resource.Drawable.error_solid; Toast.MakeText(this, Resource.String.MessagePlaybackSequenceQueryError, ToastLength.Long).Show(); break;
                // When data is available or the server lacks the service, the selection no longer
                // snaps to recorded sequences.
                case PlaybackSequenceQueryState.DataAvailable: resourceId = Resource.Drawable.videosequencequery_data_available; m_timeSelection.SnapSelectionToRecordedSequences = false; break;
                case PlaybackSequenceQueryState.ServiceNotProvidedByServer: resourceId = Resource.Drawable.videosequencequery_servicenotprovidedbyserver; m_timeSelection.SnapSelectionToRecordedSequences = false; break;
                // A canceled query reuses the service-not-provided image.
                case PlaybackSequenceQueryState.Canceled: resourceId = Resource.Drawable.videosequencequery_servicenotprovidedbyserver; break;
            }

            if (resourceId > 0)
                m_imageQueryState.SetImageResource(resourceId);
            else
                m_imageQueryState.SetImageDrawable(null);

            // Without window focus the animation is not started here; OnWindowFocusChanged starts
            // it once focus arrives.
            if (HasWindowFocus)
            {
                var animatedDrawable = m_imageQueryState.Drawable as AnimationDrawable;
                if (animatedDrawable != null)
                    animatedDrawable.Start();
            }
        }

        void OnTextDateClick(object sender, EventArgs e)
        {
            SetEditMode(EditionMode.DateEditable);
        }

        void OnTextTimeClick(object sender, EventArgs e)
        {
            SetEditMode(EditionMode.TimeEditable);
        }

        void SetBindings(Camera camera, FrameTime utcDefaultSeekTime, Action<DateTime> callback)
        {
            // m_calculatedDialogWidth must already be set, which OnCreate does before calling this
            // method.
            ViewModel = new OldPlaybackSeekViewModelWrapper(this, camera, utcDefaultSeekTime, callback, m_calculatedDialogWidth);
            var bindingSet = ViewModel.CreateDefaultBindingSet();

            m_longTimeConverter = new LongTimeConverter();
            m_shortDateConverter = new ShortDateConverter();
            m_tzAbbreviationConverter = new StringFormatConverter("({0})", true);
            // Unable to bind DatePicker.DateSet event to a Command, thus using classic event handling
            m_imageQueryState = FindViewById<ImageView>(Resource.Id.TimeSelectionBackground);

            m_datePicker = FindViewById<DatePicker>(Resource.Id.DatePicker);
            // Each binding here is preceded by reading the bound property and writing it back to
            // itself. That pairing is kept for every bound property, so keep it when adding a
            // binding.
            m_datePicker.DateTime = m_datePicker.DateTime;
            bindingSet.BindOneWay(m_datePicker, t => t.DateTime, vm => vm.SeekTime);

            m_textDate = FindViewById<Button>(Resource.Id.TextDate);
            m_textDate.Text = m_textDate.Text;
            bindingSet.BindOneWay(m_textDate, t => t.Text, vm => vm.SeekTime, m_shortDateConverter);
            m_textDate.Click += OnTextDateClick;

            m_seekButton = FindViewById<Button>(Resource.Id.SeekButton);
            m_seekButton.Click += OnSeekButtonClick;
            m_seekButton.Enabled = m_seekButton.Enabled; // Magical line that seems to trigger WPF like binding...
            bindingSet.BindOneWay(m_seekButton, b => b.Enabled, vm => vm.SeekEnabled);

            m_doneButton = FindViewById<Button>(Resource.Id.DoneButton);
            m_doneButton.Click += OnDoneButtonClick;

            m_textTime = FindViewById<Button>(Resource.Id.TextTime);
            m_textTime.Text = m_textTime.Text;
            bindingSet.BindOneWay(m_textTime, t => t.Text, vm => vm.SeekTime, m_longTimeConverter);
            m_textTime.Click += OnTextTimeClick;
            m_textTime.Enabled = m_textTime.Enabled; // Magical line that seems to trigger WPF like binding...
            bindingSet.BindOneWay(m_textTime, b => b.Enabled, vm => vm.SeekEnabled);

            m_timePicker = FindViewById<TimePickerWithSeconds>(Resource.Id.TimePicker);
            m_timePicker.Time = m_timePicker.Time;
            bindingSet.BindOneWay(m_timePicker, t => t.Time, vm => vm.SeekTime);

            m_textTimeAbbreviation = FindViewById<TextView>(Resource.Id.TextTzAbbreviation);
            m_textTimeAbbreviation.Text = m_textTimeAbbreviation.Text;
            bindingSet.BindOneWay(m_textTimeAbbreviation, t => t.Text, vm => vm.TimeZoneId, m_tzAbbreviationConverter);

            m_timeSelection = FindViewById<OldTimeSelection>(Resource.Id.TimeSelection);
            bindingSet.BindOneWay(m_timeSelection, t => t.SelectedTime, vm => vm.SeekTime);
            // This and the query-state action are guarded by !m_disposed, so late view model
            // notifications do not touch released views.
            bindingSet.BindAction((Action<DateTime?>)((t) => { m_timeSelection.StartInvalidTime = t; }), vm => vm.StartInvalidTime, () => { return !m_disposed; });
            bindingSet.BindOneWay(m_timeSelection, t => t.TimeSelectable, vm => vm.SeekEnabled);
            bindingSet.BindAction<AvailableRecordingQueryResult>(OnSequenceQueryStateChanged, vm => vm.SequenceQueryState, () => { return !m_disposed; });
            // The current state is applied once directly, so the status image and ranges are
            // correct before any change notification arrives.
            OnSequenceQueryStateChanged(ViewModel.SequenceQueryState);
            // Dragging the strip changes only the time of day. The date and kind of the current
            // seek time are kept, so 08:00:00 on a given day becomes 13:45:10 on that same day.
            m_timeSelection.TimeChanged += ((object sender, DateTime time) =>
                {
                    DateTime seektime = ViewModel.SeekTime;
                    ViewModel.SeekTime = new DateTime(seektime.Year, seektime.Month, seektime.Day, time.Hour, time.Minute, time.Second, seektime.Kind);
                });
        }

        /// <summary>
        /// The summary views share one visibility value, shown only in NotEditable. The Done button
        /// shows in both edit modes, and each picker shows only in its own mode.
        /// </summary>
        void SetEditMode(EditionMode editMode)
        {
            m_currentEditionMode = editMode;
            m_datePicker.Visibility = (editMode == EditionMode.DateEditable) ? ViewStates.Visible : ViewStates.Gone;
            ViewStates visibility = (editMode == EditionMode.NotEditable) ? ViewStates.Visible : ViewStates.Gone;
            m_seekButton.Visibility = visibility;
            m_textDate.Visibility = visibility;
            m_textTime.Visibility = visibility;
            m_textTimeAbbreviation.Visibility = visibility;
            m_timeSelection.Visibility = visibility;
            m_imageQueryState.Visibility = visibility;

            m_doneButton.Visibility = (editMode != EditionMode.NotEditable) ? ViewStates.Visible : ViewStates.Gone;
            m_timePicker.Visibility = (editMode == EditionMode.TimeEditable) ? ViewStates.Visible : ViewStates.Gone;
            // In edit modes the root wraps its content so the pickers can size themselves. In
            // NotEditable it returns to the width computed in OnCreate.
            m_rootView.LayoutParameters = (editMode == EditionMode.NotEditable) ? new FrameLayout.LayoutParams(m_calculatedDialogWidth, ViewGroup.LayoutParams.WrapContent) : new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        }

        /// <summary>
        /// Computed once in OnCreate and reused by SetEditMode and the view model wrapper.
        /// </summary>
        int m_calculatedDialogWidth;
        /// <summary>
        /// Read by OnBackPressed to decide whether Back leaves an edit mode or closes the dialog.
        /// </summary>
        EditionMode m_currentEditionMode;
        DatePicker m_datePicker;
        Button m_doneButton;
        ImageView m_imageQueryState;
        /// <summary>
        /// The converters are created in SetBindings and held in fields for as long as the dialog
        /// lives.
        /// </summary>
        LongTimeConverter m_longTimeConverter;
        LinearLayout m_rootView;
        Button m_seekButton;
        ShortDateConverter m_shortDateConverter;
        Button m_textDate;
        Button m_textTime;
        TextView m_textTimeAbbreviation;
        TimePickerWithSeconds m_timePicker;
        OldTimeSelection m_timeSelection;
        StringFormatConverter m_tzAbbreviationConverter;

        #endregion
    }
}
