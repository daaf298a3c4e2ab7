using System;

namespace Lantedor.ScMobile.Core.StartupParams
{
    /// <summary>
    /// This class is intended to be used to handle startup commands. Should be instantiate as singleton
    /// </summary>
    public interface IStartupParamProvider
    {
        /// <summary>
        /// Number of parameters parsed by the last Init.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the value of the given parameter in the input string. Returns false if not found.
        /// </summary>
        Tuple<bool, string> GetParameterAsString(string name);

        /// <summary>
        /// Gets the value of the given parameter in the input string. Returns false if not found.
        /// </summary>
        Tuple<bool, int> GetParameterAsInt(string name);

        /// <summary>
        /// Parses the input; the bool reports success and the string carries the detail.
        /// </summary>
        Tuple<bool, string> Init(string input);

        /// <summary>
        /// Reset the state of the object
        /// </summary>
        void Reset();
    }
}
