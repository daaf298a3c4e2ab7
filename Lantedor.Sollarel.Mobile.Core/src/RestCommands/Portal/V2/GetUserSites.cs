using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.V2.RestApi;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2
{
    /// <summary>
    /// Rest command to obtain user sites.
    /// </summary>
    public class GetUserSitesCommand :
        SollarelRestApiPostCommand<GetUserSitesRequest, GetUserSitesCommandResult>
    {
        /// <summary>
        /// Creates a new instance of that class.
        /// </summary>
        /// <param name="connectionInfo">Authentication information.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The page size.</param>
        public GetUserSitesCommand(SollarelConnectionInfo connectionInfo, int pageNumber = 1, int pageSize = 10) : base(connectionInfo, "GetUserSites", GetPayload(connectionInfo, pageNumber, pageSize))
        {
        }

        /// <summary>
        /// Static because it runs inside the base constructor call; page defaults are 1 and 10, so
        /// page numbering appears to start at 1.
        /// </summary>
        private static byte[] GetPayload(SollarelConnectionInfo connectionInfo, int pageNumber, int pageSize)
        {
            // Checked before use because the base constructor receives the payload built here.
            if (connectionInfo == null)
                throw new ArgumentNullException(nameof(connectionInfo));

            // Resolved from the container, so a missing registration fails when the command is
            // constructed, not when it is sent.
            var deviceInfo = DependencyResolver.Container.Resolve<IScMobileDeviceInfo>();

            var request = new GetUserSitesRequest(connectionInfo, deviceInfo, pageNumber, pageSize);
            // Serialized with the connection's ContentType, so the request body format follows
            // that connection setting.
            return SerializePayload(request, connectionInfo.ContentType);
        }
    }
    
    /// <summary>
    /// User sites response.
    /// </summary>
    [DataContract(Name = "GetUserSitesResponseModel", Namespace = "")]
    [XmlRoot(ElementName = "GetUserSitesResponseModel")]
    public class GetUserSitesCommandResult
    {
        /// <summary>
        /// Gets or sets the total number of sites.
        /// </summary>
        [DataMember(Name = "Total")]
        [XmlElement(ElementName = "Total")]
        public int Total { get; set; }

        /// <summary>
        /// Gets or sets a list of users sites.
        /// </summary>
        [DataMember(Name = "UserSites")]
        [XmlArray("UserSites")]
        [XmlArrayItem("MobileUserSitesModel", typeof(MobileUserSites))]
        public List<MobileUserSites> UserSites { get; set; }
    }
}
