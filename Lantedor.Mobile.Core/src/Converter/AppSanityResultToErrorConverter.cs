using Lantedor.Mobile.Core.Services;
using Lantedor.Resources;

namespace Lantedor.Mobile.Core.Converter;

/// <summary>
/// The message shown to the user for a failed app sanity check; none for AllPassed.
/// </summary>
public sealed class AppSanityResultToErrorConverter
{
    public string? Convert(AppSanityCheckResult result) =>
        result == AppSanityCheckResult.AllPassed ? null : ResourcesProvider.GetString($"STE_MESSAGE_ERROR_APP_SANITY_{result}".ToUpperInvariant());
}
