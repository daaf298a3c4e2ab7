using System;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// When Success is false, Exception may hold what went wrong; it is nullable.
    /// </summary>
    public interface INavigationResult
    {
        /// <summary>
        /// Success
        /// </summary>
        /// <remarks>
        /// Whether or not the page popped successfully
        /// </remarks>
        bool Success { get; }

        /// <summary>
        /// Exception
        /// </summary>
        /// <remarks>
        /// The exception that occured during the GoBackAsync operation
        /// </remarks>
        Exception? Exception { get; }
    }
}
