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
    /// Rest command to obtain Security Center credentials.
    /// </summary>
    public class GetSecurityCenterCredentialCommand :
        SollarelRestApiPostCommand<GetSecurityCenterCredentialRequest, GetSecurityCenterCredentialCommandResult>
    {
        /// <summary>
        /// Creates a new instance of that class.
        /// </summary>
        /// <param name="sollarelInfo">Authentication information.</param>
        /// <param name="userId">User identifier.</param>
        /// <param name="accountId">Account identifier.</param>
        public GetSecurityCenterCredentialCommand(SollarelConnectionInfo sollarelInfo, int userId, int accountId) : base(sollarelInfo, "GetSecurityCenterCredential", GetPayload(sollarelInfo, userId, accountId))
        {
        }

        /// <summary>
        /// Static because it runs inside the base constructor call, before the instance exists.
        /// </summary>
        private static byte[] GetPayload(SollarelConnectionInfo sollarelInfo, int userId, int accountId)
        {
            // Checked here because this runs before the base constructor sees sollarelInfo, so a
            // null fails with a clear argument name.
            if (sollarelInfo == null)
                throw new System.ArgumentNullException(nameof(sollarelInfo));

            // The device info comes from the container rather than a parameter, so a registration
            // for IScMobileDeviceInfo must exist before this command is built.
            var deviceInfo = DependencyResolver.Container.Resolve<IScMobileDeviceInfo>();

            var request = new GetSecurityCenterCredentialRequest(sollarelInfo, userId, accountId, deviceInfo);
            // The payload is encoded with the connection's ContentType, so the request body format
            // follows that connection setting.
            return SerializePayload(request, sollarelInfo.ContentType);
        }
    }
    
    /// <summary>
    /// Represents security center credential.
    /// </summary>
    [DataContract(Name = "SecurityCenterCredential", Namespace = "")]
    public class SecurityCenterCredential
    {
        /// <summary>
        /// Gets or sets the mobile server host name.
        /// </summary>
        [DataMember(Name = "MobileServer")]
        [XmlElement(ElementName = "MobileServer")]
        public string MobileServer { get; set; }

        /// <summary>
        /// Gets or sets the user password.
        /// </summary>
        [DataMember(Name = "Password")]
        [XmlElement(ElementName = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the server port.
        /// </summary>
        [DataMember(Name = "Port")]
        [XmlElement(ElementName = "Port")]
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        [DataMember(Name = "UserName")]
        [XmlElement(ElementName = "UserName")]
        public string UserName { get; set; }
    }
    
    /// <summary>
    /// Represents the API response model.
    /// </summary>
    [DataContract(Name = "GetSecurityCenterCredentialApiResponseModel", Namespace = "")]
    [XmlRoot(ElementName = "GetSecurityCenterCredentialApiResponseModel")]
    public class GetSecurityCenterCredentialCommandResult
    {
        /// <summary>
        /// Gets or sets the credential.
        /// </summary>
        [DataMember(Name = "SecurityCenterCredential")]
        [XmlElement(ElementName = "SecurityCenterCredential")]
        public SecurityCenterCredential Credential { get; set; }
    }
}
