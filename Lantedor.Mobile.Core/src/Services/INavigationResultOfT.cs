/*
 * Navigation result with a typed Result; because T is covariant, a result of a derived type can be
 * used where a base type is expected.
 */
namespace Lantedor.Mobile.Core.Services
{
    public interface INavigationResult<out T> : INavigationResult
    {
        T Result { get; }
    }
}
