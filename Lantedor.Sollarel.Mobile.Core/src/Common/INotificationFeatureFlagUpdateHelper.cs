/*
 * Supplies a handler whose type matches the provider's LoginSuccessfulHandler event.
 */
using System;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;

namespace Lantedor.Sollarel.Mobile.Core.Common
{
    public interface INotificationFeatureFlagUpdateHelper
    {
        EventHandler<MobileServerLogonSucceeded> LoginSuccessfulEventHandler { get; }
    }
}
