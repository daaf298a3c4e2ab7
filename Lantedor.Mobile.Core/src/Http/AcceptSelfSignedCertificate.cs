/*
 * User choices for a self-signed certificate; the members after Never are aliases that reuse the
 * values of NotNow, ThisTime and Always.
 */
namespace Lantedor.Mobile.Core.Http
{
    public enum AcceptSelfSignedCertificate
    {
        NotNow,
        ThisTime,
        Always,
        Never,
        Default = NotNow,
        No = NotNow,
        YesOnce = ThisTime,
        Session = ThisTime,
        YesAlways = Always
    }
}
