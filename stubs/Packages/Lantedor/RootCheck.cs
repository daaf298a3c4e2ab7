// Stand-in for the maker's Lantedor.Mobile.RootCheck library (is the phone rooted?), not in the
// first commit. Looks for the su binary where rooted Android devices keep it.
using System.IO;
using System.Linq;

namespace Lantedor.Mobile.RootCheck
{
    public static class RootCheck
    {
        private static readonly string[] s_suPaths =
        {
            "/system/bin/su", "/system/xbin/su", "/sbin/su", "/system/su", "/system/bin/.ext/.su", "/data/local/xbin/su", "/data/local/bin/su",
        };

        public static bool IsRooted() => s_suPaths.Any(File.Exists);
    }
}
