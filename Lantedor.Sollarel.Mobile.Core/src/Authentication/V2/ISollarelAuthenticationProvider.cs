/*
 * Declares the Sollarel authentication contract on top of IAuthenticationProvider. It exposes the
 * current credentials, looks up connection info per connection id and lists all ids. It raises
 * events when a relogin fails and when a mobile server logon succeeds. It offers async logins to
 * the admin portal, whose result type holds client accounts, and to the mobile server by user and
 * account ids.
 */
namespace Lantedor.Sollarel.Mobile.Core.Authentication.V2
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Lantedor.Mobile.Core.RestApi;
    using Lantedor.ScMobile.Core.Authentication;
    using Lantedor.ScMobile.Core.RestCommands.Xml;
    using Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2;

    /// <summary>
    /// The bool separates portal failures from other failures, and the exception carries the cause.
    /// </summary>
    public delegate void SollarelReloginFailedDelegate(bool isPortalFailure, Exception error);

    public interface ISollarelAuthenticationProvider : IAuthenticationProvider
    {
        ISollarelLoginCredentials CurrentSollarelCredentials { get; }

        event SollarelReloginFailedDelegate ReloginFailed;

        event EventHandler<MobileServerLogonSucceeded> LoginSuccessfulHandler;

        MobileUserConnectionInfo GetConnectionInfo(Guid connectionId);

        void ForceLogout(bool clearPersistentData);

        /// <summary>
        /// Lets code outside the provider raise ReloginFailed with the delegate's own arguments.
        /// </summary>
        void SendReloginFailedEvent(bool isPortalFailure, Exception error);

        Task<RestApiCommandResult<LoginCommandResult>> LoginToMobileServerAsync(int userId, int accountId, string accountName, CancellationToken cancellationToken);

        Task<RestApiCommandResult<GetClientAccountsCommandResult>> LoginToAdminPortalAsync(SollarelLoginCredentials credentials, CancellationToken cancellationToken);

        ICollection<Guid> GetAllConnectionIds();
    }
}
