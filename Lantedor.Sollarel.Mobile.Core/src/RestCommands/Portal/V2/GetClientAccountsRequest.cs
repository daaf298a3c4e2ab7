/*
 * Holds the paging, filter, language and device details for a client-accounts request, serialized
 * under its data-contract member names. The parameterized constructor copies language and filter
 * from the connection info and builds a device record from the device info, with no null checks on
 * either argument.
 */
using Lantedor.Mobile.Core;
using Lantedor.ScMobile.Core;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using System.Runtime.Serialization;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2
{
    [DataContract(Name = "GetClientAccountsRequest")]
    public class GetClientAccountsRequest
    {
        /// <summary>
        /// Wire names mix cases ("device", "filter" lowercase, the rest capitalized), so renaming
        /// one changes the payload key.
        /// </summary>
        [DataMember(Name = "device")]
        public SollarelDeviceInfo DeviceInfo { get; set; }

        [DataMember(Name = "filter")]
        public string Filter { get; set; }

        [DataMember(Name = "Language")]
        public string Language { get; set; }

        [DataMember(Name = "Page")]
        public int Page { get; set; }

        [DataMember(Name = "PageSize")]
        public int PageSize { get; set; }

        /// <summary>
        /// Nullable, so a request can carry no user; the constructor stores whatever it receives.
        /// </summary>
        [DataMember(Name = "UserId")]
        public int? UserId { get; set; }

        /// <summary>
        /// Creates a new instance of that class.
        /// </summary>
        public GetClientAccountsRequest()
        {

        }

        /// <summary>
        /// Creates a new instance of <see cref="GetClientAccountsRequest"/>.
        /// </summary>
        /// <param name="sollarelInfo">Authentication information.</param>
        /// <param name="userId">User ID.</param>
        /// <param name="deviceInfo">Device information.</param>
        /// <param name="pageNumber">Page number.</param>
        /// <param name="pageSize">Page size.</param>
        public GetClientAccountsRequest(SollarelConnectionInfo sollarelInfo, int? userId, IScMobileDeviceInfo deviceInfo, int pageNumber, int pageSize) : this()
        {

            // Throws NullReferenceException if deviceInfo is null, because it is read directly.
            DeviceInfo = new SollarelDeviceInfo
            {
                Id = deviceInfo.UniqueId,
                OsVersion = deviceInfo.OsVersion,
                SoftwareVersion = deviceInfo.VersionName,
                Type = deviceInfo.Type
            };

            Language = sollarelInfo.Language;
            Filter = sollarelInfo.Filter;
            PageSize = pageSize;
            // Neither page value is range-checked; the parameterless constructor leaves both at 0.
            Page = pageNumber;
            UserId = userId;
        }
    }
}
