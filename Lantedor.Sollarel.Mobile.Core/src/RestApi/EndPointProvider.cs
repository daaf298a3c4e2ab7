using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
    /// <summary>
    /// Finds the Sollarel services through the locator service. The locator is the one in the
    /// stored SollarelSettings (custom test-mode locator, else white label, else default). Each
    /// address is asked once per locator; changing the locator starts afresh.
    /// </summary>
    public class EndPointProvider : IEndPointProvider
    {
        private const string PortalResourceName = "portal";
        private const string StsResourceName = "sts";
        private const string MobilePushApiResourceName = "mobilepushapi";
        private const string NotificationFilterResourceName = "notificationfilter";

        private readonly object m_lock = new object();
        private readonly Dictionary<string, SollarelEndPoint> m_endPoints = new Dictionary<string, SollarelEndPoint>();
        private Uri m_locatorUri;

        [Dependency]
        private ILocationServiceProxy LocationServiceProxy { get; set; }

        /// <summary>
        /// Fills the [Dependency] property LocationServiceProxy from the container before any
        /// lookup can use it.
        /// </summary>
        public EndPointProvider()
        {
            this.ResolveAllDependencies();
        }

        public async Task<SollarelEndPoint> GetEndPointAsync(string resourceName)
        {
            // The locator is read from the store on every call, so a locator change in the
            // settings applies to the next lookup.
            var locatorUri = GetLocatorUri();

            lock (m_lock)
            {
                // Locators are compared as strings. On the first call or after a change, the
                // cached addresses are dropped and the proxy is pointed at the new locator.
                if (m_locatorUri == null || m_locatorUri.ToString() != locatorUri.ToString())
                {
                    m_endPoints.Clear();
                    m_locatorUri = locatorUri;
                    LocationServiceProxy.BaseAddress = locatorUri;
                }

                if (m_endPoints.TryGetValue(resourceName, out var known))
                {
                    return known;
                }
            }

            // The lock is not held over this call, so several lookups of a name not yet cached may
            // each ask the service, and the answer stored last stays.
            var result = await LocationServiceProxy.GetSollarelApiEndPointAsync(resourceName).ConfigureAwait(false);
            // A failure is not cached, so the next call asks again. The proxy error becomes the
            // inner exception.
            if (!result.Succeeded)
            {
                Logger.TraceWarning("channelId: {0} - EndPointProvider: no end point for {1}", result.ChannelId, resourceName);
                throw new SollarelEndPointException($"Could not locate the {resourceName} service.", result.Error);
            }

            var endPoint = new SollarelEndPoint { ResourceName = resourceName, RestUrl = result.Result.RestUrl };
            lock (m_lock)
            {
                m_endPoints[resourceName] = endPoint;
            }
            return endPoint;
        }

        public Task<SollarelEndPoint> GetPortalEndPointAsync()
        {
            return GetEndPointAsync(PortalResourceName);
        }

        public Task<SollarelEndPoint> GetStsEndPointAsync()
        {
            return GetEndPointAsync(StsResourceName);
        }

        public Task<SollarelEndPoint> GetMobilePushApiEndPointAsync()
        {
            return GetEndPointAsync(MobilePushApiResourceName);
        }

        public Task<SollarelEndPoint> GetNotificationFilterEndPointAsync()
        {
            return GetEndPointAsync(NotificationFilterResourceName);
        }

        private static Uri GetLocatorUri()
        {
            SollarelSettings settings = null;
            if (DependencyResolver.Container.TryResolve(out IPersistentStore persistentStore))
            {
                settings = persistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);
            }
            // When no store is registered or nothing is saved under the key, a fresh
            // SollarelSettings supplies the default locator.
            return (settings ?? new SollarelSettings()).LocatorServiceUri;
        }
    }
}
