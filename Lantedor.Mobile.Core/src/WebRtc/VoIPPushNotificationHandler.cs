#nullable enable

using System;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Events;
using Lantedor.Mobile.Core.Enums;
using Lantedor.Mobile.Core.Services.WebRtc;
using Microsoft.Extensions.Logging;
using Lantedor.Mobile.Core.Platforms.Android.Services;
using Lantedor.Mobile.Core.Platforms.Android;

namespace Lantedor.Mobile.Core.WebRtc;

/// <summary>
/// Connects push-notification calls to the native call service and completes the pending
/// incoming-call request when the user answers or declines. A hang-up on the tracked call publishes
/// a kill-app request.
/// </summary>
sealed internal class VoIPPushNotificationHandler : IVoIPPushNotificationHandler, IDisposable
{
    readonly IAndroidNativeCallService _androidNativeCallService;
    readonly KillAppRequestEvent _killAppRequestEvent;
    readonly ILogger _logger;

    WebRtcCallDetails? _callDetails;
    TaskCompletionSource<IncomingCallResponseCode>? _incomingCallCompletion;

    public bool IsCallAnswered { get; private set; }

    public VoIPPushNotificationHandler(IAndroidNativeCallService androidNativeCallService, KillAppRequestEvent killAppRequestEvent, ILogger<VoIPPushNotificationHandler> logger)
    {
        _androidNativeCallService = androidNativeCallService;
        // The handler subscribes here and unsubscribes only in Dispose. Without Dispose, the
        // native service keeps this handler reachable and goes on delivering actions to it.
        _androidNativeCallService.CallActionReceived += OnNativeCallServiceActionReceived;
        _killAppRequestEvent = killAppRequestEvent;
        _logger = logger;
    }

    public void Dispose()
    {
        _androidNativeCallService.CallActionReceived -= OnNativeCallServiceActionReceived;
    }

    public void AnswerCall()
    {
        if (_callDetails is null)
        {
            _logger.LogError("Unable to answer call due to missing call details");
            return;
        }

        IsCallAnswered = true;
        _androidNativeCallService.ReportPushNotificationCallAnswered(_callDetails.CallId);
        // The completion is null when the request was already answered. A second answer or decline
        // on the same pending request leaves the first result in place.
        _incomingCallCompletion?.TrySetResult(IncomingCallResponseCode.Accepted);
    }

    public void DeclineCall()
    {
        if (_callDetails is null)
        {
            _logger.LogError("Unable to decline call due to missing call details");
            return;
        }

        IsCallAnswered = false;
        // The result is set only after the native service finishes reporting the decline.
        // ContinueWith runs even if that report faults, so the request still completes as denied.
        _androidNativeCallService.ReportPushNotificationCallDeclinedAsync(_callDetails.CallId)
            .ContinueWith(_ => _incomingCallCompletion?.TrySetResult(IncomingCallResponseCode.DeniedByUser));
    }

    public void Initialize(bool isCallAnswered)
    {
        IsCallAnswered = isCallAnswered;
    }

    public Task<IncomingCallResponseCode> RequestIncomingCallAsync(Guid callId, WebRtcCallDetails callDetails, bool isCallAnswered)
    {
        _callDetails = callDetails;
        IsCallAnswered = isCallAnswered;
        _androidNativeCallService.ProvideIncomingVoIPPushNotificationDetails(callId, callDetails);

        // An already answered call resolves at once and creates no completion source. A later
        // AnswerCall or DeclineCall then only reports to the native service.
        if (isCallAnswered)
        {
            return Task.FromResult(IncomingCallResponseCode.Accepted);
        }

        _incomingCallCompletion = new TaskCompletionSource<IncomingCallResponseCode>();
        return _incomingCallCompletion.Task;
    }


    void OnNativeCallServiceActionReceived(Guid callId, NativeCallAction nativeCallAction)
    {
        // Actions for other call ids are ignored, as is any action received before a request has
        // stored call details.
        if (_callDetails is not null && _callDetails.CallId == callId && nativeCallAction == NativeCallAction.HangUp)
        {
            TerminateApplication();
        }
    }

    public void TerminateApplication()
    {
        _killAppRequestEvent.Publish(false);
    }
}
