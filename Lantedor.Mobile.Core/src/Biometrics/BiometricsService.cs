/*
 * Runs biometric authentication one call at a time. It creates a temporary key guarded by
 * biometrics and asks the native service to access that key on the main thread, which succeeds
 * only if the user authenticates. The key is removed after every access attempt. The result is
 * stored with its time, so a later call that passes a reuse span can get it back without prompting
 * again. Unavailability and thrown errors are logged and returned but not stored.
 */
using Microsoft.Extensions.Logging;
using Lantedor.Mobile.Core.Services;
using Lantedor.Mobile.Core.Timers;

namespace Lantedor.Mobile.Core.Biometrics;

internal sealed class BiometricsService : IBiometricsService
{
    private readonly INativeBiometricsService _nativeBiometricsService;
    private readonly IThreadService _threadService;
    private readonly ITimeProvider _timeProvider;
    private readonly ILogger _logger;

    /// <summary>
    /// Allows one authentication at a time; a queued caller runs after the first finishes and can
    /// then reuse the stored result.
    /// </summary>
    private SemaphoreSlim _authenticationLock = new(1, 1);

    /// <summary>
    /// Both are set together after each native access attempt that returns, whether it
    /// authenticated or not.
    /// </summary>
    private DateTime? _lastAuthenticationResultTime = null;
    private BiometricsAuthenticationResult? _lastAuthenticationResult = null;

    public BiometricsService(INativeBiometricsService nativeBiometricsService,
                            IThreadService threadService,
                            ILogger<BiometricsService> logger,
                            ITimeProvider timeProvider)
    {
        _nativeBiometricsService = nativeBiometricsService;
        _threadService = threadService;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    public async Task<BiometricsAuthenticationResult> AuthenticateAsync(
        BiometricsAuthenticationConfig? biometricsAuthenticationConfig = null)
    {
        await _authenticationLock.WaitAsync();
        try
        {
            return await InternalAuthenticateAsync(biometricsAuthenticationConfig);
        }
        finally
        {
            _authenticationLock.Release();
        }
    }

    public bool IsAvailable()
    {
        var availability = _nativeBiometricsService.Availability;
        var areBiometricsAvailable = availability == BiometricsAvailability.Available;
        _logger.LogInformation("Biometrics Availability evaluated to {AreBiometricsAvailable} with state {BiometricsAvailabilityState}", areBiometricsAvailable, availability);
        return areBiometricsAvailable;
    }

    private BiometricsAuthenticationResult CreateFailedAuthenticatedResult(string errorMessage, Exception? exceptionThrown = null)
    {
        _logger.LogError(exceptionThrown, errorMessage);
        return new BiometricsAuthenticationResult(Authenticated: false, ErrorMessage: errorMessage, ExceptionThrown: exceptionThrown);
    }

    private async Task<BiometricsAuthenticationResult> InternalAuthenticateAsync(BiometricsAuthenticationConfig? biometricsAuthenticationConfig = null)
    {
        // Reuse only happens when the current caller passes a span; a null config or null span
        // always goes on to the availability check.
        var authenticationResultReuseTimeSpan = biometricsAuthenticationConfig?.AuthenticationResultReuseTimeSpan;
        
        if (_lastAuthenticationResultTime is not null &&
            _lastAuthenticationResult is not null &&
            authenticationResultReuseTimeSpan is not null)
        {
            // Example: a result stored at 10:00:00 with a 30 second span is reused up to and
            // including 10:00:30, after which a new prompt is needed.
            var hasValidationOccuredWithinTimeSpan = _lastAuthenticationResultTime + authenticationResultReuseTimeSpan >= _timeProvider.Now;
            
            if (hasValidationOccuredWithinTimeSpan)
            {
                return _lastAuthenticationResult;
            }
        }

        var areBiometricsAvailable = IsAvailable();
        
        if (!areBiometricsAvailable)
        {
            return CreateFailedAuthenticatedResult(errorMessage: "Biometrics are not available on the device", exceptionThrown: null);
        }

        // A fresh GUID gives each attempt its own key name.
        var secretKeyName = Guid.NewGuid().ToString();

        try
        {
            _nativeBiometricsService.CreateKeyProtectedByBiometricAuthentication(secretKeyName);
        }
        catch (Exception exc)
        {
            return CreateFailedAuthenticatedResult(errorMessage: "Biometrics secret key creation failed", exceptionThrown: exc);
        }

        BiometricsAuthenticationResult authenticationResult;

        try
        {
            // The native access runs on the main thread and returns its own result, which may
            // report failure without throwing.
            authenticationResult = await _threadService.InvokeOnMainThreadAsync(() =>
                _nativeBiometricsService.AccessProtectedKeyAsync(
                    secretKeyName, 
                    biometricsAuthenticationConfig));
        }
        catch (Exception exc)
        {
            return CreateFailedAuthenticatedResult(errorMessage: "Biometrics Authentication threw trying to access the SecretKey", exceptionThrown: exc);
        }
        finally
        {
            // Removal is tried on every path once the key exists; a removal error is only logged
            // and does not change the result.
            try
            {
                _nativeBiometricsService.RemoveProtectedKey(secretKeyName);
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "Unable to remove secret key used for Biometrics Authentication");
            }
        }

        _lastAuthenticationResultTime = _timeProvider.Now;
        _lastAuthenticationResult = authenticationResult;

        // A failed native result carries its message instead of throwing, so it is logged here as
        // well.
        if (!string.IsNullOrEmpty(authenticationResult.ErrorMessage))
        {
            _logger.LogError(authenticationResult.ExceptionThrown, authenticationResult.ErrorMessage);
        }

        return authenticationResult;
    }
}
