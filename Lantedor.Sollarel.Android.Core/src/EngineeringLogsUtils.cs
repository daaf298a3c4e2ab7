/*
 * Lets the user save or email engineering logs, relying on the logger registered in the dependency
 * container being the Android Logger type, which can copy log files to public storage. Saving
 * reports the folder of the first copied file in a toast, while sending turns the copied files
 * into content URIs and opens an app chooser for a multi-attachment email. Every failure path
 * shown, including a logger of another type, ends in a long error toast rather than an exception.
 */
namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using System.IO;
    using System.Linq;

    using global::Android.Content;
    using global::Android.Net;
    using global::Android.Support.V4.Content;
    using global::Android.Widget;

    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.IoC;

    public class EngineeringLogsUtils
    {
        public static void SaveEngineeringLogs(INavigationProvider navProvider)
        {
            // The as cast yields null when the resolved logger is of another type, which routes to
            // the error toast below.
            Lantedor.Mobile.Core.Android.Diagnostics.Logger logger = DependencyResolver.Container.Resolve<ILogger>() as Lantedor.Mobile.Core.Android.Diagnostics.Logger;
            if (logger != null)
            {
                try
                {
                    var pathsToEngLogs = logger.CopyLogsPublicStorage(navProvider.CurrentContext, true);
                    if (pathsToEngLogs.Any())
                    {
                        var toast = navProvider.CurrentContext.Resources.GetString(Resource.String.ToastSuccessSavingEngLogs);
                        // The success resource is a format string whose placeholder receives the
                        // directory of the first copied path.
                        Toast.MakeText(navProvider.CurrentContext, string.Format(toast, Path.GetDirectoryName(pathsToEngLogs.First())), ToastLength.Long).Show();
                    }
                    else
                    {
                        Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastSuccessNoEngLogs, ToastLength.Long).Show();
                    }
                }
                catch (Exception e)
                {
                    logger.TraceError(e);
                    Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastErrorSavingEngLogs, ToastLength.Long).Show();
                }
            }
            else
            {
                Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastErrorSavingEngLogs, ToastLength.Long).Show();
            }
        }

        public static void SendEngineeringLogs(INavigationProvider navProvider)
        {
            // The default subject fills the white-label placeholder with the current local time in
            // yyyy-MM-dd HH:mm form.
            string defaultSubject = string.Format(
                DependencyResolver.Container.Resolve<IWhiteLabelProvider>().Strings.SubjectEngLogsEmail, 
                DateTime.Now.ToString("yyyy-MM-dd HH:mm"));

            string defaultChooserTitle = navProvider.CurrentContext.Resources.GetString(Resource.String.TitleChooseEngLogsEmail);

            SendEngineeringLogs(navProvider, defaultChooserTitle, defaultSubject, null);
        }

        public static void SendEngineeringLogs(INavigationProvider navProvider, string chooserTitle, string emailSubject, string[] emailRecipients)
        {
            Lantedor.Mobile.Core.Android.Diagnostics.Logger logger = DependencyResolver.Container.Resolve<ILogger>() as Lantedor.Mobile.Core.Android.Diagnostics.Logger;
            if (logger != null)
            {
                // A null or zero-length recipient list is replaced by a one-element array before
                // it is put in the intent's email extra.
                if (emailRecipients == null)
                {
                    emailRecipients = new[] { "" };
                }

                if (emailRecipients.Length == 0)
                {
                    emailRecipients = new[] { "" };
                }

                try
                {
                    var emailIntent = new Intent(Intent.ActionSendMultiple);
                    emailIntent.PutExtra(Intent.ExtraSubject, emailSubject);
                    emailIntent.PutExtra(Intent.ExtraEmail, emailRecipients);
                    emailIntent.SetType("text/plain");

                    // Only copied files that still exist are kept, and each becomes a content URI
                    // from FileProvider with the package name plus .fileprovider as authority;
                    // that authority must match a provider the app declares, or GetUriForFile
                    // throws and the catch below shows the error toast.
                    var resultUris = logger
                        .CopyLogsPublicStorage(navProvider.CurrentContext, false) // log only
                        .Select(p => new Java.IO.File(p))
                        .Where(f => f.Exists())
                        .Select(f => FileProvider.GetUriForFile(navProvider.CurrentContext, navProvider.CurrentContext.PackageName + ".fileprovider", f))
                        .ToArray();

                    // With no attachments no chooser is shown, and the user only sees the no-logs
                    // toast.
                    if (resultUris.Any())
                    {
                        emailIntent.PutParcelableArrayListExtra(Intent.ExtraStream, resultUris);
                        navProvider.CurrentContext.StartActivity(Intent.CreateChooser(emailIntent, chooserTitle));
                    }
                    else
                    {
                        Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastSuccessNoEngLogs, ToastLength.Long).Show();
                    }
                }
                catch (Exception e)
                {
                    logger.TraceError(e);
                    Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastErrorEmailEngLogs, ToastLength.Long).Show();
                }
            }
            else
            {
                Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastErrorEmailEngLogs, ToastLength.Long).Show();
            }
        }
    }
}
