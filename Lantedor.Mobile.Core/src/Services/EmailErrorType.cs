/*
 * Classifies email failures as either an unsupported feature or an unknown cause.
 */
namespace Lantedor.Mobile.Core.Services;

public enum EmailErrorType
{
    FeatureNotSupported,
    Unknown
}
