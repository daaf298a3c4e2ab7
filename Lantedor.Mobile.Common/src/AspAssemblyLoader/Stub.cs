using System;
using System.IO;
using System.Reflection;

namespace AspAssemblyLoader
{
    /// <summary>Names of the values the server puts in the ASP.NET domain's data for the pages.</summary>
    public static class AppDomainVariables
    {
        public const string CcrPortManager = "Lantedor.CcrPortManager";
        public const string RemoteConfigurationManager = "Lantedor.RemoteConfigurationManager";
        public const string DefaultAspNetTaskManagerName = "Lantedor.AspNetTaskManager";
        public const string DefaultInstallDirName = "Lantedor.InstallDir";
    }

    /// <summary>
    /// Created first in an ASP.NET application domain (its assembly sits in the site's bin folder): it lets the
    /// domain load the server's assemblies from the installation folder, then creates the host objects there.
    /// </summary>
    public abstract class Stub : MarshalByRefObject
    {
        private string m_installDirectory;

        /// <summary>Assemblies not found in the site's bin folder are loaded from <paramref name="installDirectory"/>.</summary>
        public void Start(string installDirectory)
        {
            m_installDirectory = installDirectory;
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        /// <summary>Creates an object of <paramref name="type"/> in this domain.</summary>
        public object Create(Type type)
        {
            return Activator.CreateInstance(type);
        }

        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (m_installDirectory == null)
            {
                return null;
            }
            string path = Path.Combine(m_installDirectory, new AssemblyName(args.Name).Name + ".dll");
            if (!File.Exists(path))
            {
                path = Path.ChangeExtension(path, ".exe");
            }
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>The stub of the web admin site.</summary>
    public class WebAdminStub : Stub
    {
    }

    /// <summary>The stub of the web client site.</summary>
    public class WebClientStub : Stub
    {
    }
}
