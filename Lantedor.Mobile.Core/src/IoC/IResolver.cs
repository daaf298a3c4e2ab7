/*
 * Internal producer of one registered object, returned untyped as object.
 */
namespace Lantedor.Mobile.Core.IoC
{
    internal interface IResolver
    {
        object Resolve ();
    }
}
