namespace Lantedor.ScMobile.Android.Core.Activities
{
    using System;
    using System.Collections.Generic;
    using global::Android.Content;

    /// <summary>
    /// The navigation half of <see cref="BaseDialog"/>: the same navigation as BaseActivity, from a
    /// dialog-themed activity.
    /// </summary>
    public abstract partial class BaseDialog
    {
        private IDialogsBuilder m_dialogsBuilder;

        /// <summary>
        /// Built on first use and then reused for the life of this dialog.
        /// </summary>
        public IDialogsBuilder DialogsBuilder => m_dialogsBuilder ?? (m_dialogsBuilder = new DialogsBuilder(this));

        public void NavigateToActivity(Type activityType, bool finishCurrentActivity)
        {
            // Passes an empty parameter list, so the target gets no extras.
            NavigateToActivity(activityType, new List<IntentParameter>(), finishCurrentActivity);
        }

        public void NavigateToActivity(Type activityType, IList<IntentParameter> parameters, bool finishCurrentActivity = false)
        {
            var intent = new Intent(this, activityType);
            if (finishCurrentActivity)
            {
                // Clear the activities above the target in the back stack.
                intent.SetFlags(ActivityFlags.ClearTop);
            }

            // A null parameter list is treated as empty.
            foreach (var param in parameters ?? new List<IntentParameter>())
            {
                intent.PutExtra(param.Type.ToExtraString(), param.Value);
            }

            StartActivity(intent);
            // The dialog finishes only after the target was started; with ClearTop set, the
            // activities above the target are dropped too.
            if (finishCurrentActivity)
            {
                Finish();
            }
        }

        public void StartActivityForResult(Type activityType, IEnumerable<IntentParameter> parameters, ContextualActivityRequestCode requestCode)
        {
            if (activityType == null)
            {
                throw new ArgumentNullException(nameof(activityType));
            }

            var intent = new Intent(this, activityType);
            // A null parameter sequence adds no extras.
            foreach (var param in parameters ?? new IntentParameter[0])
            {
                intent.PutExtra(param.Type.ToExtraString(), param.Value);
            }

            // The enum value becomes the Android request code, and OnActivityResult receives that
            // same int back.
            StartActivityForResult(intent, (int)requestCode);
        }
    }
}
