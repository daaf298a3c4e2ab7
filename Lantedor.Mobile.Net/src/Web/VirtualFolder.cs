using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Net.SDL;


namespace Lantedor.Mobile.Net.Web
{
    /// <summary>
    /// Abstract class for all the web-visible pages.
    /// </summary>
    public abstract class VirtualFolder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualFolder"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="installationDirectory">The physical path of the installation directory</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="configuration"/> is null</exception>
        /// <exception cref="System.ArgumentNullException">If <paramref name="installationDirectory"/> is null or empty</exception>
        protected VirtualFolder(VirtualFolderConfiguration configuration, string installationDirectory)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            if (string.IsNullOrEmpty(installationDirectory))
            {
                throw new ArgumentNullException("installationDirectory");
            }

            // Normalize the installation directory path (c:\blabla\ or \\Computer\Share\blabla\
            m_installDir = NormalizePhysicalPath(installationDirectory);

            // Normalize the incoming configuration (BaseUri, PhysicalPath)
            NormalizedConfiguration = NormalizeConfiguration(configuration, m_installDir);

        }

        /// <summary>
        /// Gets or sets the normalized configuration.
        /// </summary>
        public VirtualFolderConfiguration NormalizedConfiguration { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the server is running.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Gets the installation directory.
        /// </summary>
        /// <value>The installation directory.</value>
        public string InstallationDirectory
        {
            get { return m_installDir; }
        }

        /// <summary>
        /// The default documents.
        /// </summary>
        protected static string[] DefaultDocuments = new[] { "DEFAULT.HTML" };

        /// <summary>
        /// The denied extensions.
        /// </summary>
        protected static string[] DeniedExtensions = new[] { ".DLL", ".ASAX", ".ASCX", ".CONFIG", ".CS", ".CSPROJ", ".VB", ".VBPROJ", ".WEBINFO", ".LICX",".RESX", ".ASP", ".ASA", ".IDQ", ".HTW", ".IDA", ".SHTML", ".SHTM", ".STM", ".IDC", ".HTR", ".PRINTER" };

        /// <summary>
        /// Handles the request
        /// </summary>
        /// <param name="context">Request and Response objects</param>
        /// <param name="ports">The port manager.</param>
        /// <exception cref="System.InvalidOperationException">If the virtual server is not running</exception>
        /// <exception cref="ArgumentNullException">if context is null</exception>
        public void HandleRequest(HttpListenerContext context, IPortManager ports)
        {
            if (IsRunning == false)
            {
                throw new InvalidOperationException("The virtual server is not running. The request cannot process request");
            }

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The client address is read before the request is handled, since handling may close
            // the response.
            string clientIp = context.Request.RemoteEndPoint.Address.ToString();

            // First: handle the request
            HandleRequest(context);

            // The status code is read after handling, so it reflects what the folder or the
            // ASP.NET page actually sent back.
            if (HttpErrorNotification.IsPostNeeded((HttpStatusCode) context.Response.StatusCode))
            {
                // The error port is fetched lazily on the first failing request and then reused;
                // the port manager is only needed when a post is required.
                if (m_httpErrorPort == null)
                {
                    m_httpErrorPort = ports.Get<HttpErrorNotification>();
                }

                m_httpErrorPort.Post(new HttpErrorNotification((HttpStatusCode) context.Response.StatusCode, context.Request.RawUrl, clientIp));
            }
        }

        /// <summary>
        /// Abstract method - called to handle an HTTP request (associate a VirtualFolder with a webpage)
        /// </summary>
        /// <param name="context">The HTTP request</param>
        /// <param name="pageInfo">The web page info.</param>
        public abstract void OnHandleRequest(HttpListenerContext context, WebPageInfo pageInfo);

        /// <summary>
        /// Method called to render directory listing
        /// </summary>
        /// <param name="context">The HTTP context</param>
        /// <param name="directoryPhysicalPath">The virtual folder directory physical path.</param>
        public abstract void OnProcessDirectoryListing(HttpListenerContext context, string directoryPhysicalPath);

        /// <summary>
        /// Updates the configuration.
        /// </summary>
        /// <param name="newConfig">The new config.</param>
        public void UpdateConfiguration(VirtualFolderConfiguration newConfig)
        {
            // A null configuration leaves the current settings untouched. PhysicalPath and
            // ListeningPort are never updated here, only Port, UseSsl and BaseUri.
            if (newConfig != null)
            {
                NormalizedConfiguration.Port = newConfig.Port;
                NormalizedConfiguration.UseSsl = newConfig.UseSsl;
                // BaseUri is renormalized so MapPath can keep assuming a leading and trailing
                // slash.
                NormalizedConfiguration.BaseUri = NormalizeVirtualPath(newConfig.BaseUri);
            }
        }

        /// <summary>
        /// Called to start the virtual folder
        /// </summary>
        /// <remarks>Default implementation Set the state to running</remarks>
        public virtual void Start()
        {
            IsRunning = true;
        }

        /// <summary>
        /// Called to stop the virtual folder
        /// </summary>
        /// <remarks>Default implementation Set the state to not running</remarks>
        public virtual void Stop()
        {
            IsRunning = false;
        }

        private void HandleRequest(HttpListenerContext context)
        {
            // LocalPath is already unescaped by Uri, so the checks below see decoded characters
            // such as "..".
            string requestedLocalPath = context.Request.Url.LocalPath;

            // Check that the requested local path is valid
            if (IsUrlLocalPathCorrect(requestedLocalPath) == false)
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            // Check if url doesn't contain a file extension (e.g. .htm), then it is a redirect to default, such as http://myhost/folder/ or http://myhost/folder.
            var path = MapPath(ref requestedLocalPath);
            if (Directory.Exists(path))
            {
                // The local path is a directory. Does it have a default document?
                foreach (string defaultDocument in DefaultDocuments)
                {
                    // This concatenation relies on path ending with a separator, which MapPath
                    // gives for dotless paths, e.g. "/app/sub" maps to "...\sub\" and then
                    // "...\sub\DEFAULT.HTML".
                    string documentPath = path + defaultDocument;
                    if (File.Exists(documentPath))
                    {
                        // The redirect target is the folder's path with one "/" before the
                        // document name, then any query string.
                        context.Response.Redirect(context.Request.Url.AbsolutePath.TrimEnd('/') + "/" + defaultDocument + context.Request.Url.Query);
                        context.Response.Close();
                        return;
                    }
                }

                // The local path is a directory, but no default doc exists. Process the request to display the content of the directory
                OnProcessDirectoryListing(context, path);
                return;
            }

            // Check if the extension is denied and generate a forbidden error if needed.
            var extension = Path.GetExtension(path).ToUpperInvariant();
            if (DeniedExtensions.Any(denied => extension == denied))
            {
                context.SendHttpError(HttpStatusCode.Forbidden);
                return;
            }

            // Process the web page
            var info = new WebPageInfo
            {
                Page = requestedLocalPath,
                PhysicalPath = path,
                Query = context.Request.Url.Query.Replace("?", "")
            };
            OnHandleRequest(context, info);
        }
        /// <summary>
        /// Converts an URL local path to a physical path
        /// </summary>
        /// <param name="urlLocalPath">URL Local Path</param>
        /// <returns>Physical path</returns>
        /// <remarks>If the given local path doesn't contain default document, all characters after the last "/" are removed, files and folders names don't contain "/".</remarks>
        protected string MapPath(ref string urlLocalPath)
        {
            // First, if the url doesn't contain any dot, it means that it is a directory, we must end the url with a "/"
            if (urlLocalPath.Contains(".") == false)
            {
                urlLocalPath = NormalizeVirtualPath(urlLocalPath);
            }

            // Compute the physical path
            string result;
            string baseUri = NormalizedConfiguration.BaseUri;
            // The caller must ensure urlLocalPath starts with BaseUri, because only the length is
            // used. Equal lengths mean the root of the folder, e.g. "/app/" against BaseUri
            // "/app/".
            if (baseUri.Length == urlLocalPath.Length)
            {
                // If URL-basepath match, with this we avoid to lower the string
                result = NormalizedConfiguration.PhysicalPath;
                urlLocalPath = string.Empty;
            }
            else
            {
                // If the path is shorter than BaseUri, Substring throws
                // ArgumentOutOfRangeException. Example: BaseUri "/app/" with "/app/x/y.aspx" gives
                // "x/y.aspx".
                urlLocalPath = urlLocalPath.Substring(baseUri.Length);
                result = NormalizedConfiguration.PhysicalPath + urlLocalPath;
            }
            // URL separators are converted so the result is a path under PhysicalPath.
            result = result.Replace('/', Path.DirectorySeparatorChar);

            return result;
        }

        #region Static methods

        /// <summary>
        /// Normalizes a web configuration.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="installDir">The install dir.</param>
        /// <returns>A normalized configuration</returns>
        public static VirtualFolderConfiguration NormalizeConfiguration(VirtualFolderConfiguration configuration, string installDir)
        {
            // NotSupportedException is thrown here rather than ArgumentException. An empty BaseUri
            // is accepted and becomes "/".
            if (string.IsNullOrEmpty(configuration.PhysicalPath))
            {
                throw new NotSupportedException("Invalid PhysicalPath");
            }

            if (configuration.BaseUri == null)
            {
                throw new NotSupportedException("Invalid BaseUri");
            }

            // A new object is returned, so the caller's configuration is never changed by
            // normalization.
            var result = new VirtualFolderConfiguration
            {
                Port = configuration.Port,
                UseSsl = configuration.UseSsl,
                ListeningPort = configuration.ListeningPort,
                BaseUri = NormalizeVirtualPath(configuration.BaseUri),
                PhysicalPath = NormalizePhysicalPath(configuration.PhysicalPath, installDir)
            };

            return result;
        }

        /// <summary>
        /// Normalizes a virtual path.
        /// </summary>
        /// <param name="virtualPath">Virtual path to normalize (ex: folder). If string is empty, "/" string is returned</param>
        /// <returns>Normalized virtual path</returns>
        public static string NormalizeVirtualPath(string virtualPath)
        {
            if (virtualPath == null)
            {
                throw new ArgumentNullException("virtualPath");
            }

            // virtualPath cannot be null at this point, so this check only catches "", which maps
            // to the root "/".
            if (string.IsNullOrEmpty(virtualPath))
            {
                return "/";
            }

            // Verifiy trailing slash
            virtualPath = virtualPath.EndsWith("/", StringComparison.OrdinalIgnoreCase) ? virtualPath : virtualPath + "/";

            // Verify leading slash
            virtualPath = virtualPath.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? virtualPath : "/" + virtualPath;

            return virtualPath;
        }

        /// <summary>
        /// Computes a normalized physical path
        /// </summary>
        /// <remarks>if the physical path start with .\, then it is relative to the app. directory. If not, the path should be an absolute path</remarks>
        /// <param name="physicalPath">The physical path</param>
        /// <param name="installDir">The install dir.</param>
        /// <returns>A normalized physical path</returns>
        public static string NormalizePhysicalPath(string physicalPath, string installDir)
        {
            if (physicalPath == null)
            {
                throw new ArgumentNullException("physicalPath");
            }

            if (installDir == null)
            {
                throw new ArgumentNullException("installDir");
            }

            installDir = NormalizePhysicalPath(installDir);

            // Check physical path if the path start with .\ (./ on Unix)
            if (physicalPath.StartsWith("." + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                physicalPath = installDir + physicalPath.Substring(2, physicalPath.Length - 2);
            }

            return NormalizePhysicalPath(physicalPath);
        }

        /// <summary>
        /// Computes a normalized physical path
        /// </summary>
        /// <remarks>The physical path should be an absolute path</remarks>
        /// <param name="physicalPath">The physical path</param>
        /// <returns>A normalized physical path</returns>
        public static string NormalizePhysicalPath(string physicalPath)
        {
            if (physicalPath == null)
            {
                throw new ArgumentNullException("physicalPath");
            }

            // PhysicalPath should terminates with a directory separator
            if (physicalPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase) == false)
            {
                physicalPath = physicalPath + Path.DirectorySeparatorChar;
            }

            return physicalPath;
        }

        /// <summary>
        /// Determines given local path contains correct names.
        /// </summary>
        /// <remarks>Verify if the path do not contain 'bin' or '..' or the file name do not contain bad characters like *, etc.</remarks>
        /// <param name="localPath">The local path.</param>
        /// <returns>Return true if the local path is correct.</returns>
        public static bool IsUrlLocalPathCorrect(string localPath)
        {
            if (string.IsNullOrEmpty(localPath))
            {
                return false;
            }

            // Make sure that the name does not contain bad characters.
            if (localPath.IndexOfAny(VirtualFolderConfiguration.BadUrlPathChars) >= 0)
            {
                return false;
            }

            // Make sure that the name does not refer to self parent
            if (localPath.IndexOf("..", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return false;
            }

            // Make sure that the name does not refer to the bin folder
            var lowerCasePath = CultureInfo.InvariantCulture.TextInfo.ToLower(localPath) + "/";
            if (lowerCasePath.IndexOf("/bin/", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if pathA and pathB are same.
        /// </summary>
        /// <param name="pathA">Path A.</param>
        /// <param name="pathB">Path B.</param>
        /// <returns>true if files are the same, false otherwise</returns>
        public static bool AreSameVirtualFolders(string pathA, string pathB)
        {
            // A null argument throws ArgumentNullException from NormalizeVirtualPath, while "" and
            // "/" compare as equal.
            string valA = NormalizeVirtualPath(pathA);
            string valB = NormalizeVirtualPath(pathB);

            return 0 == string.Compare(valA, valB, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds the server URL.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <returns>server url</returns>
        public static string BuildServerUrl(VirtualFolderConfiguration config)
        {
            if (config == null)
            {
                // A null config yields an empty prefix instead of throwing.
                return string.Empty;
            }

            string scheme = "http";
            if (config.UseSsl)
            {
                scheme = "https";
            }

            return string.Format(CultureInfo.InvariantCulture, "{0}://+:{1}{2}", scheme, config.Port, NormalizeVirtualPath(config.BaseUri));
        }

        #endregion

        #region Private members

        private readonly string m_installDir;
        private MessagePort<HttpErrorNotification> m_httpErrorPort;

        #endregion
    }
}
