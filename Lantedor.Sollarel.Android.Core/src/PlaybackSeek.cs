/*
 * A dialog activity for picking a playback seek time for one camera. OnCreate reads the camera,
 * initial frame time, time zone id, connection id and an optional relayed callback from the
 * intent. SetBindings then builds the view model and binds its SeekTimeUtc to texts, pickers and
 * the timeline through converters sharing one TimeZoneHelper. SetEditMode switches between the
 * summary and a date or time picker. Done converts the picked local value to UTC for the view
 * model, and Seek runs SeekCommand. A failed time zone conversion closes the dialog with a toast.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Entities;
using System.Globalization;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// NoHistory removes the dialog once the user leaves it. Declaring orientation and screen size
    /// changes means rotation does not recreate the activity, so the view model and edit mode
    /// survive it.
    /// </summary>
    [Activity( Theme = "@style/Lantedor.Styles.Dialog.PlaybackSeek",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, NoHistory = true, Exported = false )]
    public class PlaybackSeek : BaseDialog
    {
        #region Fields

        /// <summary>
        /// The width in pixels set in OnCreate. SetEditMode reuses it to restore the fixed width
        /// when leaving edit mode.
        /// </summary>
        private int                                    m_calculatedDialogWidth;
        /// <summary>
        /// Turns a picked local date and time into UTC. m_utcToCameraLocalConverter goes the other
        /// way, and both share the view model's TimeZoneHelper.
        /// </summary>
        private LocalToUtcConverter                    m_cameraLocalToUtcConverter;
        /// <summary>
        /// Starts at NotEditable, the enum's zero value.
        /// </summary>
        private EditionMode                            m_currentEditionMode;
        private DatePicker                             m_datePicker;
        private Button                                 m_doneButton;
        private ImageView                              m_imageQueryState;
        private UtcToLocalLongTimeConverter            m_longTimeConverter;
        private LinearLayout                           m_rootView;
        private Button                                 m_seekButton;
        private UtcToLocalShortDateConverter           m_shortDateConverter;
        private Button                                 m_textDate;
        private Button                                 m_textTime;
        private TextView                               m_textTimeAbbreviation;
        private TimePickerWithSeconds                  m_timePicker;
        private TimeSelection                          m_timeSelection;
        private StringFormatConverter                  m_tzAbbreviationConverter;
        private UtcToLocalConverter                    m_utcToCameraLocalConverter;
        #endregion

        #region Properties

        /// <summary>
        /// Created in SetBindings, then cleared and disposed in OnDestroy.
        /// </summary>
        public PlaybackSeekViewModelWrapper ViewModel { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Releases the held views only once, and only on an explicit dispose rather than
        /// finalization. Each field is nulled after disposal, and the base is called in every case.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( !m_disposed && disposing )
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
            base.Dispose( disposing );
        }

        /// <summary>
        /// A first Back only returns from date or time editing to the summary. Only Back in the
        /// summary closes the dialog.
        /// </summary>
        public override void OnBackPressed()
        {
            if( m_currentEditionMode != EditionMode.NotEditable )
            {
                SetEditMode( EditionMode.NotEditable );
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// The query icon's area is resized every time focus returns. For example, a timeline of
        /// 600 by 200 pixels with a text height of 40 gives a 600 by 160 image.
        /// </summary>
        public override void OnWindowFocusChanged( bool hasFocus )
        {
            base.OnWindowFocusChanged( hasFocus );

            if( hasFocus )
            {
                // Image background size
                m_imageQueryState.LayoutParameters = new RelativeLayout.LayoutParams( m_timeSelection.Width, m_timeSelection.Height - m_timeSelection.TextHeight );

                // Start median icon animation
                var animatedDrawable = m_imageQueryState.Drawable as AnimationDrawable;
                // Focus can return many times, so the animation is started only when it is not
                // already running.
                if( animatedDrawable != null && !animatedDrawable.IsRunning )
                {
                    animatedDrawable.Start();
                }
            }
        }

        protected override void OnCreate( Bundle bundle )
        {
            // Create the screen
            base.OnCreate( bundle );
            SetContentView( Resource.Layout.playbackseek );

            // Retrieve parameters data from intent
            Action<DateTime> callback = null;
            // A delegate cannot be put in intent extras, so the callback is fetched from
            // IObjectRelay by key. With no key it stays null and is passed to the view model as
            // null.
            string relayKey = Intent.GetStringExtra( IntentParameterType.RelayedObjectKey.ToExtraString() );
            if( !String.IsNullOrEmpty(relayKey) )
            {
                callback = DependencyResolver.Container.Resolve<IObjectRelay>().Retrieve<Action<DateTime>>(relayKey);
            }

            // A missing or unparseable camera stops creation with an exception. So does a missing
            // time zone id, or a missing or invalid connection Guid, below.
            Camera camera = EntityModelSerializationHelper.XmlDeserialize( Intent.GetStringExtra( IntentParameterType.SerializedEntity.ToExtraString() ) ) as Camera;
            if( camera == null )
                throw new Exception( string.Format( "Failed to parse intent \"{0}\"", IntentParameterType.SerializedEntity.ToExtraString() ) );

            string timeString = Intent.GetStringExtra( IntentParameterType.FrameTimeUtc.ToExtraString() );
            DateTime defaultTimeUtc = DateTime.Now;
            // The frame time is expected in the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss) with
            // invariant culture. A malformed value falls back to the current UTC time.
            if( !string.IsNullOrEmpty( timeString ) && !DateTime.TryParseExact( timeString, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out defaultTimeUtc ) )
            {
                defaultTimeUtc = DateTime.UtcNow; // if for some reason the date parsing failed, just use this date as a safe fallback
            }

            string sCameraTzId = Intent.GetStringExtra( IntentParameterType.FrameTimeServerSideTimezoneId.ToExtraString() );
            if( string.IsNullOrEmpty( sCameraTzId ) )
            {
                throw new Exception( string.Format( "Missing mandatory intent parameter: {0}", IntentParameterType.FrameTimeServerSideTimezoneId.ToExtraString() ) );
            }

            // Retrieve connection Identifier
            string connectionIdentifierStr = Intent.GetStringExtra( IntentParameterType.MobileServerConnectionId.ToExtraString() );
            if ( string.IsNullOrEmpty( connectionIdentifierStr ) )
                throw new Exception( string.Format( "Expected a Guid within intent \"{0}\"", IntentParameterType.MobileServerConnectionId.ToExtraString() ) );

            Guid connectionIdentifier;
            if ( !Guid.TryParse( connectionIdentifierStr, out connectionIdentifier ) )
                throw new Exception( string.Format( "Failed to parse intent \"{0}\"", IntentParameterType.MobileServerConnectionId.ToExtraString() ) );

            // Calculate dialog width and place elements on the view
            m_calculatedDialogWidth = Math.Min( Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels ) * 95 / 100;

            SetBindings( camera, connectionIdentifier, defaultTimeUtc, sCameraTzId, callback );

            m_rootView = FindViewById<LinearLayout>( Resource.Id.RootLayout );
            // Applies the summary width, the same one SetEditMode restores for NotEditable.
            m_rootView.LayoutParameters = new FrameLayout.LayoutParams( m_calculatedDialogWidth, ViewGroup.LayoutParams.WrapContent );
        }

        protected override void OnDestroy()
        {
            // The property is cleared before disposal, so later reads of ViewModel see null rather
            // than a disposed wrapper.
            var viewModel = ViewModel;
            ViewModel = null;
            viewModel?.Dispose();

            base.OnDestroy();
        }

        /// <summary>
        /// Takes the day from the date picker and the hour, minute and second from the time picker,
        /// then converts the result to UTC in the background. Edit mode is left at once, so the
        /// summary shows the previous seek time until the conversion completes. A faulted
        /// conversion is only logged and leaves SeekTimeUtc unchanged.
        /// </summary>
        private void OnDoneButtonClick( object sender, EventArgs e )
        {
            DateTime curDate = m_datePicker.DateTime; // local
            DateTime curTime = m_timePicker.Time;

            // Hides the soft keyboard of whichever view has focus before the pickers are hidden.
            if ( CurrentFocus != null )
                ( (InputMethodManager)GetSystemService(InputMethodService) ).HideSoftInputFromWindow( CurrentFocus.WindowToken, HideSoftInputFlags.None );
            m_datePicker.ClearFocus();
            m_timePicker.ClearFocus();

            var localDateTime = new DateTime( curDate.Year, curDate.Month, curDate.Day, curTime.Hour, curTime.Minute, curTime.Second, DateTimeKind.Local );
            m_cameraLocalToUtcConverter.ConvertAsync( localDateTime ).ContinueWith( t =>
                                                                                   {
                                                                                       if( t.IsFaulted )
                                                                                       {
                                                                                           Logger.TraceError( t.Exception );
                                                                                           return;
                                                                                       }
                                                                                       if( !t.IsCanceled )
                                                                                       {
                                                                                           // This continuation has no UI-thread hop, so the
                                                                                           // view model is set from the task's thread.
                                                                                           ViewModel.SeekTimeUtc = t.Result;
                                                                                       }
                                                                                   } );
            SetEditMode( EditionMode.NotEditable );
        }

        /// <summary>
        /// The button's Enabled state follows SeekEnabled through the binding made in SetBindings.
        /// </summary>
        private void OnSeekButtonClick( object sender, EventArgs e )
        {
            ViewModel.SeekCommand.Execute();
        }

        /// <summary>
        /// The failure handler shared by the four converting bindings and SetEditMode. It can run
        /// off the UI thread, so navigation and the toast are marshalled with RunOnUiThread.
        /// </summary>
        private void OnSeekTimeUtcConversionFailure( Exception exception )
        {
            Logger.TraceError( exception );
            RunOnUiThread( () => {
                                   NavigateBack();
                                   Toast.MakeText( this, Resource.String.TimezoneCalculationsError, ToastLength.Long ).Show();
                               } );
        }

        /// <summary>
        /// Maps the timeline query state to the icon behind the timeline. Only DataAvailable feeds
        /// recordings, motion blocks and bookmarks to the timeline, and only Error shows a toast.
        /// Canceled reuses the service-not-provided icon. A state with no case keeps drawableId at
        /// -1, which clears the image.
        /// </summary>
        private void OnSequenceQueryStateChanged( TimelineDataQueryResult state )
        {
            // Get drawable id
            int drawableId = -1;
            switch( state.State )
            {
                case TimelineDataQueryState.InProgressLengthy:
                {
                    drawableId = Resource.Drawable.videosequencequery_inprogress;
                }
                break;

                case TimelineDataQueryState.Error:
                {
                    drawableId = Resource.Drawable.error_solid;
                    Toast.MakeText( this, Resource.String.MessagePlaybackSequenceQueryError, ToastLength.Long ).Show();
                }
                break;

                case TimelineDataQueryState.DataAvailable:
                {
                    drawableId = Resource.Drawable.videosequencequery_data_available;
                    m_timeSelection.SetTimelineData( state.RecordingSequences, state.MotionBlocks, state.Bookmarks );
                }
                break;

                case TimelineDataQueryState.ServiceNotProvidedByServer:
                {
                    drawableId = Resource.Drawable.videosequencequery_servicenotprovidedbyserver;
                }
                break;

                case TimelineDataQueryState.Canceled:
                {
                    drawableId = Resource.Drawable.videosequencequery_servicenotprovidedbyserver;
                }
                break;
            }

            // Change query state icon
            if( drawableId > 0 )
            {
                // Resource ids are positive, so -1 selects the clearing branch.
                m_imageQueryState.SetImageResource( drawableId );
            }
            else
            {
                m_imageQueryState.SetImageDrawable( null );
            }

            // Start animation if activity has focus
            if( HasWindowFocus )
            {
                // When the window is unfocused, the animation is left for OnWindowFocusChanged to
                // start.
                var animatedDrawable = m_imageQueryState.Drawable as AnimationDrawable;
                if( animatedDrawable != null )
                {
                    animatedDrawable.Start();
                }
            }
        }

        private void OnTextDateClick( object sender, EventArgs e )
        {
            SetEditMode( EditionMode.DateEditable );
        }

        private void OnTextTimeClick( object sender, EventArgs e )
        {
            SetEditMode( EditionMode.TimeEditable );
        }

        /// <summary>
        /// Creates the view model, the converters and the one-way bindings from view model to
        /// views. SeekTimeUtc drives both pickers, both text buttons and the timeline selection.
        /// SeekEnabled drives the Seek button, the time text's enabled state and whether the
        /// timeline is selectable. Every converter and the timeline share the view model's
        /// TimeZoneHelper.
        /// </summary>
        private void SetBindings( Camera camera, Guid connectionId, DateTime defaultSeekTimeUtc, string scCameraTzId, Action<DateTime> callback )
        {
            // Create and initialize converters
            ViewModel = new PlaybackSeekViewModelWrapper( this, camera, defaultSeekTimeUtc, scCameraTzId, callback, connectionId, m_calculatedDialogWidth );
            var bindingSet = ViewModel.CreateDefaultBindingSet();
            m_longTimeConverter = new UtcToLocalLongTimeConverter( ViewModel.TimeZoneHelper );
            m_shortDateConverter = new UtcToLocalShortDateConverter( ViewModel.TimeZoneHelper );
            // Formats the time zone abbreviation through the format string "({0})".
            m_tzAbbreviationConverter = new StringFormatConverter( "({0})", true );
            m_utcToCameraLocalConverter = new UtcToLocalConverter( ViewModel.TimeZoneHelper );
            m_cameraLocalToUtcConverter = new LocalToUtcConverter(ViewModel.TimeZoneHelper);

            // Get ui controls
            m_imageQueryState = FindViewById<ImageView>( Resource.Id.TimeSelectionBackground );

            m_datePicker = FindViewById<DatePicker>( Resource.Id.DatePicker );
            var dateBidirectional = m_datePicker.DateTime;
            m_datePicker.DateTime = dateBidirectional;
            // The pickers get the local form of SeekTimeUtc. The date and time texts use
            // converters producing a short date and a long time.
            bindingSet.BindOneWay( m_datePicker, t => t.DateTime, vm => vm.SeekTimeUtc, (IBindingConverterAsync<DateTime, DateTime>)m_utcToCameraLocalConverter, OnSeekTimeUtcConversionFailure );

            m_textDate = FindViewById<Button>( Resource.Id.TextDate );
            var textDateBidirectional = m_textDate.Text;
            m_textDate.Text = textDateBidirectional;
            bindingSet.BindOneWay( m_textDate, t => t.Text, vm => vm.SeekTimeUtc, (IBindingConverterAsync<DateTime, string>)m_shortDateConverter, OnSeekTimeUtcConversionFailure );
            m_textDate.Click += OnTextDateClick;

            m_seekButton = FindViewById<Button>( Resource.Id.SeekButton );
            m_seekButton.Click += OnSeekButtonClick;
            var seekButtonBidirectional = m_seekButton.Enabled;
            m_seekButton.Enabled = seekButtonBidirectional;
            bindingSet.BindOneWay( m_seekButton, b => b.Enabled, vm => vm.SeekEnabled );

            m_doneButton = FindViewById<Button>( Resource.Id.DoneButton );
            m_doneButton.Click += OnDoneButtonClick;

            m_textTime = FindViewById<Button>( Resource.Id.TextTime );
            var textTimeBidirectional = m_textTime.Text;
            m_textTime.Text = textTimeBidirectional;
            bindingSet.BindOneWay( m_textTime, t => t.Text, vm => vm.SeekTimeUtc, (IBindingConverterAsync<DateTime, string>)m_longTimeConverter, OnSeekTimeUtcConversionFailure );
            m_textTime.Click += OnTextTimeClick;
            var textTimeEnabledBidirectional = m_textTime.Enabled;
            m_textTime.Enabled = textTimeEnabledBidirectional;
            bindingSet.BindOneWay( m_textTime, b => b.Enabled, vm => vm.SeekEnabled );

            m_timePicker = FindViewById<TimePickerWithSeconds>( Resource.Id.TimePicker );
            var timeBidirectional = m_timePicker.Time;
            m_timePicker.Time = timeBidirectional;
            bindingSet.BindOneWay( m_timePicker, t => t.Time, vm => vm.SeekTimeUtc, (IBindingConverterAsync<DateTime, DateTime>)m_utcToCameraLocalConverter, OnSeekTimeUtcConversionFailure );

            m_textTimeAbbreviation = FindViewById<TextView>( Resource.Id.TextTzAbbreviation );
            var tzAbbrBidirectional = m_textTimeAbbreviation.Text;
            m_textTimeAbbreviation.Text = tzAbbrBidirectional;
            bindingSet.BindOneWay( m_textTimeAbbreviation, t => t.Text, vm => vm.TimeZoneAbbr, (IBindingConverter<string, string>)m_tzAbbreviationConverter );

            m_timeSelection = FindViewById<TimeSelection>( Resource.Id.TimeSelection );
            m_timeSelection.TimeZoneHelper = ViewModel.TimeZoneHelper;
            bindingSet.BindOneWay( m_timeSelection, t => t.SelectedTimeUtc, vm => vm.SeekTimeUtc );
            // A nullable start of the invalid time range is pushed into the timeline. The third
            // argument, !m_disposed, ties these actions to the activity not being disposed.
            bindingSet.BindAction( nullableDateTime => m_timeSelection.StartInvalidTimeUtc = nullableDateTime, vm => vm.StartInvalidTimeUtc, () => !m_disposed );
            bindingSet.BindOneWay( m_timeSelection, t => t.TimeSelectable, vm => vm.SeekEnabled );


            bindingSet.BindAction( OnSequenceQueryStateChanged, vm => vm.SequenceQueryState, () => !m_disposed );
            OnSequenceQueryStateChanged( ViewModel.SequenceQueryState ); // Explicitly apply the current state once

            // Besides Done, dragging the timeline is the only path that writes SeekTimeUtc. The
            // bindings then reflect it in the texts and pickers.
            m_timeSelection.TimeChanged += ( sender, time ) => ViewModel.SeekTimeUtc = time;
        }

        /// <summary>
        /// Switches between the summary (NotEditable), the date picker and the time picker by
        /// toggling visibility and the root width.
        /// </summary>
        private void SetEditMode( EditionMode editMode )
        {
            // Both pickers are loaded with the converted seek time when entering date or time
            // editing, so edits abandoned with Back are dropped; staying in the same mode does not
            // re-apply it.
            if( m_currentEditionMode != editMode && editMode != EditionMode.NotEditable )
            {
                // Get local SeekTime before editing when possible
                m_utcToCameraLocalConverter.ConvertAsync( ViewModel.SeekTimeUtc ).ContinueWith( t =>
                                                                                                {
                                                                                                    if( t.IsFaulted )
                                                                                                    {
                                                                                                        OnSeekTimeUtcConversionFailure( t.Exception );
                                                                                                        return;
                                                                                                    }
                                                                                                    if( !t.IsCanceled )
                                                                                                    {
                                                                                                        var localSeekTime = t.Result;
                                                                                                        // The pickers are filled on the UI thread once
                                                                                                        // conversion finishes, so they can briefly show old
                                                                                                        // values. m_currentEditionMode changes immediately
                                                                                                        // below, without waiting.
                                                                                                        RunOnUiThread( () =>
                                                                                                                       {
                                                                                                                           m_datePicker.DateTime = localSeekTime;
                                                                                                                           m_timePicker.Time = localSeekTime;
                                                                                                                       } );
                                                                                                    }
                                                                                                } );
            }
            m_currentEditionMode = editMode;

            // NotEditable shows the date and time texts, abbreviation, timeline, query icon and
            // Seek button. DateEditable shows only the date picker and Done, and TimeEditable only
            // the time picker and Done.
            m_datePicker.Visibility = editMode == EditionMode.DateEditable ? ViewStates.Visible : ViewStates.Gone;
            m_seekButton.Visibility = editMode == EditionMode.NotEditable ? ViewStates.Visible : ViewStates.Gone;
            m_timeSelection.Visibility = editMode == EditionMode.NotEditable ? ViewStates.Visible : ViewStates.Gone;
            m_imageQueryState.Visibility = editMode == EditionMode.NotEditable ? ViewStates.Visible : ViewStates.Gone;
            m_doneButton.Visibility = editMode != EditionMode.NotEditable ? ViewStates.Visible : ViewStates.Gone;
            m_textDate.Visibility = editMode == EditionMode.NotEditable ? ViewStates.Visible : ViewStates.Gone;
            m_textTime.Visibility = editMode == EditionMode.NotEditable ? ViewStates.Visible : ViewStates.Gone;
            m_textTimeAbbreviation.Visibility = editMode == EditionMode.NotEditable ? ViewStates.Visible : ViewStates.Gone;
            m_timePicker.Visibility = editMode == EditionMode.TimeEditable ? ViewStates.Visible : ViewStates.Gone;

            // The summary keeps the fixed width from OnCreate. While editing, the root wraps its
            // content, so the visible picker sets the width.
            m_rootView.LayoutParameters = editMode == EditionMode.NotEditable ? new FrameLayout.LayoutParams( m_calculatedDialogWidth, ViewGroup.LayoutParams.WrapContent ) : new FrameLayout.LayoutParams( ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent );
        }
        #endregion Methods

        #region embedded types

        /// <summary>
        /// NotEditable is 0, so a new activity starts in the summary without an explicit
        /// SetEditMode call.
        /// </summary>
        private enum EditionMode
        {
            NotEditable = 0,
            DateEditable,
            TimeEditable,
        }
        #endregion
    }
}
