/*
 * Browses Sollarel entities one page at a time. LoadPageAsync takes an optional parent, a start
 * offset and search text. Entities, TotalEntities, CallInProgress and CallWasCancelled report the
 * state. Cancel, CancelAsync and the two clear methods stop or reset it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels
{
    public interface ISollarelEntityListViewModel
    {
        SollarelEntityBrowserLevel CurrentLevel { get; }

        ISollarelEntity ParentEntity { get; }

        IList<ISollarelEntity> Entities { get; }

        Guid CurrentMobileConnectionId { get; }

        bool CallInProgress { get; }

        bool CallWasCancelled { get; }

        int PageSize { get; set; }

        int TotalEntities { get; }

        Task<RestApiCommandResult<EmptyCommandResult>> LoadPageAsync(ISollarelEntity parentEntity = null, int start = 0, string search = null);

        void Cancel();

        Task CancelAsync();

        void Clear();

        void ClearEntities();
    }
}
