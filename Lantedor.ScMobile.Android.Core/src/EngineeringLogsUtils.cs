/*
 * Shows the user the outcome of saving or emailing the app's log files. Each entry point resolves
 * ILogger from the container and goes on only when it is the Android Logger type; otherwise it
 * shows an error toast. SaveEngineeringLogs copies the logs to public storage and reports the
 * folder, while SendEngineeringLogs copies them, turns the existing files into file URIs and opens
 * a share chooser. Exceptions from copying or sending are caught, traced through the same logger
 * and reported with a toast.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.Content;
    using Lantedor.Mobile.Core.Android.Diagnostics;
    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.IoC;
    using Java.IO;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Logger = Lantedor.Mobile.Core.Android.Diagnostics.Logger;

    public class EngineeringLogsUtils
    {
        public static void SaveEngineeringLogs(INavigationProvider navProvider)
        {
            // The as cast yields null for any other ILogger implementation, which leads to the
            // error toast in the else branch.
            var logger = DependencyResolver.Container.Resolve<ILogger>() as Logger;
            if (logger != null)
            {
                try
                {
                    // Passes true here, while the send path passes false.
                    var filenames = logger.CopyLogsPublicStorage(navProvider.CurrentContext, true);
                    if (filenames.Any())
                    {
                        // Copy success
                        var message = navProvider.CurrentContext.Resources.GetString(Resource.String.ToastSuccessSavingEngLogs);
                        // The success message is formatted with the directory of the first copied
                        // file, so it names a single folder even when several files were copied.
                        global::Android.Widget.Toast.MakeText(navProvider.CurrentContext, string.Format(message, System.IO.Path.GetDirectoryName(filenames.First())), global::Android.Widget.ToastLength.Long).Show();
                    }
                    else
                    {
                        // No engineering logs file at the moment
                        global::Android.Widget.Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastSuccessNoEngLogs, global::Android.Widget.ToastLength.Long).Show();
                    }
                }
                catch (Exception e)
                {
                    logger.TraceError(e);
                    global::Android.Widget.Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastErrorSavingEngLogs, global::Android.Widget.ToastLength.Long).Show();
                }
            }
            else
            {
                // Copy failed
                global::Android.Widget.Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastErrorSavingEngLogs, global::Android.Widget.ToastLength.Long).Show();
            }
        }

        public static void SendEngineeringLogs(INavigationProvider navProvider)
        {
            // The subject embeds the current local time as year-month-day hours:minutes in 24-hour
            // form; recipients are left null, which the overload below replaces.
            var subject = string.Format(navProvider.CurrentContext.Resources.GetString(Resource.String.SubjectEngLogsEmail), DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
            var chooserTitle = navProvider.CurrentContext.Resources.GetString(Resource.String.TitleChooseEngLogsEmail);

            SendEngineeringLogs(navProvider, chooserTitle, subject, null);
        }

        public static void SendEngineeringLogs(INavigationProvider navProvider, string chooserTitle, string emailSubject, string[] emailRecipients)
        {
            var logger = DependencyResolver.Container.Resolve<ILogger>() as Logger;
            if (emailRecipients == null || emailRecipients.Length == 0)
            {
                // An absent or empty recipient list becomes a one-element array holding an empty
                // string, so ExtraEmail is always set to a string array.
                emailRecipients = new string[] { "" };
            }

            if (logger != null)
            {
                try
                {
                    var intent = new Intent(Intent.ActionSendMultiple);
                    intent.PutExtra(Intent.ExtraSubject, emailSubject);
                    intent.PutExtra(Intent.ExtraEmail, emailRecipients);
                    intent.SetType("text/plain");

                    // Check storage permissions first
                    IEnumerable<string> logFiles = null;
                    // A failure while copying is reported as a storage permission problem and ends
                    // the method before any chooser is shown; other failures fall to the outer
                    // catch.
                    try
                    {
                        logFiles = logger.CopyLogsPublicStorage(navProvider.CurrentContext, false);
                    }
                    catch (Exception e)
                    {
                        logger.TraceError(e);
                        global::Android.Widget.Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastErrorPermissionDeny, global::Android.Widget.ToastLength.Long).Show();
                        return;
                    }

                    // Paths whose file does not exist are dropped; if none remain, the user gets
                    // the no-logs toast instead of an empty share.
                    var uris = logFiles.Select(p => new File(p)).Where(f => f.Exists()).Select(f => global::Android.Net.Uri.FromFile(f)).ToArray();
                    if (uris.Any())
                    {
                        intent.PutParcelableArrayListExtra(Intent.ExtraStream, uris);
                        // The chooser lets the user pick the app that receives the
                        // multiple-attachment intent, titled with chooserTitle.
                        navProvider.CurrentContext.StartActivity(Intent.CreateChooser(intent, chooserTitle));
                    }
                    else
                    {
                        global::Android.Widget.Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastSuccessNoEngLogs, global::Android.Widget.ToastLength.Long).Show();
                    }
                }
                catch (Exception e)
                {
                    logger.TraceError(e);
                    global::Android.Widget.Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastErrorEmailEngLogs, global::Android.Widget.ToastLength.Long).Show();
                }
            }
            else
            {
                global::Android.Widget.Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastErrorEmailEngLogs, global::Android.Widget.ToastLength.Long).Show();
            }
        }

        public static bool CheckPermissionStorageAllow(INavigationProvider navProvider)
        {
            var logger = DependencyResolver.Container.Resolve<ILogger>() as Logger;
            if (logger != null)
            {
                // Returns the logger's own check; no toast is shown when access is denied.
                return logger.CheckAccesToPublicStorage();
            }
            else
            {
                global::Android.Widget.Toast.MakeText(navProvider.CurrentContext, Resource.String.ToastErrorEmailEngLogs, global::Android.Widget.ToastLength.Long).Show();
                return false;
            }
        }
    }
}
