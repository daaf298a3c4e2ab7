/*
 * The same Once/Always choice as the Http AcceptedType, in another namespace.
 */
namespace Lantedor.ScMobile.Core.Common
{
    public enum AcceptedType
    {
        Once,
        Always
    }
}
