using System.Threading.Tasks;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.RestApi;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels
{
    /// <summary>
    /// Base class for Sollarel view models
    /// </summary>
    public abstract class SollarelViewModelBase
    {
        /// <summary>
        /// Instance of the persistent data store.
        /// </summary>
        [Dependency]
        public IPersistentStore PersistentStore { get; set; }

        /// <summary>
        /// Instance of the authentication provider.
        /// </summary>
        [Dependency]
        protected IAuthenticationProvider AuthenticationProvider { get; set; }

        /// <summary>
        /// Instance of the Sollarel authentication provider.
        /// </summary>
        protected ISollarelAuthenticationProvider SollarelAuthenticationProvider
            => AuthenticationProvider as ISollarelAuthenticationProvider;

        /// <summary>
        /// Instance of the portal API provider.
        /// </summary>
        [Dependency]
        protected IPortalApiProvider PortalApi { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        protected SollarelViewModelBase()
        {
            // Dependencies are injected in the base constructor, so they are already set when a
            // derived constructor body runs.
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// Cancels the async operation
        /// </summary>
        public virtual void Cancel()
        {
        }

        /// <summary>
        /// Cancels the async operation
        /// </summary>
        public virtual Task CancelAsync()
        {
            // The default has nothing to wait for and returns a completed task.
            return Task.FromResult(0);
        }
    }
}
