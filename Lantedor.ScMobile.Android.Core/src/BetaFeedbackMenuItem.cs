/*
 * Adds a menu entry, always enabled and visible, that opens a chooser for sending beta feedback by
 * email. Executing it first checks storage permission. When permission is allowed, a dialog asks
 * whether to attach engineering logs: Yes goes to the log-sending helper, No sends a plain email,
 * and Cancel does nothing. Without permission, the plain email is sent directly. Both paths put
 * the installed package's version name into the subject.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Content.PM;
    using global::Android.Views;

#pragma warning disable 162
    public class BetaFeedbackMenuItem : NavMenuItem
    {
        private const string AndroidBetaFeedbackRecipient = "beta-feedback@vendor.example";

        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

        public override bool Visible
        {
            get
            {
                return true;
            }
        }

        public BetaFeedbackMenuItem(INavigationProvider navProvider)
            : base(navProvider, (int)MenuItemIdentifiers.BetaFeedback, Resource.String.MenuBetaFeedback, 0, ShowAsAction.Never)
        {
        }

        /// <summary>
        /// Cancel gets an empty delegate, so the dialog just closes; the No answer is wired to the
        /// neutral button, not the negative one.
        /// </summary>
        public override void OnExecute()
        {
            if (EngineeringLogsUtils.CheckPermissionStorageAllow(NavigationProvider))
            {
                new AlertDialog.Builder(NavigationProvider.CurrentContext)
                    .SetMessage(Resource.String.BetaFeedbackAttachLogQuestion)
                    .SetPositiveButton(Resource.String.LabelYesButton, new System.EventHandler<DialogClickEventArgs>(FeedbackWithLogs))
                    .SetNegativeButton(Resource.String.ButtonCancel, delegate { })
                    .SetNeutralButton(Resource.String.LabelNoButton, new System.EventHandler<DialogClickEventArgs>(FeedbackNoLogsEvent))
                    .Show();
            }
            else
            {
                FeedbackNoLogs();
            }
        }

        /// <summary>
        /// Adapts the dialog click signature to FeedbackNoLogs, which OnExecute also calls with no
        /// event.
        /// </summary>
        private void FeedbackNoLogsEvent(object sender, DialogClickEventArgs e)
        {
            FeedbackNoLogs();
        }

        private void FeedbackNoLogs()
        {
            Context context = NavigationProvider.CurrentContext;
            PackageInfo pkgInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            // The {0} slot in the subject resource receives the VersionName read on the line
            // above.
            var emailSubject = string.Format(context.Resources.GetString(Resource.String.BetaFeedbackEmailSubject), pkgInfo.VersionName);

            // No attachments are added on this path; the recipient goes in as a one-element array
            // because ExtraEmail takes a string array.
            var intent = new Intent(Intent.ActionSendMultiple);
            intent.PutExtra(Intent.ExtraSubject, emailSubject);
            intent.PutExtra(Intent.ExtraEmail, new[] { AndroidBetaFeedbackRecipient });
            intent.SetType("text/plain");

            context.StartActivity(Intent.CreateChooser(intent, context.Resources.GetString(Resource.String.ChooserTitleBetaFeedback)));
        }

        private void FeedbackWithLogs(object sender, DialogClickEventArgs e)
        {
            Context context = NavigationProvider.CurrentContext;
            PackageInfo pkgInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            var emailSubject = string.Format(context.Resources.GetString(Resource.String.BetaFeedbackEmailSubject), pkgInfo.VersionName);

            // Delegates the send to EngineeringLogsUtils, with the same chooser title, subject and
            // recipient that FeedbackNoLogs uses.
            EngineeringLogsUtils.SendEngineeringLogs(NavigationProvider,
                context.Resources.GetString(Resource.String.ChooserTitleBetaFeedback),
                emailSubject,
                new[] { AndroidBetaFeedbackRecipient });
        }
    }
#pragma warning restore 162
}
