/*
 * Writes a heap dump of the running app to the given file path via Android's debug API.
 */
using Android.OS;

namespace Lantedor.Mobile.Core.Android.Diagnostics
{
    public class MemoryDump
    {
        /// <summary>
        /// Logger passes a path under the app's external files directory.
        /// </summary>
        public static void Dump(string fullDestinationPath)
        {
            global::Android.OS.Debug.DumpHprofData(fullDestinationPath);
        }
    }
}
