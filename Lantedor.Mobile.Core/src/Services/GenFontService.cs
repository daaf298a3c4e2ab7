/*
 * Loads the sc_icons.ttf font embedded in this assembly. It caches the manifest resource names at
 * construction and returns a stream for the first name ending in ".Font.sc_icons.ttf", or null
 * when none matches.
 */
using System.Reflection;

namespace Lantedor.Mobile.Core.Services
{
    internal class GenFontService : IGenFontService
    {
        private const string FontFileName = "sc_icons.ttf";

        private readonly Assembly assembly;

        private readonly string[] resources;

        public GenFontService()
        {
            this.assembly = Assembly.GetExecutingAssembly();
            this.resources = assembly.GetManifestResourceNames();
        }

        public Stream? LoadFontResourceStream()
        {
            // We don't know the exact Assembly full name
            // So search for the whole name ending in First
            var name = ".Font." + FontFileName;
            // Matching by suffix finds the resource whatever namespace prefix it carries; EndsWith
            // here is case-sensitive.
            name = this.resources.FirstOrDefault(n => n.EndsWith(name));

            Stream? result = null;
            if(name is not null)
            {
                result = this.assembly.GetManifestResourceStream(name);
            }

            return result;
        }
    }
}
