using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Lantedor.Sollarel.Android.Core
{
    public class EntityFetcherDialog : AlertDialog
    {
        #region Event Handlers

        private EventHandler m_onCancelButtonClickHandler;
        private EventHandler m_onRetryButtonClickHandler;
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="AlertDialog" /> class with the specified theme.
        /// </summary>
        /// <param name="context">The context to use when creating the dialog.</param>
        public EntityFetcherDialog(Context context) : base(context, Resource.Style.Lantedor_Styles_Dialog)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityFetcherDialog" /> class with the specified theme and event handler.
        /// </summary>
        /// <param name="context">The context to use when creating the dialog.</param>
        /// <param name="handler">Event handler to use when the cancel button is clicked.</param>
        public EntityFetcherDialog(Context context, EventHandler handler) : base(context, Resource.Style.Lantedor_Styles_Dialog)
        {
            m_onCancelButtonClickHandler = handler;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityFetcherDialog" /> class with the specified theme and event handler.
        /// </summary>
        /// <param name="context">The context to use when creating the dialog.</param>
        /// <param name="retryHandler">Event handler to use when the retry button is clicked.</param>
        /// <param name="cancelHandler">Event handler to use when the cancel button is clicked.</param>
        public EntityFetcherDialog(Context context, EventHandler retryHandler, EventHandler cancelHandler) : base(context, Resource.Style.Lantedor_Styles_Dialog)
        {
            m_onRetryButtonClickHandler = retryHandler;
            m_onCancelButtonClickHandler = cancelHandler;
        }

        /// <summary>
        /// Handlers are dropped after base disposal so the dialog no longer keeps the caller's
        /// delegates alive.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            m_onRetryButtonClickHandler = null;
            m_onCancelButtonClickHandler = null;
        }

        /// <summary>
        /// Called when the dialog is starting.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            this.SetContentView(Resource.Layout.entityFetcherDialog);
            // Back and outside touches cannot close the dialog, so the buttons are the only way
            // out.
            this.SetCancelable(false);
            View cancelBtn = FindViewById(Resource.Id.EntityLoadCancel);
            View retryBtn = FindViewById(Resource.Id.EntityLoadRetry);
            // Retry is Invisible rather than Gone, so the layout keeps its space and the cancel
            // button does not move.
            retryBtn.Visibility = ViewStates.Invisible;
            if (m_onRetryButtonClickHandler != null)
            {
                retryBtn.Visibility = ViewStates.Visible;
                retryBtn.Click += m_onRetryButtonClickHandler;
                // If a retry handler is given, the dialog shows the load-failure text instead of
                // the progress text from the layout.
                FindViewById<TextView>(Resource.Id.ProgressMessageTextView).Text = Application.Context.GetString(Resource.String.MessageLoadEntityFailure);
            }
            if (m_onCancelButtonClickHandler != null)
            {
                // With no cancel handler, the cancel button does nothing, and since the dialog is
                // not cancelable, only code can close it.
                cancelBtn.Click += m_onCancelButtonClickHandler;
            }
        }
    }
}
