/*
 * Log severity levels rising from Debug, with Disabled as the highest value.
 */
namespace Lantedor.Mobile.Core.Diagnostics
{
    public enum LogType
    {
        Debug,
        Information,
        Warning,
        Error,
        Disabled
    }
}
