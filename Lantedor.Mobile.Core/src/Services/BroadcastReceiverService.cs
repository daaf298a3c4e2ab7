/*
 * Receives permission-guarded broadcasts and republishes them as TelecomMessage events. The
 * PAYLOADTYPE extra must be a string to become Message, and the whole extras bundle is passed
 * along as Extra. Broadcasts whose payload is missing or not a string raise no event.
 */
using Android.Content;
using Android.OS;
using Android.Util;
using Lantedor.Mobile.Core.Extensions;

namespace Lantedor.Mobile.Core.Services;

public class TelecomMessage
{
    public String? Message { get; set; }

    public Bundle? Extra { get; set; }
}

[BroadcastReceiver(
    Enabled = true,
    Permission = BroadcastPermission,
    Exported = true)]

public class BroadcastReceiverService : BroadcastReceiver
{
    /// <summary>
    /// The receiver attribute uses this permission, so only senders holding it can deliver
    /// broadcasts here.
    /// </summary>
    public const string BroadcastPermission = "com.lantedor.platformmobile.permission.BROADCAST";
    public const string BroadcastWebRtcIntentKeyForeground = "com.lantedor.platformmobile.webrtc.foreground";
    public const string BroadcastWebRtcIntentKeyBackground = "com.lantedor.platformmobile.webrtc.background";
    public const string BroadcastPayloadKey = "PAYLOADTYPE";
    public const string BroadcastExtraKey = "PAYLOADEXTRA";

    public override void OnReceive(Context? context, Intent? intent)
    {
        Java.Lang.Object? payload = intent?.Extras?.Get(BroadcastPayloadKey);
        // A missing intent, missing extras or missing payload all yield null here and end
        // processing silently.
        if (payload == null || !TryConvertToString(payload, out string? result))
        {
            return;
        }

        OnMessageReceived?.Invoke(this, new TelecomMessage { Message = result, Extra = intent?.Extras });
    }

    bool TryConvertToString(Java.Lang.Object payload, out string? result)
    {
        try
        {
            // A payload that cannot be cast to string throws, is logged at debug level and is
            // reported as false.
            result = (string)payload;
            return true;
        }
        catch (Exception ex)
        {
            Log.Debug(nameof(BroadcastReceiverService), $"Unable to cast payload to string {ex}");
        }
        result = null;
        return false;
    }

    public event EventHandler<TelecomMessage>? OnMessageReceived;
}
