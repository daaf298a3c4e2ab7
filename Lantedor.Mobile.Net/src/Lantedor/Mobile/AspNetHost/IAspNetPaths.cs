using System.Web.Hosting;

namespace Lantedor.Mobile.AspNetHost
{
    /// <summary>
    /// Interface allowing us to abstract virtual paths in ASP.NET configured interfaces
    /// </summary>
    public interface IAspNetPaths
    {
        /// <summary>
        /// Physical path of the hosted application.
        /// </summary>
        string NormalizedPhysicalPath { get; }
        string NormalizedVirtualPath { get; }
        string VirtualPath { get; }
        string ServerInstanceId { get; }
        string AssemblyResolutionPath { get; }
        /// <summary>
        /// Tells apart a path that is the application root from a path inside it.
        /// </summary>
        bool IsVirtualPathAppPath(string path);
        bool IsVirtualPathInApp(string path);
    }
}
