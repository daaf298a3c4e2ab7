/*
 * Internal contract with a single call that terminates the app.
 */
namespace Lantedor.Mobile.Core.Services
{
    internal interface INativeAppKillerService
    {
        void TerminateApp();
    }
}
