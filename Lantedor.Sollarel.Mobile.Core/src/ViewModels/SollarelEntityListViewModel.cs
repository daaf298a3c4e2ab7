/*
 * Pages through a three-level hierarchy for a list view: user sites, then client accounts, then
 * camera entities from a mobile server. LoadPageAsync walks down from the given parent. With no
 * usable parent it fetches user sites and descends when page zero holds exactly one. With a user
 * site it fetches client accounts, auto-selecting a single EndUser account. With a client account
 * it logs in through ExecuteAsyncWithRetry and lists entities, repeating the request once through
 * ReLogin after an HTTP 401. A non-null m_loadPageCts, guarded by m_lock, marks a load in progress
 * and blocks Clear, ClearEntities and a second load; Cancel and CancelAsync signal the load and
 * re-login tokens.
 */
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.RestApi.Commands;
using Lantedor.Sollarel.Mobile.Core.Authentication;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels
{
  public class SollarelEntityListViewModel : SollarelViewModelBase, ISollarelEntityListViewModel
  {
    /// <summary>
    /// Created at the start of LoadPageAsync and set back to null on every exit path;
    /// CallInProgress is derived only from this field, and its token is passed to every portal and
    /// entity request of the load.
    /// </summary>
    CancellationTokenSource m_loadPageCts;
    /// <summary>
    /// Completed with 0 in LoadPageAsync's finally block, or earlier on some cancel paths, so that
    /// the task handed out by CancelAsync finishes only once the load has unwound.
    /// </summary>
    TaskCompletionSource<int> m_loadPageTaskCompletionSource;

    /// <summary>
    /// Exists only while ReLogin runs; created and cleared together with
    /// m_reloginTaskCompletionSource under m_lock, and cancelled by Cancel and CancelAsync.
    /// </summary>
    CancellationTokenSource m_reloginCts;
    TaskCompletionSource<int> m_reloginTaskCompletionSource;

    /// <summary>
    /// Guards creation, nulling and cancellation of the four token and completion-source fields, so
    /// a check and the following assignment cannot interleave with another thread.
    /// </summary>
    readonly object m_lock = new object();

    #region Filtering
    /// <summary>
    /// Passed to ListRootEntitiesCommand, so the security center level only requests camera
    /// entities.
    /// </summary>
    readonly List<EntityType> m_entityFilter = new List<EntityType>
    {
        EntityType.Camera
    };
    #endregion

    #region Properties
    /// <summary>
    /// Assigned on every exit of LoadPageAsync, including cancel, failure and exception, to the
    /// deepest level the call reached, even when that level's data was not loaded.
    /// </summary>
    public SollarelEntityBrowserLevel CurrentLevel { get; private set; }

    public bool CallInProgress
    {
      get { return (m_loadPageCts != null); }
    }

    /// <summary>
    /// Reset to false at the start of each load; set to true when a cancel check in LoadPageAsync
    /// or ReLogin sees a cancelled token.
    /// </summary>
    public bool CallWasCancelled { get; private set; }

    /// <summary>
    /// Set after a successful load to the connection from the mobile login, or Guid.Empty when the
    /// page holds user sites or client accounts. Also set on a 401 in
    /// InternalGetSecurityCenterEntitiesCommand, because ReLogin passes this value to ReLoginAsync.
    /// </summary>
    public Guid CurrentMobileConnectionId { get; private set; }

    /// <summary>
    /// Replaced by a new list on each successful load, not appended to, so a later page discards
    /// the earlier one.
    /// </summary>
    public IList<ISollarelEntity> Entities { get; private set; }

    /// <summary>
    /// Used as the batch size for both portal requests and as the page size of
    /// ListRootEntitiesCommand.
    /// </summary>
    public int PageSize { get; set; }

    public ISollarelEntity ParentEntity { get; internal set; }

    public IPortalApiProvider PortalApiProvider { get; private set; }
    public int TotalEntities { get; internal set; }
    #endregion
    public SollarelEntityListViewModel(int pageSize)
    {
      ParentEntity = null;
      PageSize = pageSize;
      Entities = new List<ISollarelEntity>();
      // Resolved once here, so the dependency container must already have an IPortalApiProvider
      // registered when the view model is constructed.
      PortalApiProvider = DependencyResolver.Container.Resolve<IPortalApiProvider>();
      m_loadPageCts = null;
      m_loadPageTaskCompletionSource = null;
    }

    #region Public Methods
    public override void Cancel()
    {
      // Only signals the tokens and returns at once; use CancelAsync to wait until the running
      // operations have finished.
      base.Cancel();

      lock (m_lock)
      {
        if (m_reloginCts != null)
        {
          m_reloginCts.Cancel();
        }

        if (m_loadPageCts != null)
        {
          m_loadPageCts.Cancel();
        }
      }
    }

    public override Task CancelAsync()
    {
      // Returns a task that completes when the base cancellation and any running re-login and load
      // have completed their completion sources; with nothing running, the two local tasks are
      // already complete.
      Task baseCancelAsyncTask = base.CancelAsync();

      Task reLoginCancelTask;
      Task loadPageCancelTask;
      lock (m_lock)
      {
        if (m_reloginCts == null)
        {
          reLoginCancelTask = Task.FromResult(0);
        }
        else
        {
          // A token source without its completion source would leave nothing to wait on, so the
          // mismatch throws instead of returning a task that never ends.
          if (m_reloginTaskCompletionSource == null)
          {
            throw new Exception("Inconsistent states: m_reloginCts vs m_reloginTaskCompletionSource");
          }

          // Taken under the lock before cancelling, so the returned task belongs to the operation
          // being cancelled and not to one started later.
          Task cancelReLoginTask = m_reloginTaskCompletionSource.Task;
          m_reloginCts.Cancel();
          reLoginCancelTask = cancelReLoginTask;
        }

        if (m_loadPageCts == null)
        {
          loadPageCancelTask = Task.FromResult(0);
        }
        else
        {
          if (m_loadPageTaskCompletionSource == null)
          {
            throw new Exception("Inconsistent states: m_loadPageCts vs m_loadPageTaskCompletionSource");
          }

          loadPageCancelTask = m_loadPageTaskCompletionSource.Task;
          m_loadPageCts.Cancel();
        }
      }

      // The completion sources are completed with TrySetResult, never faulted or cancelled, so
      // this task completes normally when an operation ends through cancellation.
      return Task.WhenAll(baseCancelAsyncTask, reLoginCancelTask, loadPageCancelTask);
    }

    /// <summary>
    /// Empties the Entities collection and set TotalEntities and ParentEntity to null
    /// </summary>
    /// <exception cref="InvalidOperationException">cannot execute this method while calling webservices.</exception>
    public void Clear()
    {
      lock (m_lock)
      {
        // Entities are replaced during a load, so clearing is refused rather than racing with the
        // assignment in LoadPageAsync.
        if (CallInProgress)
        {
          throw new InvalidOperationException("A command is already in progress. Cancel the current operation before calling this method.");
        }

        Entities.Clear();
        TotalEntities = 0;
        ParentEntity = null;
      }
    }

    /// <summary>
    /// Like Clear, but leaves ParentEntity in place, so the current level's parent is kept.
    /// </summary>
    public void ClearEntities()
    {
      lock (m_lock)
      {
        if (CallInProgress)
        {
          throw new InvalidOperationException("A command is already in progress. Cancel the current operation before calling this method.");
        }
        Entities.Clear();
        TotalEntities = 0;
      }
    }

    /// <summary>
    /// Loads the next page of items, the collection cannot be altered during the call to this method.
    /// </summary>
    /// <exception cref="InvalidOperationException">cannot execute this method while already calling webservices.</exception>
    /// <param name="parent"></param>
    /// <param name="start"></param>
    /// <param name="search"></param>
    /// <returns></returns>
    public async Task<RestApiCommandResult<EmptyCommandResult>> LoadPageAsync(ISollarelEntity parent = null, int start = 0, string search = null)
    {
      // The in-progress check and the creation of the new token source share one lock, so two
      // concurrent callers cannot both start a load.
      lock (m_lock)
      {
        if (CallInProgress)
        {
          throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
        }
        m_loadPageCts = new CancellationTokenSource();
        m_loadPageTaskCompletionSource = new TaskCompletionSource<int>();
      }

      // Tracks the deepest level attempted; every exit copies it into CurrentLevel.
      SollarelEntityBrowserLevel tempEntityBrowserLevel = SollarelEntityBrowserLevel.None;

      try
      {
        CallWasCancelled = false;
        ISollarelEntity currentParent = parent;

        RestApiCommandResult<Tuple<List<ISollarelEntity>, int>> result = null;
        SollarelUserSiteEntity currentUserSite = null;
        SollarelClientAccountEntity currentClientAccount = null;

        // A parent of any other entity type leaves both locals null and is handled like no parent,
        // starting again from user sites.
        if ((currentParent != null) && (currentParent.SollarelEntityType == SollarelEntityType.UserSite))
        {
          currentUserSite = currentParent as SollarelUserSiteEntity;
        }
        else if ((currentParent != null) && (currentParent.SollarelEntityType == SollarelEntityType.ClientAccount))
        {
          currentClientAccount = currentParent as SollarelClientAccountEntity;
        }

        //step 1
        //get the root user sites if needed (no parent or detected EndUser's <Client, UserSite> pair)

        // This user don't have any userSite
        if ((currentUserSite == null) && (currentClientAccount == null))
        {
          /*
          We are at the top of the hierarchy and have no parent. Either the account we are connected to is an EndUser and there is no userSite side or it is a SystemAdmin and we need to pull them.
          //*/

          tempEntityBrowserLevel = SollarelEntityBrowserLevel.UserSites;
          // start is passed as a zero-based page number; InternalGetUserSitesCommand turns it into
          // a one-based batch page, so start 0 requests page 1.
          result = await InternalGetUserSitesCommand(pageNumber: start).ConfigureAwait(false);

          // If there is just 1 user userSite, select it
          if (result.Succeeded && start == 0 && result.Result.Item1.Count == 1)
          {
            // A single user site on the first page is descended into within the same call, so the
            // caller can land directly on client accounts.
            currentUserSite = result.Result.Item1[0] as SollarelUserSiteEntity;
          }
        }

        //step 2
        //check if operation was cancelled
        if (m_loadPageCts.Token.IsCancellationRequested)
        {
          // Only the token source is cleared here; the completion source is completed and cleared
          // by the finally block.
          lock (m_lock)
          {
            m_loadPageCts = null;
          }

          CallWasCancelled = true;
          CurrentLevel = tempEntityBrowserLevel;
          return new RestApiCommandResult<EmptyCommandResult>(new OperationCanceledException("Operation Cancelled"), "");
        }

        //step 3
        //Process the ClientAccounts
        if (currentUserSite != null)
        {
          tempEntityBrowserLevel = SollarelEntityBrowserLevel.ClientAccounts;
          int userId = currentUserSite.UserId;
          // The user id of the selected site scopes the client account request.
          result = await InternalGetClientAccountsCommand(userId: userId, pageNumber: start).ConfigureAwait(false);
          if (result.Succeeded)
          {
            // Auto-select if there is only one client account for EndUsers
            if ((start == 0) && (result.Result.Item1.Count == 1) &&
                (currentUserSite.UserRole == SollarelUserRole.EndUser))
            {
              currentClientAccount = result.Result.Item1[0] as SollarelClientAccountEntity;
            }
          }
        }

        //step 4, check if operation was canceled
        if (m_loadPageCts.Token.IsCancellationRequested)
        {
          lock (m_lock)
          {
            m_loadPageCts = null;

            // Completing here and nulling the field makes the finally block skip its own
            // completion.
            m_loadPageTaskCompletionSource.TrySetResult(0);
            m_loadPageTaskCompletionSource = null;
          }
          CallWasCancelled = true;
          CurrentLevel = tempEntityBrowserLevel;
          return new RestApiCommandResult<EmptyCommandResult>(new OperationCanceledException("Operation Cancelled"), "");
        }

        //step 5, Process Security Center entities
        Guid connectionId = Guid.Empty;
        // With no client account, result still holds the user-site or client-account page from the
        // earlier steps.
        if (currentClientAccount != null)
        {
          tempEntityBrowserLevel = SollarelEntityBrowserLevel.SecurityCenterEntity;

          // Logs in for the selected account and lists its entities; the retry helper calls the
          // lambda again with a new session after an HTTP 401.
          RestApiCommandResult<Tuple<Guid, List<ISollarelEntity>, int>> resultSecurityCenterEntities = await ExecuteAsyncWithRetry(m_loadPageCts.Token,
            currentClientAccount.UserId,
            currentClientAccount.AccountId,
            currentClientAccount.AccountName,
             (conInfo, conId) => InternalGetSecurityCenterEntitiesCommand(conInfo, conId, start, search));

          if (resultSecurityCenterEntities.Succeeded)
          {
            connectionId = resultSecurityCenterEntities.Result.Item1;
            // The connection id is split off into a local so result keeps the same shape as the
            // portal levels.
            result = new RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>(new Tuple<List<ISollarelEntity>, int>(resultSecurityCenterEntities.Result.Item2, resultSecurityCenterEntities.Result.Item3), "");
          }
          else
          {
            result = new RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>(resultSecurityCenterEntities.Error, "");
          }
        }

        //step 6, check if operation was canceled
        if (m_loadPageCts.Token.IsCancellationRequested)
        {
          lock (m_lock)
          {
            m_loadPageCts = null;

            m_loadPageTaskCompletionSource.TrySetResult(0);
            m_loadPageTaskCompletionSource = null;
          }
          CallWasCancelled = true;
          CurrentLevel = tempEntityBrowserLevel;
          return new RestApiCommandResult<EmptyCommandResult>(new OperationCanceledException("Operation Cancelled"), "");
        }

        //Step 7, if anything fails, the error information is returned
        if (!result.Succeeded)
        {
          // On failure Entities, TotalEntities and ParentEntity keep their previous values; only
          // CurrentLevel moves.
          CurrentLevel = tempEntityBrowserLevel;
          Logger.TraceError("SollarelEntityListViewModel( Level:{0}) LoadPageAsync failed : {1}", CurrentLevel, result.Error);
          return new RestApiCommandResult<EmptyCommandResult>(result.Error, "");
        }

        //if succeeded, Update the values to the new level
        CurrentMobileConnectionId = connectionId;

        // Example: start 0, an EndUser with one user site and one client account. Step 1 returns
        // one site, step 3 returns one account and selects it, step 5 lists cameras, so Entities
        // holds cameras, ParentEntity is the account and CurrentLevel is SecurityCenterEntity.
        Entities = result.Result.Item1;
        TotalEntities = result.Result.Item2;

        // ParentEntity is the deepest entity selected in this call, explicit or auto-selected.
        if (currentClientAccount != null)
        {
          ParentEntity = currentClientAccount;
        }
        else if (currentUserSite != null)
        {
          ParentEntity = currentUserSite;
        }
        else
        {
          ParentEntity = null;
        }

        lock (m_lock)
        {
          m_loadPageCts = null;
        }
        CurrentLevel = tempEntityBrowserLevel;
        return new RestApiCommandResult<EmptyCommandResult>(EmptyCommandResult.SharedInstance, "");
      }
      catch (Exception e)
      {
        // Records the level reached and logs before rethrowing; the finally block still releases
        // the in-progress state.
        CurrentLevel = tempEntityBrowserLevel;
        Logger.TraceError("SollarelEntityListViewModel( Level:{0}) - LoadPage  failed : {1}",CurrentLevel, e);
        throw;
      }
      finally
      {
        // Runs on every path, so CallInProgress ends false and waiters on CancelAsync resume; the
        // null check covers paths that already completed and cleared the source.
        lock (m_lock)
        {
          m_loadPageCts = null;
          if (m_loadPageTaskCompletionSource != null)
          {
            m_loadPageTaskCompletionSource.TrySetResult(0);
          }
          m_loadPageTaskCompletionSource = null;
        }
      }
    }


    // It is not pretty but in extreme cases a session ID may be expired.
    // This session will be regenerated if required and will execute the query up to 2 times
    protected async Task<RestApiCommandResult<T>> ExecuteAsyncWithRetry<T>(CancellationToken cancellationToken, int userId, int accountId, string accountName, Func<ConnectionInfo, Guid, Task<RestApiCommandResult<T>>> executeAsyncFunc)
    {
      // Performing the Login
      RestApiCommandResult<LoginCommandResult> resultLogin = await SollarelAuthenticationProvider.LoginToMobileServerAsync(userId, accountId, accountName, m_loadPageCts.Token);
      // A failed login is returned as the error without calling executeAsyncFunc.
      if (!resultLogin.Succeeded)
      {
        return new RestApiCommandResult<T>(resultLogin.Error, channelId: "");
      }

      //If the login was a success, get the connection ID and connection info
      Guid connectionId = resultLogin.Result.ConnectionId;
      // The connection info is looked up by the connection id the login returned; without it the
      // request cannot be built.
      MobileUserConnectionInfo connectionInfo = SollarelAuthenticationProvider.GetConnectionInfo(connectionId);
      if (connectionInfo == null)
      {
        return new RestApiCommandResult<T>(exception: new InvalidOperationException("Unable to retrieve the mobile connection info"), channelId: "");
      }

      // Retrieving the information
      RestApiCommandResult<T> result = await executeAsyncFunc(connectionInfo.ConnectionInfo, connectionId).ConfigureAwait(false);

      //If the information failed, verify if it is due the Session expiring and redo if necessary
      if (!result.Succeeded)
      {
        // Only an HTTP 401 leads to ReLogin; any other error is returned unchanged. The re-login
        // result replaces the first one and is not retried again, so the request runs at most
        // twice.
        if (result.Error is RestApiResponseException errorData)
        {
          if (errorData.IsHttpError && errorData.ErrorCode == 401)
          {
            // The wrapper keeps the original connection id while ReLogin supplies a ConnectionInfo
            // carrying the new session.
            result = await ReLogin<T>(connectionInfo.ConnectionInfo,
              conInfo => executeAsyncFunc(conInfo, connectionId)
            );
          }
        }
      }
      return result;
    }

    #endregion
    #region Private Methods



    private async Task<RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>> InternalGetClientAccountsCommand(int userId, int pageNumber)
    {
      // Converts the zero-based page index into the one-based page the portal call receives, e.g.
      // 2 becomes 3.
      int batchPageNumber = pageNumber + 1;
      RestApiCommandResult<GetClientAccountsCommandResult> result = await PortalApiProvider.GetClientAccountsAsync(
        SollarelAuthenticationProvider.CurrentSollarelCredentials, userId, m_loadPageCts.Token, batchPageNumber, PageSize);

      if (!result.Succeeded)
      {
        // A failed portal call raises the re-login-failed event through the authentication
        // provider before the error is returned.
        SollarelAuthenticationProvider.SendReloginFailedEvent(true, result.Error);
        return new RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>(result.Error, "");
      }

      List<MobileClientAccount> clientAccounts = result.Result.ClientAccounts;
      List<ISollarelEntity> convertedList = new List<ISollarelEntity>();
      foreach (MobileClientAccount clientAccount in clientAccounts)
      {
        // The user id comes from the argument, not from the server record, so every account on the
        // page carries the selected site's user id.
        var convertedEntity = new SollarelClientAccountEntity(clientAccount.AccountId,
                                                              userId,
                                                              clientAccount.AccountName,
                                                              clientAccount.CameraCount,
                                                              clientAccount.IsAccessibleByParentAccount,
                                                              SollarelUserRoleConverter.Convert(clientAccount.UserRole));

        convertedList.Add(convertedEntity);
      }
      // Total is the server's count across all pages, not the size of this page.
      int total = result.Result.Total;
      return new RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>(
        new Tuple<List<ISollarelEntity>, int>(convertedList, total), "");
    }

    private async Task<RestApiCommandResult<Tuple<Guid, List<ISollarelEntity>, int>>> InternalGetSecurityCenterEntitiesCommand(ConnectionInfo connectionInfo, Guid connectionId, int start, string search)
    {
      // Uses m_loadPageCts.Token, so this method only works while LoadPageAsync has a load in
      // progress.
      RestApiCommandBase<ListEntitiesCommandResult> command = new ListRootEntitiesCommand(connectionInfo, PageSize, start, m_entityFilter, search);
      RestApiCommandResult<ListEntitiesCommandResult> result = await command.ExecuteAsync(m_loadPageCts.Token);

      if (!result.Succeeded)
      {
        if (result.Error is RestApiResponseException errorData)
        {
          if (errorData.IsHttpError && errorData.ErrorCode == 401)
          {
            // Storing the connection id here lets ReLogin pass it to ReLoginAsync when the retry
            // helper reacts to this 401.
            CurrentMobileConnectionId = connectionId;
          }
        }
        // The error keeps the command's channel id, unlike the portal methods, which pass an empty
        // one.
        return new RestApiCommandResult<Tuple<Guid, List<ISollarelEntity>, int>>(result.Error, result.ChannelId);
      }

      IList<IEntity> entities = result.Result.Children;
      List<ISollarelEntity> convertedEntities = new List<ISollarelEntity>();
      foreach (IEntity entity in entities)
      {
        // Each entity from the command result is wrapped one-to-one, keeping the server's order.
        SollarelSecurityCenterEntity convertedEntity = new SollarelSecurityCenterEntity(entity);
        convertedEntities.Add(convertedEntity);
      }
      int totalEntities = result.Result.TotalEntities;
      return new RestApiCommandResult<Tuple<Guid, List<ISollarelEntity>, int>>(new Tuple<Guid, List<ISollarelEntity>, int>(connectionId, convertedEntities, totalEntities), result.ChannelId);
    }

    private async Task<RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>> InternalGetUserSitesCommand(int pageNumber)
    {
      // Same zero-based to one-based page conversion as for client accounts.
      int batchPageNumber = pageNumber + 1;
      RestApiCommandResult<GetUserSitesCommandResult> result = await PortalApiProvider.GetUserSitesAsync(
        SollarelAuthenticationProvider.CurrentSollarelCredentials, m_loadPageCts.Token, batchPageNumber, PageSize);

      if (!result.Succeeded)
      {
        // As with client accounts, the failure is reported through the re-login-failed event and
        // then returned.
        SollarelAuthenticationProvider.SendReloginFailedEvent(true, result.Error);
        return new RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>(result.Error, "");
      }

      List<MobileUserSites> userSites = result.Result.UserSites;
      List<ISollarelEntity> convertedList = new List<ISollarelEntity>();
      foreach (MobileUserSites userSite in userSites)
      {
        SollarelUserSiteEntity convertedEntity = new SollarelUserSiteEntity(userSite.AccountId,
                                                                              userSite.AccountName,
                                                                              userSite.IsAccountSuspended,
                                                                              userSite.IsActive,
                                                                              userSite.LastLogonDate,
                                                                              userSite.PersonId,
                                                                              userSite.UserId,
                                                                              userSite.UserName,
                                                                              SollarelUserRoleConverter.Convert(userSite.UserRole));
        convertedList.Add(convertedEntity);
      }

      // Total is the server's count of all user sites, used for TotalEntities.
      int total = result.Result.Total;
      return new RestApiCommandResult<Tuple<List<ISollarelEntity>, int>>(
        new Tuple<List<ISollarelEntity>, int>(convertedList, total), "");
    }


    private async Task<RestApiCommandResult<T>> ReLogin<T>(
      ConnectionInfo failedConnectionInfo,
      Func<ConnectionInfo, Task<RestApiCommandResult<T>>> executeAsyncFunc)
    {
      // Both fields are set under the lock so Cancel and CancelAsync see them as a consistent
      // pair.
      lock (m_lock)
      {
        m_reloginTaskCompletionSource = new TaskCompletionSource<int>();
        m_reloginCts = new CancellationTokenSource();
      }

      // The re-login is awaited with its own token, so a cancel during it is checked after it
      // returns.
      RestApiCommandResult<LoginCommandResult> resultLogin = await AuthenticationProvider.ReLoginAsync(CurrentMobileConnectionId, failedConnectionInfo, m_reloginCts.Token).ConfigureAwait(false);

      try
      {
        // A cancelled re-login returns an OperationCanceledException result and does not repeat
        // the request.
        if (m_reloginCts.Token.IsCancellationRequested)
        {
          CallWasCancelled = true;
          return new RestApiCommandResult<T>(new OperationCanceledException("Operation Cancelled"), "");
        }

        if (!resultLogin.Succeeded)
        {
          return new RestApiCommandResult<T>(resultLogin.Error, "");
        }
      }
      finally
      {
        // The completion source is read and the fields cleared under the lock, but it is completed
        // after the lock is released, so continuations that run synchronously on completion do not
        // run while m_lock is held.
        TaskCompletionSource<int> reLoginTaskCompletionSource;

        lock (m_lock)
        {
          reLoginTaskCompletionSource = m_reloginTaskCompletionSource;

          m_reloginCts = null;
          m_reloginTaskCompletionSource = null;
        }

        reLoginTaskCompletionSource.TrySetResult(0);
      }

      //update the connection info since the session ID changed.
      ConnectionInfo connectionInfo = new ConnectionInfo(
        new MobileSession(failedConnectionInfo.MobileSession.Username, failedConnectionInfo.MobileSession.Password, resultLogin.Result.SessionId),
        failedConnectionInfo.ServerInformation);

      // The second attempt's result is returned as is, with no further retry.
      return await executeAsyncFunc(connectionInfo).ConfigureAwait(false);
    }
    #endregion
  }
}
