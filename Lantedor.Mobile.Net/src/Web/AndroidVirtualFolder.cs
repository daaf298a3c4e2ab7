/*
 * Serves Android package downloads from a configured directory laid out as root, then version
 * folders, then one folder per platform holding .apk files. A directory request at the root is
 * steered to the highest-numbered version folder. A request at a version folder is redirected to
 * the platform folder chosen from the User-Agent header. A request below that gets the first .apk
 * as a download. Both plain file requests and that final .apk go through ReturnFile, which sets
 * the content type from GetContentTypeHeader.
 */
#region

using System;
using System.Globalization;
using System.IO;
using System.Net;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Configuration;

#endregion

namespace Lantedor.Mobile.Net.Web
{
    internal class AndroidVirtualFolder : VirtualFolder
    {
        public AndroidVirtualFolder(VirtualFolderConfiguration configuration, string installationDirectory)
            : base(configuration, installationDirectory)
        {
        }

        /// <summary>
        /// Plain file requests are sent inline, without a content-disposition header.
        /// </summary>
        public override void OnHandleRequest(HttpListenerContext context, WebPageInfo pageInfo)
        {
            ReturnFile(context, pageInfo.PhysicalPath, false);
        }

        public override void OnProcessDirectoryListing(HttpListenerContext context, string directoryPhysicalPath)
        {
            GlobalManager.Logger.TraceInformation("Processsing the android directory listing");
            var directory = new DirectoryInfo(directoryPhysicalPath);

            // Do not accept Query string
            if (!String.IsNullOrEmpty(context.Request.Url.Query))
            {
                GlobalManager.Logger.TraceWarning(String.Format(CultureInfo.InvariantCulture,
                                                                "Query string not acceptable in this request: {0}",
                                                                directoryPhysicalPath));

                // Any query string ends the request with 400 before any directory is listed.
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            // The request URL as received; the version and platform segments are appended to it to
            // build the redirect target.
            var url = context.Request.Url.OriginalString;

            // If the requested directory corresponds to the configuration's physical path then we must have a subdirectory existing corresponding to the version.
            // Find the subdirectory, and return a redirection to it. (Note: We must support directory names like 1.6.0 or 1.6.0-AC7.1 for eventual futur OTA downloads version
            if (String.Compare(NormalizePhysicalPath(directoryPhysicalPath), NormalizedConfiguration.PhysicalPath, StringComparison.OrdinalIgnoreCase) == 0)
            {
                var subDirectories = directory.GetDirectories();

                // A root with no subfolders at all gives 404.
                if (subDirectories.Length == 0)
                {
                    GlobalManager.Logger.TraceWarning(String.Format(CultureInfo.InvariantCulture,
                                                                    "No subdirectories found in {0}",
                                                                    directoryPhysicalPath));

                    context.SendHttpError(HttpStatusCode.NotFound);
                    return;
                }

                DirectoryInfo lastSubDirectory = null;
                Version lastVersion = null;

                foreach (var subdirectory in subDirectories)
                {
                    try
                    {
                        // Folder names are compared as versions, not as text. With subfolders
                        // "1.9.0", "1.10.2" and "beta", "beta" throws and is skipped, and 1.10.2
                        // wins because 10 > 9, although "1.10.2" sorts first as text.
                        var version = new Version(subdirectory.Name);

                        if ((lastVersion == null) || (version > lastVersion))
                        {
                            lastVersion = version;
                            lastSubDirectory = subdirectory;
                        }
                    }
                    catch (Exception)
                    {
                        GlobalManager.Logger.TraceWarning("Android OTA Directory {0} is not a valid version info",
                                                          subdirectory.Name);
                    }
                }

                // Every subfolder name failed to parse as a version, so 404.
                if (lastSubDirectory == null)
                {
                    GlobalManager.Logger.TraceWarning(String.Format(CultureInfo.InvariantCulture,
                                                                    "No versions subdirectories found in {0}",
                                                                    directoryPhysicalPath));

                    context.SendHttpError(HttpStatusCode.NotFound);
                    return;
                }

                // Moving down to the newest version folder lets the check below redirect in a
                // single step. For example, ".../android" becomes ".../android/1.10.2/" plus the
                // platform folder name.
                url = url + '/' + lastSubDirectory.Name + '/';
                directory = lastSubDirectory;
            }

            // Return a directory listing containing the APK corresponding to the User-Agent or default to 2.0
            if (String.Compare(NormalizePhysicalPath(directory.Parent.FullName), NormalizedConfiguration.PhysicalPath, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The platform folder name comes from the User-Agent header; a missing header
                // still yields a name.
                var androidFolder = GetAndroidFolder(context.Request.Headers["User-Agent"]);
                url = url + androidFolder + '/';
                // Redirect sets the status and Location header; closing the output stream then
                // ends the response.
                context.Response.Redirect(url);
                context.Response.OutputStream.Flush();
                context.Response.OutputStream.Close();
                GlobalManager.Logger.TraceWarning(String.Format(CultureInfo.InvariantCulture,
                                            "Redirect to {0}",
                                            url));
            }
            else
            {
                // Below the version level only *.apk files are served.
                var files = directory.GetFiles("*.apk");

                if (files.Length == 0)
                {
                    GlobalManager.Logger.TraceWarning(String.Format(CultureInfo.InvariantCulture,
                                                                    "No apk files found in {0}",
                                                                    directory.FullName));

                    context.SendHttpError(HttpStatusCode.NotFound);
                    return;
                }

                // When several .apk files exist, the first one in the array GetFiles returns is
                // sent as an attachment.
                ReturnFile(context, files[0].FullName, true);
            }
        }

      
        /// <summary>
        /// Picks the platform folder name from a User-Agent string. It uses the first ';' segment
        /// that contains "Android" and needs the text after that word to start with major.minor
        /// numbers that fit in Int16. "Android 4" (no dot), "Android x.y" and "Android 40000.1"
        /// (overflows Int16) all return "2.0".
        /// </summary>
        public static string GetAndroidFolder(string userAgent)
        {
            if (string.IsNullOrEmpty(userAgent))
            {
                return "2.0";
            }

            GlobalManager.Logger.TraceDebug("User Agent: {0}", userAgent);

            if (!userAgent.Contains("Android"))
            {
                return "2.0";
            }
            var segments = userAgent.Split(new char[]
            {
                ';'
            });

            var androidVersion = string.Empty;

            foreach (var item in segments)
            {
                if (item.Contains("Android"))
                {
                    // Only the first segment that mentions Android is used.
                    androidVersion = item;
                    break;
                }
            }
            // Takes the text after the word "Android" in the segment and trims surrounding
            // spaces, so " Android 2.3.4" gives "2.3.4".
            var versionStart = androidVersion.IndexOf("Android", StringComparison.Ordinal) + "Android".Length;
            var versionLength = androidVersion.Length - versionStart;

            androidVersion = androidVersion.Substring(versionStart, versionLength).Trim();

            if (androidVersion.IndexOf('.') < 0)
            {
                return "2.0";
            }

            // Only the first two dot-separated parts are read, so "4.4.2" gives major 4 and minor
            // 4.
            var osMajorVersion = androidVersion.Split(new char[]
            {
                '.'
            })[0];
            var osMinorVersion = androidVersion.Split(new char[]
            {
                '.'
            })[1];
            short majorVersion;
            short minorVersion;
            if (!Int16.TryParse(osMajorVersion, NumberStyles.Integer, CultureInfo.InvariantCulture, out majorVersion) ||
                !Int16.TryParse(osMinorVersion, NumberStyles.Integer, CultureInfo.InvariantCulture, out minorVersion))
            {
                return "2.0";
            }
            GlobalManager.Logger.TraceDebug("OS Major Version: {0} OS Minor Version: {1}", osMajorVersion, osMinorVersion);
            if (majorVersion < 2)
            {
                return "2.0";
            }
            switch (majorVersion)
            {
                case 2:
                    if (minorVersion < 2)
                    {
                        return "2.0";
                    }
                    return "2.0";
                default:
                    return "2.0";

            }
        }

        /// <summary>
        /// Sends the whole file as the response and returns the status it used. A missing file
        /// gives 404, and any exception while opening, reading or writing gives 500.
        /// </summary>
        internal static HttpStatusCode ReturnFile(HttpListenerContext context, String filePath, Boolean attachment)
        {
            // If file is not present return 404
            if (!File.Exists(filePath))
            {
                context.SendHttpError(HttpStatusCode.NotFound);
                return HttpStatusCode.NotFound;
            }

            GlobalManager.Logger.TraceWarning(String.Format(CultureInfo.InvariantCulture,
                                                            "ReturnFile {0}",
                                                            filePath));

            try
            {
                using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The length is cast to Int32 and the whole file is read into one buffer.
                    var length = (Int32)fs.Length;
                    var optionsFileBytes = new Byte[(Int32)fs.Length];
                    Int32 len = fs.Read(optionsFileBytes, 0, (Int32)length);
                    var fileInfo = new FileInfo(filePath);

                    context.Response.StatusCode = (Int32)HttpStatusCode.OK;
                    context.Response.Headers.Set("If-Modified-Since", File.GetLastWriteTimeUtc(filePath).ToString("R", DateTimeFormatInfo.InvariantInfo));

                    // With attachment set, content-disposition asks the browser to save the file
                    // under its own name instead of opening it.
                    if (attachment)
                        context.Response.AppendHeader("content-disposition", "attachment; filename=" + fileInfo.Name);

                    context.Response.ContentType = GetContentTypeHeader(fileInfo.Extension);
                    // The content length and the bytes written both use len, the count that Read
                    // returned.
                    context.Response.ContentLength64 = len;

                    context.Response.OutputStream.Write(optionsFileBytes, 0, len);
                    context.Response.OutputStream.Close();
                    return HttpStatusCode.OK;
                }
            }
            catch (Exception)
            {
                context.SendHttpError(HttpStatusCode.InternalServerError);
                return HttpStatusCode.InternalServerError;
            }
        }

        /// <summary>
        /// ToUpperInvariant makes the match case-insensitive, so ".apk" and ".APK" both map to the
        /// Android package type; every other extension gets "application/unknown".
        /// </summary>
        public static String GetContentTypeHeader(String extension)
        {
            switch (extension.ToUpperInvariant())
            {
                case ".APK":
                    return "application/vnd.android.package-archive";
                default:
                    return "application/unknown";
            }
        }
    }
}
