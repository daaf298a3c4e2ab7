/*
 * Two-valued choice between accepting once and accepting always.
 */
namespace Lantedor.Mobile.Core.Http
{
    public enum AcceptedType
    {
        Once,
        Always
    }
}
