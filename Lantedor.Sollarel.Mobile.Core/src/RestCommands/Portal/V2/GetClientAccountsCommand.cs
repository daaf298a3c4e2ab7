/*
 * Posts a paged request for client accounts to GetClientAccounts, with the device's details
 * resolved from the container and an optional user id, serialized in the connection's content
 * type. The reply carries the caller's account, one page of client accounts and a total, read by
 * data contract or XML names depending on the format. Account is also reused as the user
 * information of the single-account command.
 */
using System;
using System.Collections.Generic;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.V2.RestApi;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2
{
    public class GetClientAccountsCommand : SollarelRestApiPostCommand<GetClientAccountsRequest, GetClientAccountsCommandResult>
    {
        /// <summary>
        /// Paging defaults to pageNumber 1 and pageSize 10; a null userId is passed through to the
        /// request unchanged.
        /// </summary>
        public GetClientAccountsCommand(SollarelConnectionInfo sollarelInfo, int? userId, int pageNumber = 1, int pageSize = 10)
            : base(sollarelInfo, "GetClientAccounts", GetPayload(sollarelInfo, userId, pageNumber, pageSize))
        {
        }

        private static byte[] GetPayload(SollarelConnectionInfo sollarelInfo, int? userId, int pageNumber, int pageSize)
        {
            // Checked here because evaluating the base constructor's arguments reaches this method
            // before the base can use sollarelInfo.
            if (sollarelInfo == null)
            {
                throw new ArgumentNullException(nameof(sollarelInfo));
            }

            IScMobileDeviceInfo deviceInfo = DependencyResolver.Container.Resolve<IScMobileDeviceInfo>();
            
            GetClientAccountsRequest request = new GetClientAccountsRequest(sollarelInfo, userId, deviceInfo, pageNumber, pageSize);
            return SerializePayload(request, sollarelInfo.ContentType);
        }
    }

    [DataContract(Name = "Account", Namespace = "")]
    [XmlRoot("Account")]
    public class Account
    {
        [DataMember(Name = "DisplayName")]
        [XmlElement ("DisplayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "UserId")]
        [XmlElement("UserId")]
        public int UserId { get; set; }

        [DataMember(Name = "UserRole")]
        [XmlElement("UserRole")]
        public string UserRole { get; set; }
    }

    [DataContract(Name = "GetClientAccountsApiResponseModel", Namespace = "")]
    [XmlRoot("GetClientAccountsApiResponseModel")]
    public class GetClientAccountsCommandResult
    {
        [DataMember(Name = "Account")]
        [XmlElement("Account")]
        public Account Account { get; set; }

        /// <summary>
        /// In XML, each list item is an element named MobileClientAccountModel inside
        /// ClientAccounts, not MobileClientAccount.
        /// </summary>
        [DataMember(Name = "ClientAccounts")]
        [XmlArray("ClientAccounts")]
        [XmlArrayItem("MobileClientAccountModel", typeof(MobileClientAccount))]
        public List<MobileClientAccount> ClientAccounts { get; set; }

        [DataMember(Name = "Total")]
        [XmlElement("Total")]
        public int Total { get; set; }
    }
}
