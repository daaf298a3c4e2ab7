namespace Lantedor.Mobile.Core.Biometrics
{
    /// <summary>
    ///     Config used when invoking the IBiometricsService
    /// </summary>
    public sealed record BiometricsAuthenticationConfig(string Title = "",
                                                         string Reason = "",
                                                         TimeSpan? AuthenticationResultReuseTimeSpan = null);
}
