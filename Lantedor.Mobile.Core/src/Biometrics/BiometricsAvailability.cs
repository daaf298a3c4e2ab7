namespace Lantedor.Mobile.Core.Biometrics;

/// <summary>
/// Unknown is the zero value, which an unset field holds.
/// </summary>
public enum BiometricsAvailability
{
    Unknown,
    Available,
    NotAvailable,
    NotEnrolled,
    SecurityUpdateRequired,
}

public interface IBiometricsService
{
    Task<BiometricsAuthenticationResult> AuthenticateAsync(BiometricsAuthenticationConfig? biometricsAuthenticationConfig = null);

    bool IsAvailable();
}
