using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Implementation of <see cref="IDialogsBuilder" />.
    /// </summary>
    public class DialogsBuilder : IDialogsBuilder
    {
        /// <summary>
        /// The context provided at build time.
        /// </summary>
        private readonly Context m_ctx;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogsBuilder" /> class.
        /// </summary>
        /// <param name="activityContext">The activity context.</param>
        public DialogsBuilder(Context activityContext)
        {
            // An activity context is needed because the dialogs built here must be attached to a
            // window.
            m_ctx = activityContext;
        }

        /// <summary>
        /// Builds the confirmation delete favorite for inexistant entity.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="okHandler">The ok handler.</param>
        /// <param name="cancelHandler">The cancel handler.</param>
        /// <returns>
        /// The dialog.
        /// </returns>
        public IDialog BuildConfirmationDeleteFavoriteForInexistantEntity(string entityName, Action okHandler, Action cancelHandler)
        {
            // The entity name is placed into the localized title format; null handlers are allowed
            // and the button then simply closes the dialog.
            var dialog = MessageBox.Create(m_ctx, Resource.String.MessageDeleteFavoriteConfirmation,
                                                           string.Format(CultureInfo.InvariantCulture, m_ctx.GetString(Resource.String.LabelEntityDeletedTitle), entityName),
                                                           Resource.Drawable.warning,
                                                           Resource.String.LabelYesButton, (sender, args) => { okHandler?.Invoke(); },
                                                           Resource.String.LabelNoButton, (sender, args) => { cancelHandler?.Invoke(); });

            return new DialogWrapper()
            {
                WrappedDialog = dialog
            };
        }

        /// <summary>
        /// Builds the operation failed error dialog.
        /// </summary>
        /// <param name="ex">The exception that occurred.</param>
        /// <returns></returns>
        public IDialog BuildOperationFailedErrorDialog(Exception ex)
        {
            // A null exception is reported as NotFound, so the message always has a failure reason
            // to describe.
            var error = ex != null ? ex.GetFailureReason() : RestCallFailureReason.NotFound;
            // The OK button has an empty handler, so it only closes the dialog.
            var dialog = MessageBox.Create(m_ctx, string.Format(CultureInfo.InvariantCulture,
                                                      m_ctx.GetString(Resource.String.MessageUnableToNavigateToFavorite), error.GetDescription()),
                                           Resource.String.MessageError,
                                           Resource.Drawable.error,
                                           Resource.String.LabelOkButton, (sender, args) => { });

            return new DialogWrapper()
            {
                WrappedDialog = dialog
            };
        }

        /// <summary>
        /// Builds the progress retrieving entity properties.
        /// </summary>
        /// <param name="cancellationHandler">The cancellation handler.</param>
        /// <returns>
        /// The dialog.
        /// </returns>
        public IDialog BuildProgressRetrievingEntityProperties(Action cancellationHandler)
        {
            // The dialog cannot be dismissed by back or outside taps; the Cancel button is the
            // only way out and runs the handler if one is given.
            var dialog = new ProgressDialog(m_ctx);
            dialog.SetCancelable(false);
            dialog.SetTitle(Resource.String.LabelPleaseWait);
            dialog.SetMessage(m_ctx.GetString(Resource.String.LabelRetrievingEntityProperties));
            dialog.SetButton(m_ctx.GetString(Resource.String.ButtonCancel), (sender, evArgs) => { cancellationHandler?.Invoke(); });
            return new DialogWrapper()
            {
                WrappedDialog = dialog
            };
        }

        /// <summary>
        /// Trivial dialog boxed that implements the <see cref="IDialog" />.
        /// </summary>
        private class DialogWrapper : IDialog
        {
            /// <summary>
            /// Gets or sets the wrapped dialog.
            /// </summary>
            /// <value>
            /// The wrapped dialog.
            /// </value>
            public Dialog WrappedDialog { get; set; }

            /// <summary>
            /// Cancels this instance.
            /// </summary>
            public void Cancel()
            {
                // Both methods do nothing when no dialog is wrapped.
                WrappedDialog?.Cancel();
            }

            /// <summary>
            /// Shows this instance.
            /// </summary>
            public void Show()
            {
                WrappedDialog?.Show();
            }
        }
    }
}
