/*
 * Finds all instances of T, by default preferring existing instances when possible.
 */
using System.Collections.Generic;

namespace Lantedor.Mobile.Core.Services
{
    public interface IServiceLocator
    {
        IEnumerable<T> LocateAll<T>(LocateBehavior locateBehavior = LocateBehavior.FindExistingInstancesWhenPossible);
    }
}
