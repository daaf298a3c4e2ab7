namespace Lantedor.Mobile.Core.Services.Environments.PreProcessorSymbols.Detectors;

/// <summary>
/// A detector for the PRODUCTION defined symbol.
/// </summary>
/// <remarks>
/// RELEASE symbol is a trap since it is not defined in the project but instead in a config file.
/// We solve this problem by defining our own PRODUCTION symbol.
/// </remarks>
internal class ProductionPreProcessorSymbolDetector : IPreProcessorSymbolDetector
{
    public string Symbol => "PRODUCTION";

    /// <summary>
    /// A constant true, so every build reports PRODUCTION as defined.
    /// </summary>
    public bool IsDefined => true;
}
