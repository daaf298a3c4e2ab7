/*
 * Fetches one entity from a mobile server reached through a portal. It first resolves a client
 * account, either by id or by walking user sites and client accounts from a parent or from the
 * root. It then logs in to the mobile server for that account and requests the entity, retrying
 * once after a relogin when the server answers HTTP 401. Only one fetch runs at a time:
 * m_loadEntityCts and m_loadPageTaskCompletionSource are created together under m_lock at the
 * start and cleared in the finally, and the private portal calls read m_loadEntityCts.Token, so
 * they only work while GetSollarelEntityAsync is running. A relogin keeps its own token source and
 * completion source pair; Cancel signals both tokens, while CancelAsync also returns a task that
 * completes once the running fetch and relogin have released their state.
 */
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
  public class SollarelEntityFetchHelper
  {
    /// <summary>
    /// Page size sent to both paged portal queries, for user sites and for client accounts.
    /// </summary>
    private const int MAX_PAGE_SIZE = 50;

    /// <summary>
    /// Non-null exactly while GetSollarelEntityAsync is running; CallInProgress reads this field,
    /// so every exit path must reset it under m_lock.
    /// </summary>
    private CancellationTokenSource m_loadEntityCts;
    /// <summary>
    /// Created and cleared together with m_loadEntityCts and completed with 0 when the fetch ends;
    /// CancelAsync hands out its Task so a caller can wait for the fetch to unwind, and it throws
    /// if the token source is set while this is null.
    /// </summary>
    private TaskCompletionSource<int> m_loadPageTaskCompletionSource;

    /// <summary>
    /// Token for ReLoginAsync, separate from the fetch token; non-null only while ReLogin runs.
    /// </summary>
    private CancellationTokenSource m_reloginCts;
    /// <summary>
    /// Completed in ReLogin's finally; CancelAsync waits on its Task while a relogin is running.
    /// </summary>
    private TaskCompletionSource<int> m_reloginTaskCompletionSource;

    /// <summary>
    /// Guards the four cancellation fields, which the fetch writes and which Cancel and CancelAsync
    /// read from other threads.
    /// </summary>
    private readonly object m_lock = new object();

    public bool CallInProgress => m_loadEntityCts != null;
    /// <summary>
    /// Reset to false at the start of each fetch and set to true by whichever step sees a
    /// cancellation request.
    /// </summary>
    public bool CallWasCancelled { get; private set; }

    /// <summary>
    /// Written only when the entity request gets HTTP 401, and passed by ReLogin as the connection
    /// to renew.
    /// </summary>
    public Guid CurrentMobileConnectionId { get; private set; }

    [Dependency]
    public IPersistentStore PersistentStore { get; set; }

    /// <summary>
    /// Resolved straight from the container in the constructor; the portal calls below use this
    /// instance, not the injected PortalApi property.
    /// </summary>
    public IPortalApiProvider PortalApiProvider { get; private set; }

    [Dependency]
    protected IAuthenticationProvider AuthenticationProvider { get; set; }

    [Dependency]
    protected IPortalApiProvider PortalApi { get; set; }

    /// <summary>
    /// Null when the injected provider does not implement the Sollarel interface; the fetch path
    /// dereferences it without a check.
    /// </summary>
    protected ISollarelAuthenticationProvider SollarelAuthenticationProvider => AuthenticationProvider as ISollarelAuthenticationProvider;

    public SollarelEntityFetchHelper()
    {
      // ResolveAllDependencies afterwards fills the properties marked with Dependency.
      PortalApiProvider = DependencyResolver.Container.Resolve<IPortalApiProvider>();
      m_loadEntityCts = null;
      m_loadPageTaskCompletionSource = null;
      this.ResolveAllDependencies();
    }

    /// <summary>
    /// Only signals the tokens and returns at once; running steps stop at their next token check or
    /// when the awaited call honors the token.
    /// </summary>
    public void Cancel()
    {
      lock (m_lock)
      {
        if (m_reloginCts != null)
        {
          m_reloginCts.Cancel();
        }

        if (m_loadEntityCts != null)
        {
          m_loadEntityCts.Cancel();
        }
      }
    }

    /// <summary>
    /// With nothing running, both parts stay already-completed tasks, so the returned WhenAll task
    /// completes at once.
    /// </summary>
    public Task CancelAsync()
    {
      Task relogin = Task.FromResult(0);
      Task entity = Task.FromResult(0);
      lock (m_lock)
      {
        if (m_reloginCts != null)
        {
          if (m_reloginTaskCompletionSource == null)
          {
            throw new Exception("Inconsistent states: m_reloginCts vs m_reloginTaskCompletionSource");
          }
          // Read under the lock because ReLogin clears this field in its finally, which also takes
          // m_lock.
          Task reloginTask = m_reloginTaskCompletionSource.Task;
          m_reloginCts.Cancel();
          relogin = reloginTask;
        }

        if (m_loadEntityCts != null)
        {
          if (m_loadPageTaskCompletionSource == null)
          {
            throw new Exception("Inconsistent states: m_loadPageCts vs m_loadPageTaskCompletionSource");
          }
          Task loadPageTask = m_loadPageTaskCompletionSource.Task;
          m_loadEntityCts.Cancel();
          entity = loadPageTask;
        }
      }

      return Task.WhenAll(relogin, entity);
    }

    /// <summary>
    /// Returns the mobile connection id and the entity on success. start is a zero-based page index
    /// used only when accountId is null, and accountId takes precedence over parent. Throws
    /// InvalidOperationException if another fetch is running. Failures and cancellation come back
    /// as failed results; exceptions are logged and rethrown.
    /// </summary>
    public async Task<RestApiCommandResult<Tuple<Guid, ISollarelEntity>>> GetSollarelEntityAsync(Guid entityId, int? accountId = null, ISollarelEntity parent = null, int start = 0)
    {
      Guid connectionId;
      lock (m_lock)
      {
        if (CallInProgress)
        {
          throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
        }

        // Both are created inside one lock, so CancelAsync never sees one without the other.
        m_loadEntityCts = new CancellationTokenSource();
        m_loadPageTaskCompletionSource = new TaskCompletionSource<int>();
      }
      // Names the current step for the error logs.
      string currentLevel = string.Empty;
      try
      {
        CallWasCancelled = false;

        RestApiCommandResult<ISollarelEntity> clientAccountOrSiteCommand = null;
        RestApiCommandResult<Tuple<Guid, ISollarelEntity>> entityCommand = null;

        SollarelClientAccountEntity currentClientAccount = null;
        
        // Get the actual AccountId
        currentLevel = "GetClientAccount";

        // When an accountId is passed, we directly retrieve the client account by Id
        if (accountId.HasValue)
        {
          clientAccountOrSiteCommand = await GetClientAccountById(accountId.Value).ConfigureAwait(false);
        }
        // otherwise we navigate from the client accounts
        else
        {
          clientAccountOrSiteCommand = await GetClientAccountByDefault(parent, start).ConfigureAwait(false);
        }

        // Cancellation is reported as a failed result carrying OperationCanceledException rather
        // than thrown; the state cleared here makes the finally's null check skip the completion
        // source.
        if (m_loadEntityCts.Token.IsCancellationRequested)
        {
          lock (m_lock)
          {
            m_loadEntityCts = null;
            m_loadPageTaskCompletionSource.TrySetResult(0);
            m_loadPageTaskCompletionSource = null;
          }
          CallWasCancelled = true;
          return new RestApiCommandResult<Tuple<Guid, ISollarelEntity>>(new OperationCanceledException("Operation Cancelled"), "");
        }

        // A failed account lookup is passed on with its error and an empty channel id.
        if (clientAccountOrSiteCommand != null && !clientAccountOrSiteCommand.Succeeded)
        {
          Logger.TraceError("channelId: {0} - SollarelEntityFetchHelper( Level:{1}) GetSollarelEntity failed : {2}",
                            clientAccountOrSiteCommand.ChannelId, currentLevel, clientAccountOrSiteCommand.Error);
          return new RestApiCommandResult<Tuple<Guid, ISollarelEntity>>(clientAccountOrSiteCommand.Error, "");
        }

        // Null when the default walk could not settle on one client account, for example several
        // user sites on page 0. Then no login happens, entityCommand stays null, and the "returned
        // null" error below is returned.
        currentClientAccount = clientAccountOrSiteCommand.Result as SollarelClientAccountEntity;
        if (currentClientAccount != null)
        {
          currentLevel = "SecurityCenterEntity";
          // Logs in as the resolved account; the connection id returned keys the connection info
          // used for the entity request.
          RestApiCommandResult<LoginCommandResult> loginCmd = await SollarelAuthenticationProvider.LoginToMobileServerAsync(currentClientAccount.UserId, currentClientAccount.AccountId,
                                                                                                    currentClientAccount.AccountName, m_loadEntityCts.Token).ConfigureAwait(false);
          if (!loginCmd.Succeeded)
          {
            return new RestApiCommandResult<Tuple<Guid, ISollarelEntity>>(loginCmd.Error, loginCmd.ChannelId);
          }
          connectionId = loginCmd.Result.ConnectionId;
          MobileUserConnectionInfo connectionInfo = SollarelAuthenticationProvider.GetConnectionInfo(connectionId);
          if (connectionInfo == null)
          {
            return new RestApiCommandResult<Tuple<Guid, ISollarelEntity>>(new InvalidOperationException("Unable to retrieve the mobile connection info"), loginCmd.ChannelId);
          }
          // The lambda captures connectionId and entityId so the request can be rerun with new
          // connection info after a relogin.
          entityCommand = await ExecuteAsyncWithRetry(m_loadEntityCts.Token, connectionInfo.ConnectionInfo, conInfo => InternalGetSollarelEntityCommand(conInfo, connectionId, entityId)).ConfigureAwait(false);
        }

        if (m_loadEntityCts.Token.IsCancellationRequested)
        {
          lock (m_lock)
          {
            m_loadEntityCts = null;
            m_loadPageTaskCompletionSource.TrySetResult(0);
            m_loadPageTaskCompletionSource = null;
          }
          CallWasCancelled = true;
          return new RestApiCommandResult<Tuple<Guid, ISollarelEntity>>(new OperationCanceledException("Operation Cancelled"), "");
        }

        if (entityCommand != null)
        {
          if (!entityCommand.Succeeded)
          {
            Logger.TraceError("channelId: {0} - SollarelEntityFetchHelper( Level:{1}) GetSollarelEntity failed : {2}",
                              entityCommand.ChannelId, currentLevel, entityCommand.Error);
            return new RestApiCommandResult<Tuple<Guid, ISollarelEntity>>(entityCommand.Error, entityCommand.ChannelId);
          }

          // The successful result already holds the connection id and entity pair; the finally
          // still clears the fetch state.
          return entityCommand;
        }
        lock (m_lock)
        {
          m_loadEntityCts = null;
        }

        return new RestApiCommandResult<Tuple<Guid, ISollarelEntity>>(new Exception($"SollarelEntityListViewModel( Level:{currentLevel}) - GetSollarelEntity returned null"), "");
      }
      catch (Exception ex)
      {
        Logger.TraceError("SollarelEntityListViewModel( Level:{0}) - GetSollarelEntity : {1}", currentLevel, ex);
        // Rethrows the original exception after logging; the finally still runs.
        throw;
      }
      finally
      {
        // Runs on every exit, including the early returns that already cleared state; there the
        // null check skips the completion source.
        lock (m_lock)
        {
          m_loadEntityCts = null;
          if (m_loadPageTaskCompletionSource != null)
          {
            m_loadPageTaskCompletionSource.TrySetResult(0);
          }
          m_loadPageTaskCompletionSource = null;
        }
      }
    }

    /// <summary>
    /// Runs the request once. Only a RestApiResponseException with HTTP 401 triggers ReLogin, which
    /// reruns the request once with the new session; other failures, and a failure of that rerun,
    /// are returned as they are.
    /// </summary>
    protected async Task<RestApiCommandResult<T>> ExecuteAsyncWithRetry<T>(CancellationToken cancellationToken, ConnectionInfo connectionInfo, Func<ConnectionInfo, Task<RestApiCommandResult<T>>> executeAsyncFunc)
    {
      RestApiCommandResult<T> commandResult = await executeAsyncFunc.Invoke(connectionInfo).ConfigureAwait(false);
      if (!commandResult.Succeeded)
      {
        RestApiResponseException exception = commandResult.Error as RestApiResponseException;

        if ((exception != null) && (exception.IsHttpError) && (exception.ErrorCode == 401))
        {
          commandResult = await ReLogin(connectionInfo, executeAsyncFunc);
        }
      }

      return commandResult;
    }

    /// <summary>
    /// A UserSite parent skips the user-site query, and a ClientAccount parent skips both queries
    /// and is returned as it is. Otherwise page start of user sites is fetched, then page start of
    /// the chosen site's client accounts. Example: no parent, one user site with an EndUser role
    /// and one account gives that account; two accounts give a successful result holding null.
    /// </summary>
    private async Task<RestApiCommandResult<ISollarelEntity>> GetClientAccountByDefault(ISollarelEntity parent, int start = 0)
    {
      ISollarelEntity parentEntity = parent;
      SollarelUserSiteEntity currentUserSite = null;
      SollarelClientAccountEntity currentClientAccount = null;
      RestApiCommandResult<Tuple<List<ISollarelEntity>, int>> commandResult = null;
      string currentLevel = string.Empty;

      if (parentEntity != null && parentEntity.SollarelEntityType == SollarelEntityType.UserSite)
      {
        currentUserSite = parentEntity as SollarelUserSiteEntity;
      }
      else if (parentEntity != null && parentEntity.SollarelEntityType == SollarelEntityType.ClientAccount)
      {
        currentClientAccount = parentEntity as SollarelClientAccountEntity;
      }
      
      //Bypass this code if the starting root is a specific client account
      if (currentUserSite == null && currentClientAccount == null)
      {
        currentLevel = "UserSites";
        commandResult = await InternalGetUserSitesCommand(start).ConfigureAwait(false);
        // Only page 0 with exactly one item counts as a choice; a later page holding a single item
        // is never picked.
        if(commandResult.Succeeded && start == 0 && commandResult.Result.Item1.Count == 1)
        {
          currentUserSite = commandResult.Result.Item1[0] as SollarelUserSiteEntity;
        }
      }

      // Sets CallWasCancelled; the caller then sees the same token and returns its own cancelled
      // result.
      if (m_loadEntityCts.Token.IsCancellationRequested)
      {
        CallWasCancelled = true;
        return new RestApiCommandResult<ISollarelEntity>(new OperationCanceledException("Operation Cancelled"), "");
      }

      if (currentUserSite != null)
      {
        currentLevel = "ClientAccounts";
        int userId = currentUserSite.UserId;
        commandResult = await InternalGetClientAccountsCommand(userId, start).ConfigureAwait(false);
        // Even a single client account is picked only for an EndUser role; other roles give a null
        // result.
        if (commandResult.Succeeded && start == 0 && commandResult.Result.Item1.Count == 1 && currentUserSite.UserRole == SollarelUserRole.EndUser)
        {
          //Account has right to access the system directly so we can connect on the only client account for this user (end user)
          currentClientAccount = commandResult.Result.Item1[0] as SollarelClientAccountEntity;
        }
      }

      // commandResult holds the last query run, so a failed user-site query, or a failed
      // client-account query, is reported; it stays null when the parent was a client account.
      if ((commandResult != null) && !commandResult.Succeeded)
      {
        Logger.TraceError("SollarelEntityFetchHelper( Level:{0}) GetClientAccountByDefault failed : {1}", currentLevel, commandResult.Error);
        return new RestApiCommandResult<ISollarelEntity>(commandResult.Error, "");
      }

      return new RestApiCommandResult<ISollarelEntity>(currentClientAccount, "");
    }

    /// <summary>
    /// A failure is logged and rewrapped with an empty channel id; a success is returned unchanged.
    /// </summary>
    private async Task<RestApiCommandResult<ISollarelEntity>> GetClientAccountById(int accountId)
    {
      RestApiCommandResult<ISollarelEntity> clientAccount = null;

      clientAccount = await InternalGetClientAccountByIdCommand(accountId).ConfigureAwait(false);

      if ((clientAccount != null) && !clientAccount.Succeeded)
      {
        Logger.TraceError("SollarelEntityFetchHelper - GetClientAccountById failed: {0}", clientAccount.Error);
        return new RestApiCommandResult<ISollarelEntity>(clientAccount.Error, "");
      }

      return clientAccount;
    }

    private async Task<RestApiCommandResult<ISollarelEntity>> InternalGetClientAccountByIdCommand(int accountId)
    {
      // Any failure also raises the relogin-failed event on the provider before the error is
      // returned. The entity's user id comes from the response's user information, not from the
      // account record.
      RestApiCommandResult<GetClientAccountByIdCommandResult> commandResult = await PortalApiProvider.GetClientAccountByIdAsync(SollarelAuthenticationProvider.CurrentSollarelCredentials, accountId, m_loadEntityCts.Token);

      if (!commandResult.Succeeded)
      {
        SollarelAuthenticationProvider.SendReloginFailedEvent(true, commandResult.Error);
        return new RestApiCommandResult<ISollarelEntity>(commandResult.Error, "");
      }

      MobileClientAccount currentMobileClientAccount = commandResult.Result.ClientAccount;
      ISollarelEntity clientAccount = new SollarelClientAccountEntity(currentMobileClientAccount.AccountId,
                                                                          commandResult.Result.UserInformation.UserId,
                                                                          currentMobileClientAccount.AccountName,
                                                                          currentMobileClientAccount.CameraCount,
                                                                          currentMobileClientAccount.IsAccessibleByParentAccount,
                                                                          SollarelUserRoleConverter.Convert(currentMobileClientAccount.UserRole));
      return new RestApiCommandResult<ISollarelEntity>(clientAccount, "");
    }

    private async Task<RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>> InternalGetClientAccountsCommand(int userId, int pageNumber)
    {
      //Implementation starts the page offset at 1
      int actualPageNumber = pageNumber + 1;

      // The zero-based page index becomes the one-based page the portal expects: 0 becomes 1, 2
      // becomes 3. A failure raises the relogin-failed event before returning.
      RestApiCommandResult<GetClientAccountsCommandResult> commandResult = await PortalApiProvider.GetClientAccountsAsync(SollarelAuthenticationProvider.CurrentSollarelCredentials, userId, m_loadEntityCts.Token, actualPageNumber, MAX_PAGE_SIZE);

      if (!commandResult.Succeeded)
      {
        SollarelAuthenticationProvider.SendReloginFailedEvent(true, commandResult.Error);
        return new RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>(commandResult.Error, "");
      }

      List<MobileClientAccount> mobileClientAccounts = commandResult.Result.ClientAccounts;
      List<ISollarelEntity> sollarelEntities = new List<ISollarelEntity>();

      foreach (MobileClientAccount currentMobileClientAccount in mobileClientAccounts)
      {
        SollarelClientAccountEntity sollarelClientAccountEntity
          = new SollarelClientAccountEntity(currentMobileClientAccount.AccountId, userId, currentMobileClientAccount.AccountName, currentMobileClientAccount.CameraCount,
                                              currentMobileClientAccount.IsAccessibleByParentAccount, SollarelUserRoleConverter.Convert(currentMobileClientAccount.UserRole));
        sollarelEntities.Add(sollarelClientAccountEntity);
      }

      // Total across all pages as reported by the portal, not the count of this page.
      int total = commandResult.Result.Total;

      return new RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>(new Tuple<List<ISollarelEntity>, int>(sollarelEntities, total), "");
    }

    /// <summary>
    /// On a 401 it records connectionId so ReLogin knows which mobile connection to renew; the
    /// error is then returned for ExecuteAsyncWithRetry to inspect.
    /// </summary>
    private async Task<RestApiCommandResult<Tuple<Guid, ISollarelEntity>>> InternalGetSollarelEntityCommand(ConnectionInfo connectionInfo, Guid connectionId, Guid entityId)
    {
      RestApiCommandResult<IEntity> cmd = await new GetEntityCommand(connectionInfo, entityId).ExecuteAsync();
      if (!cmd.Succeeded)
      {
        RestApiResponseException exception = cmd.Error as RestApiResponseException;

        if ((exception != null) && (exception.IsHttpError) && (exception.ErrorCode == 401))
        {
          CurrentMobileConnectionId = connectionId;
        }

        return new RestApiCommandResult<Tuple<Guid, ISollarelEntity>>(cmd.Error, "");
      }

      SollarelSecurityCenterEntity scEntity = new SollarelSecurityCenterEntity(cmd.Result);

      return new RestApiCommandResult<Tuple<Guid, ISollarelEntity>>(new Tuple<Guid, ISollarelEntity>(connectionId, scEntity), "");
    }

    private async Task<RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>> InternalGetUserSitesCommand(int pageNumber)
    {
      //Implementation starts the page offset at 1
      int actualPageNumber = pageNumber + 1;

      // Same page conversion and failure handling as the client-account query, without a user id.
      RestApiCommandResult<GetUserSitesCommandResult> commandResult = await PortalApiProvider.GetUserSitesAsync(SollarelAuthenticationProvider.CurrentSollarelCredentials, m_loadEntityCts.Token, actualPageNumber, MAX_PAGE_SIZE);

      if(!commandResult.Succeeded)
      {
        SollarelAuthenticationProvider.SendReloginFailedEvent(true, commandResult.Error);
        return new RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>(commandResult.Error, "");
      }

      List<MobileUserSites> mobileUserSites = commandResult.Result.UserSites;
      List<ISollarelEntity> sollarelEntities = new List<ISollarelEntity>();

      foreach (MobileUserSites currentMobileUserSite in mobileUserSites)
      {
        SollarelUserSiteEntity sollarelUserSiteEntity
          = new SollarelUserSiteEntity(currentMobileUserSite.AccountId, currentMobileUserSite.AccountName, currentMobileUserSite.IsAccountSuspended, currentMobileUserSite.IsActive,
                                         currentMobileUserSite.LastLogonDate, currentMobileUserSite.PersonId, currentMobileUserSite.UserId, currentMobileUserSite.UserName, SollarelUserRoleConverter.Convert(currentMobileUserSite.UserRole));
        sollarelEntities.Add(sollarelUserSiteEntity);
      }

      // Total across all pages as reported by the portal, not the size of this page.
      int total = commandResult.Result.Total;

      return new RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>(new Tuple<List<ISollarelEntity>, int>(sollarelEntities, total), "");
    }

    /// <summary>
    /// Renews the session with ReLoginAsync, then builds a ConnectionInfo that keeps the failed
    /// one's username, password and server information with the new session id. It reruns the
    /// request once by calling executeAsyncFunc directly, not through ExecuteAsyncWithRetry, so
    /// there is no further retry.
    /// </summary>
    private async Task<RestApiCommandResult<T>> ReLogin<T>(ConnectionInfo failedConnectionInfo, Func<ConnectionInfo, Task<RestApiCommandResult<T>>> executeAsyncFunc)
    {
      RestApiCommandResult<LoginCommandResult> loginCmd;
      ConnectionInfo newConnectionInfo;

      lock (m_lock)
      {
        // Set before the call so that Cancel and CancelAsync can reach the relogin while it runs.
        m_reloginTaskCompletionSource = new TaskCompletionSource<int>();
        m_reloginCts = new CancellationTokenSource();
      }

      try
      {
        // The relogin uses its own token, so cancelling the fetch token alone does not stop
        // ReLoginAsync. Cancel and CancelAsync cancel both. It sits in the try so that a throw
        // from it still clears the relogin state below.
        loginCmd = await AuthenticationProvider.ReLoginAsync(CurrentMobileConnectionId, failedConnectionInfo, m_reloginCts.Token).ConfigureAwait(false);

        // Checked after the call returns, so a cancel is reported even when the relogin itself
        // succeeded.
        if (m_reloginCts.Token.IsCancellationRequested)
        {
          CallWasCancelled = true;
          return new RestApiCommandResult<T>(new OperationCanceledException("Operation Cancelled"), "");
        }

        if (!loginCmd.Succeeded)
        {
          return new RestApiCommandResult<T>(loginCmd.Error, "");
        }
      }
      finally
      {
        // Copied out under the lock and completed after it, so continuations that TrySetResult may
        // run synchronously do not run while m_lock is held.
        TaskCompletionSource<int> reloginTaskCompletionSource;
        lock (m_lock)
        {
          reloginTaskCompletionSource = m_reloginTaskCompletionSource;
          m_reloginCts = null;
          m_reloginTaskCompletionSource = null;
        }
        reloginTaskCompletionSource.TrySetResult(0);
      }

      // Reached only after a successful relogin, because every other path returns inside the try.
      newConnectionInfo = new ConnectionInfo(new MobileSession(failedConnectionInfo.MobileSession.Username, failedConnectionInfo.MobileSession.Password, loginCmd.Result.SessionId),
                                             failedConnectionInfo.ServerInformation);

      return await executeAsyncFunc.Invoke(newConnectionInfo).ConfigureAwait(false);
    }
  }
}
