/*
 * Lets a (result, value) tuple be consumed like a Try-style call with an out value.
 */
namespace Lantedor.Mobile.Core.Extensions;

public static class TupleExtensions
{
    public static bool Out<T>(this (bool result, T value) tuple, out T outValue)
    {
        outValue = tuple.value;
        return tuple.result;
    }
}
