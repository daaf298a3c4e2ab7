/*
 * Pairs a preprocessor symbol name with whether that symbol is defined.
 */
namespace Lantedor.Mobile.Core.Services.Environments.PreProcessorSymbols.Detectors
{
    public interface IPreProcessorSymbolDetector
    {
        string Symbol { get; }

        bool IsDefined { get; }
    }
}
