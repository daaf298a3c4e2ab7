/*
 * Disposable connectivity status with Wi-Fi, cellular, connected and internet flags, plus an event
 * raised on change.
 */
using System;

namespace Lantedor.Mobile.Core.Services
{
    public interface IConnectivityService : IDisposable
    {
        bool IsWifi { get; }

        bool IsCellular { get; }

        bool IsConnected { get; }

        bool HasInternet { get; }

        event EventHandler<ConnectivityModifiedEventArgs> ConnectivityModified;
    }
}
