/*
 * Outcome of a biometric attempt: a success flag, error text, and any exception caught along the
 * way.
 */
namespace Lantedor.Mobile.Core.Biometrics;

public sealed record BiometricsAuthenticationResult(bool Authenticated,
                                                     string ErrorMessage,
                                                     Exception? ExceptionThrown = null);
