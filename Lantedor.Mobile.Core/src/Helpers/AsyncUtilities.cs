using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Helpers
{
    /// <summary>
    /// This class contain functions that are meant to help converting some methods into async one.
    /// </summary>
    public class AsyncUtilities
    {
        /// <summary>
        /// This function will wrap an action into an async one.
        /// </summary>
        public static async Task WrapIntoAsync(Action action)
        {
            // There is no await, so the action runs synchronously before the task is returned. Its
            // exceptions end up in the task instead of being thrown at the call.
            action();
        }

        /// <summary>
        /// This function will wrap a function into an async one.
        /// </summary>
        public static async Task<T> WrapIntoAsync<T>(Func<T> func)
        {
            return func();
        }
    }
}
