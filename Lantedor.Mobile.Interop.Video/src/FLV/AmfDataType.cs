/*
 * Gives each AMF data type name an explicit numeric code, so a number cast to this enum maps to
 * the member with that value.
 */
namespace Lantedor.Mobile.Interop.Video.FLV
{
    public enum AmfDataType
    {
        Number = 0,
        Boolean = 1,
        String = 2,
        Object = 3,
        Null = 5,
        Undefined = 6,
        Reference = 7,
        MixedArray = 8,
        ObjectEnd = 9,
        Array = 10,
        Date = 11,
        LongString = 12,
        Unsupported = 13
    }
}
