/*
 * SDP media types, written in lowercase as in SDP media lines, with invalid as the first value.
 */
namespace Lantedor.Mobile.Core.SDP
{
    public enum SDPMediaTypesEnum
    {
        invalid,
        audio,
        video,
        application,
        data,
        control,
        image,
        message
    }
}
