/*
 * Internal read-only locale string supplied by the native platform.
 */
namespace Lantedor.Mobile.Core.Services
{
    internal interface INativeLocaleProvider
    {
        string Locale { get; }
    }
}
