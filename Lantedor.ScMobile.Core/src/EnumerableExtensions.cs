/*
 * Runs an action on each element of any sequence, in enumeration order, as an extension method.
 */
using System;
using System.Collections.Generic;

namespace Lantedor.ScMobile.Core
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> that, Action<T> action)
        {
            foreach (var element in that)
            {
                action(element);
            }
        }
    }
}
