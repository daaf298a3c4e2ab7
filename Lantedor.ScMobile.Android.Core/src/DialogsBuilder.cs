namespace Lantedor.ScMobile.Android.Core
{
    using System;

    using global::Android.App;
    using global::Android.Content;

    using Lantedor.ScMobile;

    using Math = System.Math;

    /// <summary>
    ///     Android implementation of IDialogsBuilder
    /// </summary>
    public class DialogsBuilder : IDialogsBuilder
    {
        private readonly Context m_ctx;

        /// <summary>
        ///     Creates a new instance of a <see cref="DialogsBuilder" />
        /// </summary>
        /// <param name="activityContext">Context of the activity, which is using this dialogs buider.</param>
        public DialogsBuilder(Context activityContext)
        {
            this.m_ctx = activityContext;
        }

        public IDialog BuildProgressRetrievingEntityProperties(Action cancellationHandler)
        {
            var dialog = new ProgressDialog(this.m_ctx);
            // Back key and outside taps cannot dismiss the dialog, so the Cancel button is the
            // user's only way out and always reaches the cancellation handler.
            dialog.SetCancelable(false);
            dialog.SetTitle(Resource.String.LabelPleaseWait);
            dialog.SetMessage(this.m_ctx.GetString(Resource.String.LabelRetrievingEntityProperties));
            dialog.SetButton(this.m_ctx.GetString(Resource.String.ButtonCancel), delegate
            {
                // A null handler is allowed; the button then only closes the dialog.
                if (cancellationHandler != null)
                {
                    cancellationHandler();
                }
            });

            // Shared code sees only IDialog, so it never touches Android dialog types.
            return new DialogWrapper { WrappedDialog = dialog };
        }

        /// <summary>
        /// Android specific wrapper for the proprietary Android dialogs.
        /// </summary>
        private class DialogWrapper : IDialog
        {
            /// <summary>
            ///     Gets or sets the wrapped android dialog.
            /// </summary>
            public Dialog WrappedDialog { get; set; }

            /// <summary>
            /// Cancels this dialog.
            /// </summary>
            public void Cancel()
            {
                // Does nothing when no dialog is wrapped. A programmatic cancel does not click the
                // Cancel button, so the cancellation handler does not run.
                if (this.WrappedDialog != null)
                {
                    this.WrappedDialog.Cancel();
                }
            }

            /// <summary>
            /// Displays this dialog if it is not already displayed.
            /// </summary>
            public void Show()
            {
                if (this.WrappedDialog != null)
                {
                    this.WrappedDialog.Show();
                }
            }
        }
    }
}
