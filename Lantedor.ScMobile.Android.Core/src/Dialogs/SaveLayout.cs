/*
 * Dialog activity for naming and saving the current tile layout. Its parameters arrive through the
 * object relay: the intent carries only the relay key. OnConfirm disables the input and checks
 * whether the title is already taken. If it is, it asks before overwriting, then saves through the
 * view model wrapper. A successful save closes the dialog. A failed save shows a toast and
 * re-enables the input. A hidden spinner of existing layout titles can copy a title into the input
 * box.
 */
#region Using Directives

using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Android.Core.Activities;
using Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser;
using Lantedor.ScMobile.Android.Core.ViewModels.SavedLayouts;

#endregion

namespace Lantedor.ScMobile.Android.Core.Dialogs
{
    /// <summary>
    /// Listing ScreenSize and Orientation in ConfigurationChanges keeps Android from recreating the
    /// activity on rotation, so OnCreate does not run again and the relayed parameters are not
    /// needed a second time.
    /// </summary>
    [Activity(Theme = "@style/Lantedor.Styles.Dialog", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.StateVisible)]
    public class SaveLayout : BaseDialog
    {
        #region Fields

        private Spinner m_listOfLayoutsSpinner;
        private LinearLayout m_rootView;
        private Button m_confirmButton;
        private Button m_cancelButton;
        private EditText m_inputBox;
        /// <summary>
        /// Used only to supply the spinner's list of existing layout titles.
        /// </summary>
        private SavedLayoutsBrowserViewModel m_viewModelSavedLayoutsBrowser;

        #endregion

        #region Properties

        public SaveLayoutDialogViewModelWrapper ViewModel { get; private set; }

        private ILogger Logger
        {
            // Resolved from the container on each access rather than cached.
            get { return DependencyResolver.Container.Resolve<ILogger>(); }
        }

        #endregion

        #region Public methods

        protected override void Dispose(bool disposing)
        {
            // m_disposed comes from BaseDialog. Click and selection handlers are detached before
            // each view is disposed, so the views no longer reference this activity's methods.
            // base.Dispose runs last, whether or not this block ran.
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_rootView?.Dispose();
                    m_rootView = null;
                    
                    var confirmButton = m_confirmButton;
                    if (confirmButton != null)
                    {
                        confirmButton.Click -= OnConfirm;
                        confirmButton.Dispose();
                    }
                    m_confirmButton = null;

                    var cancelButton = m_cancelButton;
                    if (cancelButton != null)
                    {
                        cancelButton.Click -= OnNavigateBack;
                        cancelButton.Dispose();
                    }
                    m_cancelButton = null;

                    m_inputBox?.Dispose();
                    m_inputBox = null;

                    if (m_listOfLayoutsSpinner != null)
                    {
                        m_listOfLayoutsSpinner.OnItemSelectedListener = null;
                        m_listOfLayoutsSpinner.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.save_layout_dialog);

            SaveLayoutDialogIntentParameters parameters = null;

            var relayedObjectKey = Intent.GetStringExtra(IntentParameterType.RelayedObjectKey.ToExtraString());
            // A missing key, or a key with nothing stored under it, leaves parameters null, and
            // the activity then fails with an exception.
            if (!string.IsNullOrEmpty(relayedObjectKey))
            {
                parameters = DependencyResolver.Container.Resolve<IObjectRelay>().Retrieve<SaveLayoutDialogIntentParameters>(relayedObjectKey);
            }

            if (parameters == null)
            {
                throw new Exception(string.Format("Failed to parse intent \"{0}\"",
                                                  IntentParameterType.RelayedObjectKey.ToExtraString()));
            }

            ViewModel = new SaveLayoutDialogViewModelWrapper(this, parameters.TileState, parameters.LayoutSelector);

            // The browser view model must be initialized before SetBindings, because the spinner
            // adapter is built from its TextItemsList.
            m_viewModelSavedLayoutsBrowser = new SavedLayoutsBrowserViewModel();
            m_viewModelSavedLayoutsBrowser.Initialize(parameters.LayoutSelector, this);

            SetBindings();

            m_rootView = FindViewById<LinearLayout>(Resource.Id.SaveLayoutRootLayout);
            // The dialog is 95% of the screen's shorter side. On a 1080x1920 screen that is 1080 *
            // 95 / 100 = 1026 pixels wide, and its height wraps its content.
            var deviceScreenMinPixelSize = Math.Min(Resources.DisplayMetrics.WidthPixels,
                                                    Resources.DisplayMetrics.HeightPixels);
            int rootViewWidth = deviceScreenMinPixelSize * 95 / 100;
            m_rootView.LayoutParameters = new FrameLayout.LayoutParams(rootViewWidth,
                                                                       ViewGroup.LayoutParams.WrapContent);
        }

        protected override void OnDestroy()
        {
            // ViewModel is cleared before disposal. A late OnConfirm then finds it null and shows
            // the failure toast instead of touching a disposed wrapper.
            var viewModel = ViewModel;
            ViewModel = null;
            viewModel?.Dispose();

            base.OnDestroy();
        }

        #endregion

        #region Non-public methods

        private void OnConfirm(object sender, EventArgs args)
        {
            if (ViewModel == null)
            {
                Toast.MakeText(this, string.Format(Resources.GetString(Resource.String.LayoutCouldNotBeSaved), m_inputBox.Text),
                    ToastLength.Long).Show();
                Logger.TraceWarning("View model is null, could not confirm the save of the layout.");
                return;
            }

            // Input and confirm stay disabled while the save is in progress. Every path that does
            // not close the dialog re-enables them.
            SetDialogEnabledState(false);

            // The name is trimmed, so the title check and the save both use the same value.
            string layoutName = m_inputBox.Text.Trim();

            if (ViewModel.SavedTileLayoutTitleExists(layoutName))
            {
                AskConfirmation(layoutName, delegate (bool accepted)
                {
                    if (accepted)
                    {
                        ExecuteSaveCommand(layoutName);
                    }
                    else
                    {
                        SetDialogEnabledState(true);
                    }
                });
            }
            else
            {
                ExecuteSaveCommand(layoutName);
            }
        }

        private void OnInputTextChanged(object sender, global::Android.Text.TextChangedEventArgs eventArgs)
        {
            // Confirm is enabled only when the text has at least one non-whitespace character.
            m_confirmButton.Enabled = InputBoxContainsText();

            // Prevent line breaks
            EditText editText = (EditText)sender;

            if (editText.Text.Contains("\n"))
            {
                // Replacing Text raises TextChanged again. That second pass finds no newline and
                // stops, and the cursor is moved to the end.
                editText.Text = editText.Text.Replace("\n", " ");
                editText.SetSelection(editText.Text.Length);
            }
        }

        private void OnNavigateBack(object sender, EventArgs args)
        {
            ViewModel.NavigateBack();
        }

        /// <summary>
        /// Opens an alert dialog asking the user if he is sure he wants to override an existing layout.
        /// </summary>
        /// <param name="layoutName">The name of the layout that is being overriden.</param>
        /// <param name="acceptOverwrite">This action will be hooked to each of the two button events.
        /// A boolean will be passed to the action indicating if the user accepted to
        /// override the saved layout (true) or if the request was canceled (false).
        /// </param>
        private void AskConfirmation(string layoutName, Action<bool> acceptOverwrite)
        {
            var message = string.Format(Resources.GetString(Resource.String.LayoutExistsWithSameName), layoutName);
            // The alert uses the navigation provider's current context. It cannot be cancelled, so
            // the user must press one of the two buttons and the callback always runs.
            new AlertDialog.Builder(ViewModel.NavigationProvider.CurrentContext)
                           .SetMessage(message)
                           .SetCancelable(false)
                           .SetPositiveButton(Resource.String.LabelYesButton,
                                              delegate (object o, DialogClickEventArgs eventArgs)
                                              {
                                                  acceptOverwrite.Invoke(true);
                                              })
                           .SetNegativeButton(Resource.String.ButtonCancel,
                                              delegate (object o, DialogClickEventArgs eventArgs)
                                              {
                                                  acceptOverwrite.Invoke(false);
                                              })
                           .Create()
                           .Show();
        }

        private void ExecuteSaveCommand(string layoutName)
        {
            // On failure, TryDeleteSavedLayout is called with the name the result reports, while
            // the toast shows the name the user typed.
            var result = ViewModel.SaveCurrentLayout(layoutName);
            if (result.SaveLayoutSuccessful)
            {
                ViewModel.NavigateBack();
            }
            else
            {
                ViewModel.TryDeleteSavedLayout(result.LayoutName);
                Toast.MakeText(this, string.Format(Resources.GetString(Resource.String.LayoutCouldNotBeSaved), layoutName),
                               ToastLength.Long).Show();
                SetDialogEnabledState(true);
            }
        }

        private bool InputBoxContainsText()
        {
            // Whitespace-only text counts as empty.
            return m_inputBox.Text.Length > 0 && !string.IsNullOrWhiteSpace(m_inputBox.Text);
        }

        private void SetBindings()
        {
            m_confirmButton = FindViewById<Button>(Resource.Id.SaveLayoutConfirmButton);
            // Confirm starts disabled and is enabled by OnInputTextChanged once real text is
            // typed.
            m_confirmButton.Enabled = false;
            m_confirmButton.Click += OnConfirm;

            m_cancelButton = FindViewById<Button>(Resource.Id.SaveLayoutCancelButton);
            m_cancelButton.Click += OnNavigateBack;

            m_inputBox = FindViewById<EditText>(Resource.Id.SaveLayoutInput);
            m_inputBox.TextChanged += OnInputTextChanged;

            m_listOfLayoutsSpinner = FindViewById<Spinner>(Resource.Id.ListOfLayoutsSpinner);
            m_listOfLayoutsSpinner.Adapter = new SavedLayoutsSpinnerAdapter(this, global::Android.Resource.Layout.SimpleSpinnerItem, m_viewModelSavedLayoutsBrowser.TextItemsList);
            m_listOfLayoutsSpinner.ItemSelected += SpinnerSelectedHandler;
            // The spinner is hidden but stays wired, so its selection handler can still fire.
            m_listOfLayoutsSpinner.Visibility = ViewStates.Invisible;
        }

        private void SetDialogEnabledState(bool enabled)
        {
            m_inputBox.Enabled = enabled;
            m_confirmButton.Enabled = enabled;
        }

        /// <summary>
        /// A non-empty entry is copied into the input box, which raises OnInputTextChanged and
        /// enables confirm. The spinner then returns to position 0, so picking the same entry again
        /// still fires ItemSelected.
        /// </summary>
        private void SpinnerSelectedHandler(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var value = m_listOfLayoutsSpinner.GetItemAtPosition(e.Position).ToString();

            if(!string.IsNullOrEmpty(value))
            {
                m_inputBox.Text = value;
                m_listOfLayoutsSpinner.SetSelection(0);
            }
        }

        #endregion
    }
}
