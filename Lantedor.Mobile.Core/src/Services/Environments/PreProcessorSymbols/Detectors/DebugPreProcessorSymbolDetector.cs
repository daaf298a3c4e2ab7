namespace Lantedor.Mobile.Core.Services.Environments.PreProcessorSymbols.Detectors;

/// <summary>
/// A detector for the DEBUG defined symbol.
/// </summary>
/// <remarks>
/// DEBUG symbol can be confusing to developers when setting the solution to production, as it is defined by default.
/// Instead of hardcoding a value (true), we make the DebugPreProcessorSymbolDetector to always return
/// false. This way, it is the same for DEBUG and RELEASE symbols solving the confusion problem.
/// </remarks>
internal class DebugPreProcessorSymbolDetector : IPreProcessorSymbolDetector
{
    public string Symbol => "DEBUG";

    /// <summary>
    /// A constant false, whatever the build configuration, so asking for "DEBUG" never reflects the
    /// compiler symbol.
    /// </summary>
    public bool IsDefined => false;
}
