/*
 * Answers whether a preprocessor symbol, given by name, is defined.
 */
namespace Lantedor.Mobile.Core.Services.Environments.PreProcessorSymbols
{
    public interface IPreProcessorSymbolService
    {
        bool IsDefined(string symbol);
    }
}
