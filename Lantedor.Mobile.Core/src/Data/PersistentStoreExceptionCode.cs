/*
 * Values that tell apart the kinds of failure in the persistent store.
 */
namespace Lantedor.Mobile.Core.Data
{
    public enum PersistentStoreExceptionCode
    {
        IncorrectType,
        TypeNotSupported,
        GeneralError,
        NotSupportedSerializerType
    }
}
