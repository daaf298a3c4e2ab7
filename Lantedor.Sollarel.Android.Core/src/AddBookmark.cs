/*
 * Shows a dialog that adds a bookmark to a camera tile's frame. OnCreate fetches the
 * CameraTileViewModel from IObjectRelay by the key passed in the intent. It builds the
 * AddBookmarkViewModelWrapper in SetBindings and sizes the dialog to the screen. Confirming sends
 * the frame's UTC timestamp and the typed message through AddBookmark. BookmarkResponse then
 * closes the dialog on success or shows the error panel otherwise. Dispose(bool) unhooks click
 * handlers and releases the cached views.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile;

namespace Lantedor.Sollarel.Android.Core
{
	/// <summary>
	/// ScreenSize keeps the activity alive across screen-size changes instead of recreating it, and
	/// AdjustResize resizes the window when the soft keyboard opens.
	/// </summary>
	[Activity(Theme = "@style/Lantedor.Styles.Dialog",
							ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize,
							WindowSoftInputMode = SoftInput.AdjustResize,
							Exported = false)]
	public class AddBookmark : BaseDialog
	{
		private LinearLayout m_addBookmarkButtonContent;
		private LinearLayout m_addBookmarkErrorContent;
		private LinearLayout m_addBookmarkPleaseWaitContent;
		/// <summary>
		/// Width in pixels applied to the root layout: 95 percent of the display's shorter
		/// dimension.
		/// </summary>
		private int m_calculatedDialogWidth;
		private Button m_cancelButton;
		private Button m_closeButton;
		private Button m_confirmButton;
		private EditText m_messageBookmark;
		private Button m_okButton;
		private LinearLayout m_rootView;
		private TextView m_textDate;
		private TextView m_textTime;
		/// <summary>
		/// Sent to AddBookmark unchanged; only the displayed text is shifted by the frame's UTC
		/// offset.
		/// </summary>
		private DateTime m_timeUtc;

		public AddBookmarkViewModelWrapper ViewModel { get; private set; }

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.add_bookmark_dialog);
			Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.CameraTileViewModel cameraTileViewModel = null;

			var boxIndex = Intent.GetStringExtra(ExtensionIntentParameterType.ToExtraString(IntentParameterType.RelayedObjectKey));

			if (!string.IsNullOrEmpty(boxIndex))
			{
				cameraTileViewModel = DependencyResolver
					.Container
					.Resolve<IObjectRelay>()
					.Retrieve<Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.CameraTileViewModel>(boxIndex);
			}

			// A missing or empty key, or a key the relay resolves to null, ends here with an
			// exception, since every later step needs the tile view model.
			if (cameraTileViewModel == null)
			{
				throw new Exception(string.Format("Failed to parse intent \"{0}\"",
					ExtensionIntentParameterType.ToExtraString(IntentParameterType.RelayedObjectKey)));
			}

			SetBindings(cameraTileViewModel);

			// calculating the dialog width to set
			m_rootView = FindViewById<LinearLayout>(Resource.Id.AddBookmarkRootLayout);
			// Math.Min picks the shorter edge and the multiply comes before the divide, so a 1080
			// by 2400 display gives 1080 * 95 / 100 = 1026 pixels.
			var longEdge = Math.Min(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels);
			m_calculatedDialogWidth = longEdge * 95 / 100;

			m_rootView.LayoutParameters = new FrameLayout.LayoutParams(m_calculatedDialogWidth,
				ViewGroup.LayoutParams.WrapContent);

		}

		protected override void OnDestroy()
		{
			// Dispose the view model
			var vm = ViewModel;
			ViewModel = null;
			vm?.Dispose();

			//Calling base OnDestroy DO NOT dispose the views  
			base.OnDestroy();
		}

		protected override void Dispose(bool disposing)
		{
			// m_disposed comes from the base class; the guard makes a repeated call skip the
			// release work while still reaching base.Dispose.
			if (!m_disposed)
			{
				if (disposing)
				{
					m_addBookmarkPleaseWaitContent?.Dispose();
					m_addBookmarkPleaseWaitContent = null;

					m_addBookmarkErrorContent?.Dispose();
					m_addBookmarkErrorContent = null;

					m_addBookmarkButtonContent?.Dispose();
					m_addBookmarkButtonContent = null;

					// Each click handler added in SetBindings is removed before its button is
					// disposed.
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

					m_rootView?.Dispose();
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

					m_textTime?.Dispose();
					m_textTime = null;

					m_textDate?.Dispose();
					m_textDate = null;

					m_messageBookmark?.Dispose();
					m_messageBookmark = null;

				}
			}

			base.Dispose(disposing);
		}

		private void OnConfirm(object sender, EventArgs args)
		{
			var viewModel = ViewModel;
			// ViewModel is null after OnDestroy, so a late click does nothing.
			if (viewModel != null)
			{
				m_messageBookmark.Enabled = false;
				m_addBookmarkButtonContent.Visibility = ViewStates.Gone;
				m_addBookmarkPleaseWaitContent.Visibility = ViewStates.Visible;
				// ContinueWith is given no scheduler, so BookmarkResponse may run off the UI
				// thread; it therefore posts every view change through ExecuteOnUIThread.
				viewModel.AddBookmark(m_timeUtc, m_messageBookmark.Text).ContinueWith(BookmarkResponse);
			}
		}

		private void OnNavigateBack(object sender, EventArgs args)
		{
			ViewModel.NavigateBack();
		}
		private void BookmarkResponse(System.Threading.Tasks.Task<Lantedor.Mobile.Core.RestApi.RestApiCommandResult<Lantedor.ScMobile.Core.RestCommands.EmptyCommandResult>> taskAddBookmarkResponse)
		{
			// A completed, succeeded result closes the dialog. A completed result that did not
			// succeed logs its Error. A canceled or faulted task logs the exception only when
			// faulted. Both failure paths hide the wait panel and show the error panel.
			if (!taskAddBookmarkResponse.IsCanceled && !taskAddBookmarkResponse.IsFaulted)
			{
				var checkForAutoLogoutResponse = taskAddBookmarkResponse.Result;
				if (checkForAutoLogoutResponse.Succeeded)
				{
					ExecuteOnUIThread(() =>
					{
						ViewModel?.NavigateBack();
					});
				}
				else
				{
					Logger.TraceError(checkForAutoLogoutResponse.Error);

					ExecuteOnUIThread(() =>
					{
						// Fields are copied to locals and checked because Dispose may have set
						// them to null before this lambda runs.
						var pleaseWaitContent = m_addBookmarkPleaseWaitContent;
						if (pleaseWaitContent != null)
							pleaseWaitContent.Visibility = ViewStates.Gone;
						var errorContent = m_addBookmarkErrorContent;
						if (errorContent != null)
							errorContent.Visibility = ViewStates.Visible;
					});
				}
			}
			else
			{
				if (taskAddBookmarkResponse.IsFaulted)
					Logger.TraceError(taskAddBookmarkResponse.Exception);

				ExecuteOnUIThread(() =>
				{
					var pleaseWaitContent = m_addBookmarkPleaseWaitContent;
					if (pleaseWaitContent != null)
						pleaseWaitContent.Visibility = ViewStates.Gone;
					var errorContent = m_addBookmarkErrorContent;
					if (errorContent != null)
						errorContent.Visibility = ViewStates.Visible;
				});
			}
		}

		private void SetBindings(Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.CameraTileViewModel tileViewModel)
		{
			ViewModel = new AddBookmarkViewModelWrapper(this, tileViewModel);

			this.m_timeUtc= ViewModel.CameraTileFrame.Timestamp;
			// UtcOffset is added as minutes: 14:00 UTC with an offset of -300 displays as 09:00.
			var time = ViewModel.CameraTileFrame.Timestamp.AddMinutes(ViewModel.CameraTileFrame.UtcOffset);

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

			// Only the wait and error panels start hidden; the button panel keeps its layout
			// visibility until OnConfirm hides it.
			m_addBookmarkPleaseWaitContent.Visibility = ViewStates.Gone;
			m_addBookmarkErrorContent.Visibility = ViewStates.Gone;

			m_textTime.Text = time.ToLongTime();
			m_textTime.Text += ' ';
			m_textTime.Text += ViewModel.CameraTileFrame.TimeZoneAbbreviation;

			m_textDate.Text = time.ToShortDate();
		}
	}
}
