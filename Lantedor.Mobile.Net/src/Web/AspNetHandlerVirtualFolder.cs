using System;
using System.Net;
using System.Web;
using Lantedor.Mobile.AspNetHost;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Configuration;


namespace Lantedor.Mobile.Net.Web
{
    /// <summary>
    /// AspNetServer 
    /// </summary>
    public class AspNetHandlerVirtualFolder : VirtualFolder
    {
        #region Construction / Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="AspNetHandlerVirtualFolder "/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="installationDirectory">The physical path of the installation directory</param>
        /// <param name="aspNetHost">The asp net host.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="configuration"/> is null</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="installationDirectory"/> is null or empty</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="aspNetHost"/> is null</exception>
        public AspNetHandlerVirtualFolder(VirtualFolderConfiguration configuration, string installationDirectory, IAspNetServerHost aspNetHost)
            : base(configuration, installationDirectory)
        {
            if (aspNetHost == null)
            {
                throw new ArgumentNullException("aspNetHost");
            }

            m_aspNetHost = aspNetHost;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Called to handle an HTTP request
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="pageInfo">The page info.</param>
        public override void OnHandleRequest(HttpListenerContext context, WebPageInfo pageInfo)
        {
            // A new request wrapper is made for each call; the ASP.NET host processes it through a
            // worker tied to that wrapper.
            AspNetWebRequest clonedRequest = new AspNetWebRequest(context, pageInfo);
            m_aspNetHost.Process(clonedRequest);
        }

        /// <summary>
        /// Called to process directory listing.
        /// </summary>
        /// <param name="context">The HTTP context</param>
        /// <param name="directoryPhysicalPath">The directory path.</param>
        public override void OnProcessDirectoryListing(HttpListenerContext context, string directoryPhysicalPath)
        {
            // Only the folder's own root may be "listed", and in that case the request is passed
            // to ASP.NET as a page. Both sides are normalized to end in "\" before comparing,
            // ignoring case.
            if (string.Compare(NormalizePhysicalPath(directoryPhysicalPath), NormalizedConfiguration.PhysicalPath, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // A copy is used because MapPath rewrites its ref argument to the part after
                // BaseUri.
                string urlLocalPathCopy = context.Request.Url.LocalPath;

                // Compute the physical path
                string physicalPath = this.MapPath(ref urlLocalPathCopy);

                // The local path is the default url mount point -> process the request
                WebPageInfo pageInfo = new WebPageInfo
                                           {
                                               Page = urlLocalPathCopy,
                                               PhysicalPath = physicalPath,
                                               Query = context.Request.Url.Query.Replace("?", "")
                                           };

                OnHandleRequest(context, pageInfo);
            }
            else
            {
                // Listing any other directory is forbidden
                context.SendHttpError(HttpStatusCode.Forbidden);
            }
        }
        #endregion

        #region Members

        private readonly IAspNetServerHost m_aspNetHost;

        #endregion
    }
}
