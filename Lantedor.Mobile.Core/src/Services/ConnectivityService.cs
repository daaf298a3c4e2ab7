using Microsoft.Maui.Networking;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Reads the platform connectivity state on each access. Nothing is cached.
    /// </summary>
    internal sealed class ConnectivityService : IConnectivityService
    {
        /// <summary>
        /// Indicates if the device is connected to the internet. True if is connected to wireless or cellular network and does not consider if connection permits actual data traffic
        /// </summary>
        public bool IsConnected => Connectivity.ConnectionProfiles.IsConnectedToInternet();

        /// <summary>
        /// Indicates if the device is using cellular. True if using cellular but does not consider if connection permits actual data traffic
        /// </summary>
        public bool IsCellular => Connectivity.ConnectionProfiles.IsUsingCellular();

        /// <summary>
        /// Indicates if the device is using wifi. True if using wifi but does not consider if connection permits actual data traffic
        /// </summary>
        public bool IsWifi => Connectivity.ConnectionProfiles.IsUsingWiFi();

        /// <summary>
        /// Indicates if the device has an internet connection via any interface
        /// </summary>
        public bool HasInternet => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// Raised with a null sender.
        /// </summary>
        public event EventHandler<ConnectivityModifiedEventArgs> ConnectivityModified;

        public ConnectivityService()
        {
            // The static platform event keeps this instance alive until Dispose detaches the
            // handler.
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        public void Dispose()
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }

        private void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
        {
            // The arguments are built from the event data, not from the live state this service
            // exposes.
            ConnectivityModified?.Invoke(null, new ConnectivityModifiedEventArgs(e));
        }
    }

    public sealed class ConnectivityModifiedEventArgs
    {
        /// <summary>
        /// Indicates if the device is connected to the internet. True if is connected to wireless or cellular network and does not consider if connection permits actual data traffic
        /// </summary>
        public bool IsConnected { get; }

        /// <summary>
        /// Indicates if the device is using cellular. True if using cellular but does not consider if connection permits actual data traffic
        /// </summary>
        public bool IsCellular { get; }

        /// <summary>
        /// Indicates if the device is using wifi. True if using wifi but does not consider if connection permits actual data traffic
        /// </summary>
        public bool IsWifi { get; }

        /// <summary>
        /// Indicates if the device has an internet connection via any interface
        /// </summary>
        public bool HasInternet { get; }

        /// <summary>
        /// A snapshot of the profiles and access level at the time of the change. The values do not
        /// update afterwards.
        /// </summary>
        public ConnectivityModifiedEventArgs(ConnectivityChangedEventArgs args)
        {
            IsCellular = args.ConnectionProfiles.IsUsingCellular();
            IsWifi = args.ConnectionProfiles.IsUsingWiFi();
            IsConnected = args.ConnectionProfiles.IsConnectedToInternet();
            HasInternet = args.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
