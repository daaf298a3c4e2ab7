namespace Lantedor.Mobile.Core.Services.Environments.PreProcessorSymbols.Detectors;

/// <summary>
/// A detector for the RELEASE defined symbol.
/// </summary>
/// <remarks>
/// A RELEASE symbol is NEVER defined. It will always return false. Instead, prefer the PRODUCTION symbol which is
/// always defined.
/// </remarks>
internal class ReleasePreProcessorSymbolDetector : IPreProcessorSymbolDetector
{
    public string Symbol => "RELEASE";

    /// <summary>
    /// A constant false, so checks for RELEASE never pass here.
    /// </summary>
    public bool IsDefined => false;
}
