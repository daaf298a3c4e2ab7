using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.V2.RestApi;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2
{
    /// <summary>
    /// Records an account activity on the portal: POST {portal}/api/account/trace/{activity}, for
    /// example api/account/trace/logon. It gives up after 30 seconds, whatever the token says.
    /// </summary>
    public class TraceAccountActivityCommand : SollarelRestApiPostCommand<TraceAccountActivityRequest, TraceAccountActivityCommandResult>
    {
        /// <summary>
        /// The activity name is lowercased with the invariant culture so the route does not change
        /// under cultures such as Turkish; a value named Logon gives api/account/trace/logon.
        /// GetPayload runs before the base constructor, so a null sollarelInfo throws
        /// ArgumentNullException first.
        /// </summary>
        public TraceAccountActivityCommand(SollarelConnectionInfo sollarelInfo, int accountId, string accountName, TraceableActivity activity)
            : base(TimeSpan.FromSeconds(30), sollarelInfo, $"api/account/trace/{activity.ToString().ToLowerInvariant()}", GetPayload(sollarelInfo, accountId, accountName))
        {
        }

        private static byte[] GetPayload(SollarelConnectionInfo sollarelInfo, int accountId, string accountName)
        {
            if (sollarelInfo == null)
                throw new ArgumentNullException(nameof(sollarelInfo));

            var request = new TraceAccountActivityRequest
            {
                AccountId = accountId,
                AccountName = accountName,
                Language = sollarelInfo.Language
            };
            // The body is serialized in the content type the connection names.
            return SerializePayload(request, sollarelInfo.ContentType);
        }
    }

    [DataContract(Name = "TraceAccountActivityRequest")]
    public class TraceAccountActivityRequest
    {
        [DataMember(Name = "AccountId")]
        public int AccountId { get; set; }

        [DataMember(Name = "AccountName")]
        public string AccountName { get; set; }

        [DataMember(Name = "Language")]
        public string Language { get; set; }
    }

    /// <summary>
    /// The portal answers with an empty model; only the status matters.
    /// </summary>
    [DataContract(Name = "TraceAccountActivityApiResponseModel", Namespace = "")]
    [XmlRoot(ElementName = "TraceAccountActivityApiResponseModel")]
    public class TraceAccountActivityCommandResult
    {
    }
}
