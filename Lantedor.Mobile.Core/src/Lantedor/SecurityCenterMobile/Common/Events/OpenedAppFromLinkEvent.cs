/*
 * Declares an empty, sealed event type broadcasting a string payload.
 */
using Lantedor.Mobile.Core.Events;

#nullable enable
namespace Lantedor.SecurityCenterMobile.Common.Events;

/// <summary>
/// All behaviour is inherited from BroadcastEvent&lt;string&gt;.
/// </summary>
public sealed class OpenedAppFromLinkEvent : BroadcastEvent<string>
{
}
