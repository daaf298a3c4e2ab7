/*
 * Logs a user in with a POST to "users?action=login", sending an XML body built from the
 * credentials and the resolved device info, plus a Basic Authorization header. The body is built
 * once in the constructor. The header is rebuilt from the stored credentials each time
 * OnExecuteAsync runs, before the base class sends the request.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using System.Net;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestApi;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.RestCommands
{
    public class LoginCommand : ScMobileRestApiPostCommand<LoginCommandResult>
    {
        private readonly ScMobileLoginCredentials m_scMobileLoginInfo;

        /// <summary>
        /// C# evaluates base constructor arguments left to right, so GetServerUri's null check
        /// throws before GetPayload touches the credentials.
        /// </summary>
        public LoginCommand(ScMobileLoginCredentials scMobileLoginInfo) : base(GetServerUri(scMobileLoginInfo), "users", GetPayload(scMobileLoginInfo))
        {
            m_scMobileLoginInfo = scMobileLoginInfo;
            QueryStringParameters.Add(new KeyValuePair<string, string>("action", "login"));
        }

        protected override async Task<RestApiCommandResult<LoginCommandResult>> OnExecuteAsync(IRestApiRequest restApiRequest, CancellationToken? cancellationToken)
        {
            // Removing any existing Authorization entry first leaves exactly one, the one built
            // below.
            if (restApiRequest.RequestHeaders.ContainsKey("Authorization"))
            {
                restApiRequest.RequestHeaders.Remove("Authorization");
            }

            // For example, user "a" and password "b" give "a:b", which is UTF-8 encoded and
            // Base64'd into "Basic YTpi".
            var authInfo = $"{m_scMobileLoginInfo.Username}:{m_scMobileLoginInfo.Password}";
            var bytes = Encoding.UTF8.GetBytes(authInfo);
            var authHeader = $"Basic {Convert.ToBase64String(bytes)}";

            restApiRequest.RequestHeaders.Add("Authorization", new Collection<string> { authHeader });
            return await base.OnExecuteAsync(restApiRequest, cancellationToken);
        }

        private static byte[] GetPayload(ScMobileLoginCredentials scMobileLoginInfo)
        {
            // Device info comes from the DependencyResolver container, so an IScMobileDeviceInfo
            // must be registered before a LoginCommand is constructed.
            var deviceInfo = DependencyResolver.Container.Resolve<IScMobileDeviceInfo>();
            var login = new LoginXml(scMobileLoginInfo, deviceInfo);

            return Encoding.UTF8.GetBytes(login.ToXml().ToString());
        }

        private static Uri GetServerUri(ScMobileLoginCredentials scMobileLoginInfo)
        {
            if (scMobileLoginInfo == null)
            {
                throw new ArgumentNullException("scMobileLoginInfo");
            }

            return scMobileLoginInfo.ServerUri;
        }

    }
}
