namespace Lantedor.Mobile.Core.Events;

public enum EventThreadOption
{
    CallOnPublisherThread,
    CallOnUIThread,
    CallOnBackgroundThread,
}

/// <summary>Asks the app to terminate itself.</summary>
public sealed class KillAppRequestEvent : BroadcastEvent { }

public sealed class PermissionGrantedEvent : BroadcastEvent<Permissions.PermissionRequest> { }

public sealed class SupportedOrientationsChangeEvent : BroadcastEvent<Mvvm.PageViewModelBase> { }

public sealed class TraceFromNativeRequestedEvent : BroadcastEvent { }

public sealed class ThreatLevelRequestEvent : BroadcastEvent { }

public sealed class RegisterPushTokenEvent : BroadcastEvent<string> { }

public interface IEventAggregator
{
    TEvent GetEvent<TEvent>() where TEvent : BroadcastEventBase;
}

/// <summary>Gives the broadcast events registered in the container.</summary>
internal sealed class EventAggregator(Container.IContainerProvider containerProvider) : IEventAggregator
{
    /// <summary>
    /// With MobileCoreContainer as provider, asking for an unregistered event throws instead of
    /// returning null.
    /// </summary>
    public TEvent GetEvent<TEvent>() where TEvent : BroadcastEventBase => containerProvider.Resolve<TEvent>();
}
