/*
 * Holds a navigation's outcome as a success flag and exception; the generic form adds a typed
 * result and copies its status from an optional inner result.
 */
namespace Lantedor.Mobile.Core.Services
{
    internal class NavigationResult : INavigationResult
    {
        public bool Success { get; init; }

        public Exception Exception { get; init; }
    }

    internal sealed class NavigationResult<T> : NavigationResult, INavigationResult<T>
    {
        /// <summary>
        /// Gets the Results of the modal page.
        /// </summary>
        public T Result { get; }
        public NavigationResult(T result, INavigationResult navigationResult = null)
        {
            Result = result;
            // With no inner result, the outcome counts as unsuccessful with no exception, even
            // when a result value is given.
            if (navigationResult != null)
            {
                Success = navigationResult.Success;
                Exception = navigationResult.Exception;
            }
            else
            {
                Success = false;
                Exception = null;
            }
        }
    }
}
