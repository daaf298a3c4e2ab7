/*
 * Serves BlackBerry over-the-air install files from a configured folder. File requests stream the
 * file inline. Directory requests resolve in stages: the configured root picks its highest
 * version-named subdirectory, a version folder redirects the client to an OS-specific subfolder
 * chosen from its profile header, and any deeper folder returns a .jad file as a download.
 * ReturnFile does the sending for both paths, taking the content type from GetContentTypeHeader.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Configuration;
using System.Text.RegularExpressions;

namespace Lantedor.Mobile.Net.Web
{
    public class BlackberryVirtualFolder : VirtualFolder
    {
        #region Constructor and Destructor

        public BlackberryVirtualFolder(VirtualFolderConfiguration configuration, string installationDirectory)
            : base(configuration, installationDirectory)
        {
        }

        #endregion

        /// <summary>
        /// Plain file requests are sent without a content-disposition header, so the file is served
        /// inline.
        /// </summary>
        public override void OnHandleRequest(HttpListenerContext context, WebPageInfo pageInfo)
        {
            ReturnFile(context, pageInfo.PhysicalPath, false);
        }

        public override void OnProcessDirectoryListing(HttpListenerContext context, string directoryPhysicalPath)
        {
            GlobalManager.Logger.TraceInformation("Processsing the blackberry directory listing");
            DirectoryInfo di = new DirectoryInfo(directoryPhysicalPath);
            // Any query string is rejected with 400 before the file system is touched.
            if (!String.IsNullOrEmpty(context.Request.Url.Query))
            {
                GlobalManager.Logger.TraceWarning(String.Format(CultureInfo.InvariantCulture, "Query string not acceptable in this request: {0}", directoryPhysicalPath));
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            string newUri = context.Request.Url.OriginalString;
            // Both sides are normalized and compared ignoring case, so only a request for the
            // configured root itself takes part in version selection.
            if (String.Compare(NormalizePhysicalPath(directoryPhysicalPath), NormalizedConfiguration.PhysicalPath, StringComparison.OrdinalIgnoreCase) == 0)
            {
                DirectoryInfo[] versions = di.GetDirectories();
                if (versions.Length == 0)
                {
                    GlobalManager.Logger.TraceWarning(String.Format(CultureInfo.InvariantCulture, "No subdirectories found in {0}", directoryPhysicalPath));
                    context.SendHttpError(HttpStatusCode.NotFound);
                    return;
                }

                DirectoryInfo newest = null;
                Version newestVersion = null;

                // Names are compared as Version values, not strings. For subdirectories "4.6.0",
                // "10.0" and "beta", "beta" throws, is logged and skipped, and "10.0" wins
                // although it sorts first as text.
                foreach (DirectoryInfo version in versions)
                {
                    try
                    {
                        Version ver = new Version(version.Name);
                        if ((newestVersion == null) || (ver > newestVersion))
                        {
                            newestVersion = ver;
                            newest = version;
                        }
                    }
                    catch (Exception)
                    {
                        GlobalManager.Logger.TraceWarning("BB OTA Directory {0} is not a valid version info", version.Name);
                    }
                }

                if (newest == null)
                {
                    GlobalManager.Logger.TraceWarning(String.Format(CultureInfo.InvariantCulture, "No versions subdirectories found in {0}", directoryPhysicalPath));
                    context.SendHttpError(HttpStatusCode.NotFound);
                    return;
                }

                // Switching di to the chosen folder makes the parent check below match, so the
                // same request goes straight on to the OS redirect.
                newUri = newUri + "/" + newest.Name + "/";
                di = newest;
            }

            // This matches a version folder requested directly as well as one just chosen above.
            // The x-wap-profile header is preferred, with profile as the fallback.
            if (String.Compare(NormalizePhysicalPath(di.Parent.FullName), NormalizedConfiguration.PhysicalPath, StringComparison.OrdinalIgnoreCase) == 0)
            {
                string bbFolder = GetBlackberryFolder(context.Request.Headers["x-wap-profile"] ?? context.Request.Headers["profile"]);

                newUri = newUri + bbFolder + "/";
                // The redirect only reaches the client once the output stream is closed.
                context.Response.Redirect(newUri);
                context.Response.OutputStream.Flush();
                context.Response.OutputStream.Close();
                GlobalManager.Logger.TraceWarning(String.Format(CultureInfo.InvariantCulture, "Redirect to {0}", newUri));
                return;
            }

            // Only the first .jad returned by GetFiles is sent, as an attachment so the device
            // downloads the descriptor.
            FileInfo[] files = di.GetFiles("*.jad");
            if (files.Length == 0)
            {
                GlobalManager.Logger.TraceWarning(String.Format(CultureInfo.InvariantCulture, "No jad files found in {0}", di.FullName));
                context.SendHttpError(HttpStatusCode.NotFound);
                return;
            }

            ReturnFile(context, files[0].FullName, true);
        }

        /// <summary>
        /// Maps a UAProf URL to a folder name. A missing header, an unmatched URL or an OS version
        /// without a digit-dot-digit pair all fall back to "4.6.1".
        /// </summary>
        public static string GetBlackberryFolder(string wapProfile)
        {
            if (String.IsNullOrEmpty(wapProfile))
            {
                return "4.6.1";
            }

            GlobalManager.Logger.TraceDebug("Wap Profile: {0}", wapProfile);
            Regex profileRegex = new Regex(@"http:\/\/www.blackberry.net\/go\/mobile\/profiles\/uaprof\/(?<model>[^\/\s_]+)([\s_](?<bearer>[^\/]+))?\/(?<osversion>[0-9\.]+)\.rdf");
            Match profileMatch = profileRegex.Match(wapProfile);
            if (!profileMatch.Success)
            {
                return "4.6.1";
            }

            string model = profileMatch.Groups["model"].Value;
            string osVersion = profileMatch.Groups["osversion"].Value;
            GlobalManager.Logger.TraceDebug("Model: {0}, Os Version: {1}", model, osVersion);

            // Each group captures a single digit, taken from the first digit-dot-digit pair in the
            // OS version text.
            Regex matchOsVer = new Regex(@"(?<major>\d)\.(?<minor>\d)");
            Match matchOsVerMatch = matchOsVer.Match(osVersion);
            if (matchOsVerMatch.Success)
            {
                int major = Convert.ToInt32(matchOsVerMatch.Groups["major"].Value, CultureInfo.InvariantCulture);
                int minor = Convert.ToInt32(matchOsVerMatch.Groups["minor"].Value, CultureInfo.InvariantCulture);
                GlobalManager.Logger.TraceDebug("OS Major Version: {0} OS Minor Version: {1}", major, minor);
                // Example: ".../uaprof/9000_GSM/4.6.0.rdf" gives major 4, minor 6 and "4.6.1".
                // ".../uaprof/9700/5.0.0.rdf" gives major 5 and "4.7.0". Any OS version above 4.6
                // gets "4.7.0".
                if ((major < 4) || ((major == 4) && (minor <= 6)))
                {
                    return "4.6.1";
                }
                return "4.7.0";
            }

            return "4.6.1";
        }

        /// <summary>
        /// Sends the response itself and also returns the status that was sent. A missing file
        /// gives 404, and any exception while reading or writing gives 500.
        /// </summary>
        internal static HttpStatusCode ReturnFile(HttpListenerContext context, string filePath, bool attachment)
        {
            if (File.Exists(filePath) == false)
            {
                context.SendHttpError(HttpStatusCode.NotFound);
                return HttpStatusCode.NotFound;
            }
            GlobalManager.Logger.TraceWarning(String.Format(CultureInfo.InvariantCulture, "ReturnFile {0}", filePath));
            try
            {
                using (FileStream tgFile = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The whole file is buffered in memory from a single Read call. The length and
                    // write both use bytesRead, so the Content-Length header matches the bytes
                    // actually sent.
                    int fileLength = (int)tgFile.Length;
                    byte[] buffer = new byte[fileLength];
                    int bytesRead = tgFile.Read(buffer, 0, fileLength);

                    FileInfo info = new FileInfo(filePath);
                    context.Response.StatusCode = (int)HttpStatusCode.OK;
                    // The file's last-write time is formatted as an RFC 1123 date with the "R"
                    // specifier.
                    context.Response.Headers.Set("If-Modified-Since", File.GetLastWriteTimeUtc(filePath).ToString("R", DateTimeFormatInfo.InvariantInfo));
                    if (attachment)
                    {
                        context.Response.AppendHeader("content-disposition", "attachment; filename=" + info.Name);
                    }

                    context.Response.ContentType = GetContentTypeHeader(info.Extension);
                    context.Response.ContentLength64 = bytesRead;
                    context.Response.OutputStream.Write(buffer, 0, bytesRead);
                    // Closing the output stream completes the response. Callers must not write to
                    // it afterwards.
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
        /// Matching ignores case, so ".jad" and ".JAD" both give the descriptor type. A null or
        /// unknown extension gives "application/unknown".
        /// </summary>
        public static string GetContentTypeHeader(string extension)
        {
            if (extension == null)
            {
                extension = String.Empty;
            }

            switch (extension.ToUpperInvariant())
            {
                case (".JAD"): return "text/vnd.sun.j2me.app-descriptor";
                case (".COD"): return "application/vnd.rim.cod";
                default: return "application/unknown";
            }
        }
    }
}
