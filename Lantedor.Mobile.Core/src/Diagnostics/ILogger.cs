/*
 * Contract for a logging back end, with one method per trace level that each take a message and
 * its format arguments.
 */
namespace Lantedor.Mobile.Core.Diagnostics
{
    public interface ILogger
    {
        void TraceError(string message, params object[] argumentss);
        void TraceDebug(string message, params object[] argumentss);
        void TraceInformation(string message, params object[] argumentss);
        void TraceWarning(string message, params object[] argumentss);
    }
}
