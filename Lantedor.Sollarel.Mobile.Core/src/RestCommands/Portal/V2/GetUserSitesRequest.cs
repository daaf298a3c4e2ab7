using System.Runtime.Serialization;
using Lantedor.ScMobile.Core;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2
{
    /// <summary>
    /// Same shape as the client-accounts request, without the user id: the portal knows the user
    /// from the credentials.
    /// </summary>
    [DataContract(Name = "GetUserSitesRequest")]
    public class GetUserSitesRequest
    {
        /// <summary>
        /// Key names are case-sensitive and mixed here ("device" and "filter", then "Language",
        /// "Page" and "PageSize"). Renaming one changes the JSON the portal receives.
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

        public GetUserSitesRequest()
        {
        }

        /// <summary>
        /// Neither argument is checked for null. Page number and page size go through unchanged,
        /// with no range check.
        /// </summary>
        public GetUserSitesRequest(SollarelConnectionInfo sollarelInfo, IScMobileDeviceInfo deviceInfo, int pageNumber, int pageSize) : this()
        {
            DeviceInfo = new SollarelDeviceInfo
            {
                Id = deviceInfo.UniqueId,
                OsVersion = deviceInfo.OsVersion,
                SoftwareVersion = deviceInfo.VersionName,
                Type = deviceInfo.Type
            };
            Language = sollarelInfo.Language;
            Filter = sollarelInfo.Filter;
            Page = pageNumber;
            PageSize = pageSize;
        }
    }
}
