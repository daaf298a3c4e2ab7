/*
 * Posts to GetClientAccounts/{accountId} with a body holding the device's details and the
 * connection's language, serialized in the connection's content type. The reply is read into a
 * client account plus user information. GetPayload runs while the base constructor arguments are
 * evaluated, so a null connection info throws before the base constructor runs. Example: account
 * id 42 gives the sub-path "GetClientAccounts/42".
 */
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.V2.RestApi;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2
{
    public class GetClientAccountByIdCommand : SollarelRestApiPostCommand<GetClientAccountByIdRequest, GetClientAccountByIdCommandResult>
    {
        public GetClientAccountByIdCommand(SollarelConnectionInfo sollarelInfo, int accountId)
            : base(sollarelInfo, $"GetClientAccounts/{accountId}", GetPayload(sollarelInfo))
        {
            
        }

        private static byte[] GetPayload(SollarelConnectionInfo sollarelInfo)
        {
            if (sollarelInfo == null)
            {
                throw new ArgumentNullException(nameof(sollarelInfo));
            }

            // The device info service is resolved from the container on each construction, so it
            // needs to be registered before this command is built.
            IScMobileDeviceInfo deviceInfo = DependencyResolver.Container.Resolve<IScMobileDeviceInfo>();

            GetClientAccountByIdRequest request = new GetClientAccountByIdRequest(sollarelInfo, deviceInfo);
            // The body is serialized in the format given by sollarelInfo.ContentType, which is
            // why the types carry both DataContract and Xml attributes.
            return SerializePayload(request, sollarelInfo.ContentType);
        }
    }

    /// <summary>
    /// The empty namespace lets data contract deserialization match elements that carry no
    /// namespace; the Xml attributes give the same names for the XmlSerializer path.
    /// </summary>
    [DataContract(Name = "GetClientAccountByIdApiResponseModel", Namespace = "")]
    [XmlRoot("GetClientAccountByIdApiResponseModel")]
    public class GetClientAccountByIdCommandResult
    {
        [DataMember(Name = "ClientAccount")]
        [XmlElement("ClientAccount")]
        public MobileClientAccount ClientAccount { get; set; }

        [DataMember(Name = "UserInformation")]
        [XmlElement("UserInformation")]
        public Account UserInformation { get; set; }
    }

    [DataContract(Name = "GetClientAccountByIdRequest")]
    public class GetClientAccountByIdRequest
    {
        /// <summary>
        /// Serialized under the lowercase name "device", not under the property name.
        /// </summary>
        [DataMember(Name = "device")]
        public SollarelDeviceInfo DeviceInfo { get; set; }

        [DataMember(Name = "Language")]
        public string Language { get; set; }

        public GetClientAccountByIdRequest()
        {

        }

        /// <summary>
        /// deviceInfo is dereferenced without a check and must not be null; four of its values are
        /// placed into the body's device entry.
        /// </summary>
        public GetClientAccountByIdRequest(SollarelConnectionInfo sollarelInfo, IScMobileDeviceInfo deviceInfo) : this()
        {
            DeviceInfo = new SollarelDeviceInfo()
            {
                Id = deviceInfo.UniqueId,
                OsVersion = deviceInfo.OsVersion,
                SoftwareVersion = deviceInfo.VersionName,
                Type = deviceInfo.Type
            };
            Language = sollarelInfo.Language;
        }
    }
}
