/*
 * Runs a dialog-styled activity that renames a saved tile layout. OnCreate gets its parameters
 * from the object relay using a key carried in the intent, builds the view model wrapper from
 * them, binds the controls and sizes the dialog. Confirming trims the typed name and asks before
 * overwriting when a saved layout already has that title. It then calls the view model's rename
 * and closes on success. While the overwrite prompt or the rename is pending, the input and
 * confirm button are disabled, and they are enabled again on cancel or failure.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Text;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Android.Core;
using Lantedor.ScMobile.Android.Core.Activities;
using Lantedor.ScMobile.Android.Core.ViewModels.SavedLayouts;
using Lantedor.ScMobile.Core;
using System;

namespace Lantedor.ScMobile.Android.Core.Dialogs
{
    /// <summary>
    /// Declaring orientation and screen size changes keeps the activity alive on rotation instead
    /// of recreating it, and StateVisible opens the soft keyboard with the dialog.
    /// </summary>
    [Activity(Theme = "@style/Lantedor.Styles.Dialog",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        WindowSoftInputMode = SoftInput.StateVisible)]
    public class RenameLayout : BaseDialog
    {
        private Button m_cancelButton;
        private Button m_confirmButton;
        private EditText m_inputBox;
        private LinearLayout m_rootView;

        private ILogger Logger
        {
            get { return DependencyResolver.Container.Resolve<ILogger>(); }
        }

        public RenameLayoutDialogViewModelWrapper ViewModel { get; private set; }

        /// <summary>
        /// The click handlers are removed before each button is disposed so the widgets stop
        /// referencing this activity. The m_disposed guard from the base makes repeated calls skip
        /// the cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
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

                    m_inputBox?.Dispose();
                    m_inputBox = null;
                }
            }

            base.Dispose(disposing);
        }

        protected override void OnCreate(global::Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.rename_layout_dialog);

            RenameLayoutDialogIntentParameters parameters = null;

            var parametersKey = Intent.GetStringExtra(IntentParameterType.RelayedObjectKey.ToExtraString());
            if (!String.IsNullOrEmpty(parametersKey))
            {
                var objectRelay = DependencyResolver.Container.Resolve<IObjectRelay>();
                parameters = objectRelay.Retrieve<RenameLayoutDialogIntentParameters>(parametersKey);
            }

            // A missing or empty extra, or a key the relay returns nothing for, leaves the dialog
            // with nothing to rename, so creation fails with an exception.
            if (parameters == null)
            {
                throw new Exception($"Failed to parse intent \"{IntentParameterType.RelayedObjectKey.ToExtraString()}\"");
            }

            ViewModel = new RenameLayoutDialogViewModelWrapper(this, parameters.SavedTileLayout, parameters.LayoutSelector);
            SetBindings(parameters.SavedTileLayout);

            m_rootView = FindViewById<LinearLayout>(Resource.Id.RenameLayoutRootLayout);
            // The smaller screen side makes the width the same in either orientation; on a 1080 x
            // 1920 display it is 1080 * 95 / 100 = 1026 pixels. Multiplying before dividing
            // matters because 95 / 100 alone is 0 in integer arithmetic.
            var minDim = Math.Min(this.Resources.DisplayMetrics.WidthPixels, this.Resources.DisplayMetrics.HeightPixels);
            var dialogWidth = minDim * 95 / 100;

            m_rootView.LayoutParameters = new FrameLayout.LayoutParams(dialogWidth, ViewGroup.LayoutParams.WrapContent);
        }

        protected override void OnDestroy()
        {
            // ViewModel is cleared before Dispose so that handlers running afterwards see null
            // rather than a disposed wrapper.
            var viewModel = ViewModel;
            ViewModel = null;
            viewModel?.Dispose();

            base.OnDestroy();
        }

        private void OnConfirm(object sender, EventArgs args)
        {
            // After OnDestroy the view model is gone, so the rename is reported as failed using
            // the typed text, and a warning is logged.
            if (ViewModel == null)
            {
                global::Android.Widget.Toast.MakeText(this, string.Format(this.Resources.GetString(Resource.String.LayoutCouldNotBeSaved), m_inputBox.Text), global::Android.Widget.ToastLength.Long).Show();
                Logger.TraceWarning("View model is null, could not confirm the rename of the layout.");
                return;
            }

            // Disabling here blocks a second tap while the prompt or rename is in progress; each
            // path below that keeps the dialog open turns the controls back on.
            SetDialogEnabledState(false);

            // Trimming means that "  Lobby " is both checked and saved as "Lobby".
            var layoutName = m_inputBox.Text.Trim();
            if (ViewModel.SavedTileLayoutTitleExists(layoutName))
            {
                AskConfirmation(layoutName, (accepted) =>
                {
                    if (accepted)
                    {
                        ExecuteRenameCommand(layoutName);
                    }
                    else
                    {
                        SetDialogEnabledState(true);
                    }
                });
            }
            else
            {
                ExecuteRenameCommand(layoutName);
            }
        }

        private void OnInputTextChanged(object sender, TextChangedEventArgs eventArgs)
        {
            // Only the confirm button follows the text; an all-whitespace entry such as "   "
            // keeps it disabled while the input stays editable.
            m_confirmButton.Enabled = InputBoxContainsText();
        }

        private void OnNavigateBack(object sender, EventArgs args)
        {
            ViewModel.NavigateBack();
        }

        private void AskConfirmation(string layoutName, Action<bool> acceptOverwrite)
        {
            string msg = string.Format(this.Resources.GetString(Resource.String.LayoutExistsWithSameName), layoutName);

            // Because the prompt is not cancelable, the back key cannot dismiss it, and
            // acceptOverwrite gets its answer from one of the two buttons.
            new AlertDialog.Builder(ViewModel.NavigationProvider.CurrentContext)
                .SetMessage(msg)
                .SetCancelable(false)
                .SetPositiveButton(Resource.String.LabelYesButton, (o, eventArgs) => acceptOverwrite(true))
                .SetNegativeButton(Resource.String.ButtonCancel, (o, eventArgs) => acceptOverwrite(false))
                .Create()
                .Show();
        }

        /// <summary>
        /// The rename runs synchronously. On failure the toast names the attempted title and the
        /// dialog is enabled again for another try.
        /// </summary>
        private void ExecuteRenameCommand(string newLayoutName)
        {
            var result = ViewModel.RenameLayout(newLayoutName);

            if (result.RenameLayoutSuccessful)
            {
                ViewModel.NavigateBack();
            }
            else
            {
                global::Android.Widget.Toast.MakeText(this, string.Format(this.Resources.GetString(Resource.String.LayoutCouldNotBeSaved), newLayoutName), global::Android.Widget.ToastLength.Long).Show();
                SetDialogEnabledState(true);
            }
        }

        private bool InputBoxContainsText()
        {
            // True only when the text has at least one non-whitespace character: "a " gives true,
            // while "" and "  " give false.
            return m_inputBox.Text.Length > 0 && !string.IsNullOrWhiteSpace(m_inputBox.Text);
        }

        private void SetBindings(SavedTileLayoutModel layout)
        {
            m_confirmButton = FindViewById<Button>(Resource.Id.RenameLayoutConfirmButton);
            m_confirmButton.Enabled = false; // Disabled if empty
            m_confirmButton.Click += OnConfirm;

            m_cancelButton = FindViewById<Button>(Resource.Id.RenameLayoutCancelButton);
            m_cancelButton.Click += OnNavigateBack;

            m_inputBox = FindViewById<EditText>(Resource.Id.RenameLayoutInput);
            // The current title is filled in and the cursor moved to its end before TextChanged is
            // subscribed, so this initial assignment does not run OnInputTextChanged.
            m_inputBox.Text = layout.Title;
            m_inputBox.SetSelection(m_inputBox.Text.Length);
            m_inputBox.TextChanged += OnInputTextChanged;

            // This turns both controls on when the existing title has non-whitespace text,
            // overriding the disabled start set above.
            SetDialogEnabledState(InputBoxContainsText());
        }

        private void SetDialogEnabledState(bool enabled)
        {
            m_inputBox.Enabled = enabled;
            m_confirmButton.Enabled = enabled;
        }
    }
}
