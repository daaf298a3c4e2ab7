using System.Runtime.Serialization;
using Lantedor.ScMobile.Core;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2
{
    /// <summary>
    /// Get security center credentials request.
    /// </summary>
    [DataContract(Name = "GetSecurityCenterCredentialRequest")]
    public class GetSecurityCenterCredentialRequest
    {
        /// <summary>
        /// Gets or sets the account ID.
        /// </summary>
        [DataMember(Name = "AccountId")]
        public int AccountId { get; set; }

        /// <summary>
        /// Gets or sets the device information.
        /// </summary>
        [DataMember(Name = "device")]
        public SollarelDeviceInfo DeviceInfo { get; set; }

        /// <summary>
        /// Gets or sets the preferred language of the user
        /// </summary>
        [DataMember(Name = "Language")]
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the User Id
        /// </summary>
        [DataMember(Name = "UserId")]
        public int UserId { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="GetSecurityCenterCredentialRequest"/> class.
        /// </summary>
        public GetSecurityCenterCredentialRequest() { }

        /// <summary>
        /// Dereferences both sollarelInfo and deviceInfo without checks; the command checks
        /// sollarelInfo before calling this, while deviceInfo comes from the container.
        /// </summary>
        public GetSecurityCenterCredentialRequest(SollarelConnectionInfo sollarelInfo, int userId, int accountId, IScMobileDeviceInfo deviceInfo)
        {
            // Builds the same device shape as the client-accounts request, so the two requests
            // carry identical device fields.
            DeviceInfo = new SollarelDeviceInfo
            {
                Id = deviceInfo.UniqueId,
                OsVersion = deviceInfo.OsVersion,
                SoftwareVersion = deviceInfo.VersionName,
                Type = deviceInfo.Type
            };

            // Language is the only value taken from the connection info; the IDs come straight
            // from the caller.
            Language = sollarelInfo.Language;
            AccountId = accountId;
            UserId = userId;
        }
    }
}
