/*
 * Internal check that reports whether anti-debugging protection is still in place.
 */
namespace Lantedor.Mobile.Core.Services.AntiDebugging
{
    internal interface IAntiDebuggingService
    {
        bool IsAntiDebuggingProtectionIntact();
    }
}
