using Lantedor.Mobile.Core.Biometrics;

namespace Lantedor.Mobile.Core.Services;

/// <summary>
/// The platform's biometric prompt and the key it protects.
/// </summary>
public interface INativeBiometricsService
{
    BiometricsAvailability Availability { get; }

    void CreateKeyProtectedByBiometricAuthentication(string keyName);

    Task<BiometricsAuthenticationResult> AccessProtectedKeyAsync(string keyName, BiometricsAuthenticationConfig authenticationConfig);

    void RemoveProtectedKey(string keyName);
}
