/*
 * Shows a dialog that adds a bookmark at the timestamp of a camera tile frame. OnCreate fetches
 * the tile view model from an object relay, using a key carried in the intent. SetBindings then
 * builds the view model wrapper, wires the buttons and fills in the date and time text. Confirming
 * locks the input, replaces the button panel with a wait panel and calls AddBookmark
 * asynchronously. BookmarkResponse then navigates back on success or shows the error panel on
 * failure, and runs both on the UI thread. Dispose detaches click handlers before disposing the
 * view wrappers.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Android.Core.Activities;
using Lantedor.ScMobile.Android.Core.ViewModels.AddBookmark;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.ViewModels;
namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// User interface for bookmark creation
    /// </summary>
	[Activity(Theme = "@style/Lantedor.Styles.Dialog", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.StateVisible)]
    public class AddBookmark : BaseDialog
    {
        /// <summary>
        /// The button, error and please-wait panels are switched by visibility. The wait and error
        /// panels start hidden, and OnConfirm and BookmarkResponse move between the three.
        /// </summary>
        LinearLayout m_addBookmarkButtonContent;
        LinearLayout m_addBookmarkErrorContent;
        LinearLayout m_addBookmarkPleaseWaitContent;
        /// <summary>
        /// Dialog width in pixels, set once in OnCreate to 95 percent of the shorter screen side.
        /// </summary>
        int m_calculatedDialogWidth;
        Button m_cancelButton;
        Button m_closeButton;
        Button m_confirmButton;
        EditText m_messageBookmark;
        Button m_okButton;
        LinearLayout m_rootView;
        TextView m_textDate;
        TextView m_textTime;
        /// <summary>
        /// Frame timestamp in UTC, sent unchanged with the bookmark request; the displayed text
        /// uses a shifted copy instead.
        /// </summary>
        DateTime m_timeUtc;

        /// <summary>
        /// Get view model
        /// </summary>
        public AddBookmarkViewModelWrapper ViewModel { get; private set; }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // When m_disposed is already set, the release is skipped, but base.Dispose still runs
            // on every call.
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_addBookmarkPleaseWaitContent != null)
                    {
                        m_addBookmarkPleaseWaitContent.Dispose();
                    }
                    m_addBookmarkPleaseWaitContent = null;
                    if (m_addBookmarkErrorContent != null)
                    {
                        m_addBookmarkErrorContent.Dispose();
                    }
                    m_addBookmarkErrorContent = null;
                    if (m_addBookmarkButtonContent != null)
                    {
                        m_addBookmarkButtonContent.Dispose();
                    }
                    m_addBookmarkButtonContent = null;
                    // Each button's handler is removed using the same method it was attached with
                    // in SetBindings; the close, OK and cancel buttons all share OnNavigateBack.
                    if (m_closeButton != null)
                    {
                        m_closeButton.Click -= OnNavigateBack;
                        m_closeButton.Dispose();
                    }
                    m_closeButton = null;
                    if (m_okButton != null)
                    {
                        m_okButton.Click -= OnNavigateBack;
                        m_okButton.Dispose();
                    }
                    m_okButton = null;
                    if (m_rootView != null)
                    {
                        m_rootView.Dispose();
                    }
                    m_rootView = null;
                    if (m_confirmButton != null)
                    {
                        m_confirmButton.Click -= OnConfirm;
                        m_confirmButton.Dispose();
                    }
                    m_confirmButton = null;
                    if (m_cancelButton != null)
                    {
                        m_cancelButton.Click -= OnNavigateBack;
                        m_cancelButton.Dispose();
                    }
                    m_cancelButton = null;
                    if (m_textTime != null)
                    {
                        m_textTime.Dispose();
                    }
                    m_textTime = null;
                    if (m_textDate != null)
                    {
                        m_textDate.Dispose();
                    }
                    m_textDate = null;
                    if (m_messageBookmark != null)
                    {
                        m_messageBookmark.Dispose();
                    }
                    m_messageBookmark = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <inheritdoc cref="Activity" />
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // SetBindings looks up views by id, so it has to run after the layout is set here.
            SetContentView(Resource.Layout.add_bookmark_dialog);
            CameraTileViewModel tileViewModel = null;
            // Only a key travels in the intent; the tile view model itself is retrieved from the
            // IObjectRelay.
            var objectKey = Intent.GetStringExtra(ExtensionIntentParameterType.ToExtraString(IntentParameterType.RelayedObjectKey));
            if (!string.IsNullOrEmpty(objectKey))
            {
                tileViewModel = DependencyResolver.Container.Resolve<IObjectRelay>().Retrieve<CameraTileViewModel>(objectKey);
            }
            // A missing key and a failed retrieval both reach this throw, so the dialog never
            // starts without a tile.
            if (tileViewModel == null)
            {
                throw new Exception($"Failed to parse intent \"{ExtensionIntentParameterType.ToExtraString(IntentParameterType.RelayedObjectKey)}\"");
            }
            SetBindings(tileViewModel);
            m_rootView = FindViewById<LinearLayout>(Resource.Id.AddBookmarkRootLayout);
            // Example: a 1080x1920 screen gives min 1080 and a width of (1080*95)/100 = 1026
            // pixels; integer division truncates any fraction.
            var min = Math.Min(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels);
            m_calculatedDialogWidth = (min * 95) / 100;
            // A height of -2 is Android's wrap-content value, so only the width is fixed.
            m_rootView.LayoutParameters = new FrameLayout.LayoutParams(m_calculatedDialogWidth, -2);
        }

        /// <summary>
        /// OnDestroy
        /// </summary>
        protected override void OnDestroy()
        {
            // ViewModel is cleared before it is disposed, so a late BookmarkResponse callback
            // finds null and skips NavigateBack.
            var viewModel = ViewModel;
            ViewModel = null;
            viewModel?.Dispose();
            base.OnDestroy();
        }

        /// <summary>
        /// Add bookmark event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnConfirm(object sender, EventArgs args)
        {
            // A local copy is taken so that the null check and the call use the same instance.
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }
            // Input stays locked and the wait panel stays visible until BookmarkResponse swaps the
            // panels again.
            m_messageBookmark.Enabled = false;
            m_addBookmarkButtonContent.Visibility = ViewStates.Gone;
            m_addBookmarkPleaseWaitContent.Visibility = ViewStates.Visible;
            // The continuation reads t.Result off the UI thread, which is why BookmarkResponse
            // marshals all of its view changes through ExecuteOnUIThread.
            viewModel.AddBookmark(m_timeUtc, m_messageBookmark.Text)
                .ContinueWith(t => BookmarkResponse(t.Result));
        }

        /// <summary>
        /// OnNavigateBack event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnNavigateBack(object sender, EventArgs args)
        {
            // Shared by the cancel, OK and close buttons.
            ViewModel.NavigateBack();
        }

        /// <summary>
        /// Look at the result to see if  everything is good
        /// </summary>
        void BookmarkResponse(RestApiCommandResult<EmptyCommandResult> addBookmarkResponse)
        {
            // On success the dialog closes, and the wait panel is left as it is.
            if (addBookmarkResponse.Succeeded)
            {
                ExecuteOnUIThread(() =>
                {
                    ViewModel?.NavigateBack();
                });
                return;
            }
            // On failure the wait panel is replaced by the error panel. The null checks cover
            // views already released by Dispose before the UI thread runs this.
            ExecuteOnUIThread(() =>
            {
                if (m_addBookmarkPleaseWaitContent != null)
                {
                    m_addBookmarkPleaseWaitContent.Visibility = ViewStates.Gone;
                }
                if (m_addBookmarkErrorContent != null)
                {
                    m_addBookmarkErrorContent.Visibility = ViewStates.Visible;
                }
            });
        }

        /// <summary>
        /// Set bindings for view model
        /// </summary>
        /// <param name="tileViewModel">Tile view model</param>
        void SetBindings(CameraTileViewModel tileViewModel)
        {
            // The wrapper receives the activity and the tile; the frame data below is read through
            // it.
            ViewModel = new AddBookmarkViewModelWrapper(this, tileViewModel);
            // The raw timestamp is kept in UTC for the request. dateTime adds UtcOffset in minutes
            // and is used for display only, so 12:00 UTC with an offset of 120 shows as 14:00.
            m_timeUtc = ViewModel.CameraTileFrame.Timestamp;
            var dateTime = ViewModel.CameraTileFrame.Timestamp.AddMinutes(ViewModel.CameraTileFrame.UtcOffset);
            m_confirmButton = FindViewById<Button>(Resource.Id.AddBookmarkConfirmButton);
            m_confirmButton.Click += OnConfirm;
            m_cancelButton = FindViewById<Button>(Resource.Id.AddBookmarkCancelButton);
            m_cancelButton.Click += OnNavigateBack;
            m_okButton = FindViewById<Button>(Resource.Id.AddBookmarkOKButton);
            m_okButton.Click += OnNavigateBack;
            m_closeButton = FindViewById<Button>(Resource.Id.AddBookmarkCloseButton);
            m_closeButton.Click += OnNavigateBack;
            m_textTime = FindViewById<TextView>(Resource.Id.AddBookmarkTimeText);
            m_textDate = FindViewById<TextView>(Resource.Id.AddBookmarkDateText);
            m_messageBookmark = FindViewById<EditText>(Resource.Id.AddBookmarkInput);
            m_addBookmarkButtonContent = FindViewById<LinearLayout>(Resource.Id.AddBookmarkButtonContent);
            m_addBookmarkErrorContent = FindViewById<LinearLayout>(Resource.Id.AddBookmarkErrorContent);
            m_addBookmarkPleaseWaitContent = FindViewById<LinearLayout>(Resource.Id.AddBookmarkPleaseWaitContent);
            // Only the button panel is left visible when the dialog opens.
            m_addBookmarkPleaseWaitContent.Visibility = ViewStates.Gone;
            m_addBookmarkErrorContent.Visibility = ViewStates.Gone;
            // The time line reads as the long time, a space, and then the frame's time zone
            // abbreviation.
            m_textTime.Text = DateTimeFormat.ToLongTime(dateTime);
            m_textTime.Text += " ";
            m_textTime.Text += ViewModel.CameraTileFrame.TimeZoneAbbreviation;
            m_textDate.Text = DateTimeFormat.ToShortDate(dateTime);
        }
    }
}
