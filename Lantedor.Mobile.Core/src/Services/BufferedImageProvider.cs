using System.Reflection;
using Lantedor.Client.Extensions;
using MicrosoftMaui = Microsoft.Maui.Controls;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Process-wide cache of decoded images, keyed by lower-cased path. One lock covers both lookup
    /// and load, so each key is loaded at most once.
    /// </summary>
    public static class BufferedImageProvider
    {
        private const string ImageAssemblyName = "Lantedor.Resources.Images";

        private static readonly Dictionary<string, Data.BufferedImage> _buffer;
        private static readonly Assembly? _baseImagesAssembly;

        static BufferedImageProvider()
        {
            _buffer = new Dictionary<string, Data.BufferedImage>();
            // Taken once, when the type is first used. If the images assembly is not loaded by
            // then, this stays null and the last fallback in GetImageStream finds nothing.
            _baseImagesAssembly = RetrieveBaseImagesAssembly();
        }

        public static bool Contains(string path)
        {
            var key = path?.ToLowerInvariant();
            lock (_buffer)
            {
                // A null path always yields false.
                if (key != null)
                {
                    return _buffer.ContainsKey(key);
                }
            }

            return false;
        }

        public static Data.BufferedImage? AddBufferedImage(string key, Stream stream)
        {
            Data.BufferedImage? bufferedImage = null;
            lock (_buffer)
            {
                // If the key is already cached, the existing image is returned and the stream is
                // ignored. The key is stored as given, not lower-cased. Lookups through Contains
                // or GetBufferedImage find it only if it is already lower case.
                if (key != null && !_buffer.TryGetValue(key, out bufferedImage))
                {
                    // A null stream caches nothing and returns null. This overload leaves the
                    // stream undisposed, so the caller keeps ownership.
                    if (stream != null)
                    {
                        bufferedImage = new Data.BufferedImage(stream);
                        _buffer.Add(key, bufferedImage);
                    }
                }
            }

            return bufferedImage;
        }

        /// <summary>
        /// Retrieves the image stream from the streamImageSource and add it to the buffered image provider
        /// </summary>
        public static Data.BufferedImage? AddBufferedImage(string key, MicrosoftMaui.StreamImageSource imageSource)
        {
            // Only the stream obtained from the source is disposed here.
            if (imageSource is null) throw new ArgumentNullException(nameof(imageSource));

            Data.BufferedImage? bufferedImage = null;
            lock (_buffer)
            {
                if (key != null && !_buffer.TryGetValue(key, out bufferedImage))
                {
                    var stream = imageSource.Stream(CancellationToken.None).Result; // Warning, can potentially cause deadlocks
                    using (stream)
                    {
                        if (stream != null)
                        {
                            bufferedImage = new Data.BufferedImage(stream);
                            _buffer.Add(key, bufferedImage);
                        }
                    }
                }
            }
            return bufferedImage;
        }

        public static Data.BufferedImage? GetBufferedImage(string path, object? caller = null)
        {
            Data.BufferedImage? bufferedImage = null;
            string key = path?.ToLowerInvariant();
            lock (_buffer)
            {
                // The stream is opened with the original path. Only the cache key is lower-cased.
                if (key != null && !_buffer.TryGetValue(key, out bufferedImage))
                {
                    var stream = GetImageStream(path, caller);
                    using (stream)
                    {
                        if (stream != null)
                        {
                            bufferedImage = new Data.BufferedImage(stream);
                            _buffer.Add(key, bufferedImage);
                        }
                    }
                }
            }

            return bufferedImage;
        }

        /// <summary>
        /// Gets the image stream for a given image key or path.
        /// Order of lookup: calling module -> parent assembly of the module -> Lantedor.Resources.Images directly.
        /// </summary>
        /// <param name="key">Path of image in the file system</param>
        /// <param name="caller">object requesting access to the resource (Image or BufferedImage).</param>
        public static Stream? GetImageStream(string key, object? caller = null)
        {
            // Folder separators become dots to match embedded resource names. For example,
            // "icons/home.png" becomes "icons.home.png".
            key = key.Replace('/', '.');
            Assembly assembly;
            if (caller != null)
            {
                // Resources are looked up in the assembly that defines the caller's type.
                assembly = caller.GetType().Assembly;
            }
            else // Get the client's caller if we don't have it
            {
                // This is the assembly of the nearest method outside this library on the call
                // stack, so a call through BufferedImageSource still finds the client module.
                var coreAssembly = typeof(BufferedImageProvider).Assembly;
                assembly = new System.Diagnostics.StackTrace().GetFrames()
                    .Select(f => f.GetMethod()?.DeclaringType)
                    .FirstOrDefault(t => t != null && t.Assembly != coreAssembly)?.Assembly
                    ?? Assembly.GetCallingAssembly();
            }

            if (assembly != null)
            {
                //Module's resources are listed as ClientAssemblyName.Resources.FullFileName.
                var assemblyName = assembly.GetName();
                // Assemblies whose name starts with "lantedor.resources" go straight to the
                // fallback below.
                if (!assemblyName.Name.ToLowerInvariant().StartsWith("lantedor.resources"))
                {
                    string resourceName = assemblyName.Name + ".Resources." + key;
                    // For example, "Lantedor.Foo.Module" with key "icons.home.png" becomes
                    // "Lantedor.Foo.Resources.icons.home.png".
                    resourceName = resourceName.Replace(".Module", "");
                    string searchName = (".resources." + key).ToLowerInvariant();
                    string[] names = assembly.GetManifestResourceNames();
                    // The existence check ignores case and matches only the end of the name.
                    if (names.Any(x => x.ToLowerInvariant().EndsWith(searchName)))
                    {
                        return assembly.GetManifestResourceStream(resourceName);
                    }
                    else // Search parent assembly if the resource was not found in the client assembly.
                    {
                        var parentAssembly = assembly.GetParentAssembly();
                        if (parentAssembly != null)
                        {
                            names = parentAssembly.GetManifestResourceNames(); // check if the parent assembly has the resource we need...
                            if (names.Any(x => x.ToLowerInvariant().EndsWith(searchName)))
                            {
                                assemblyName = parentAssembly.GetName();
                                resourceName = assemblyName.Name + ".Resources." + key;
                                resourceName = resourceName.Replace(".Module", "");
                                return parentAssembly.GetManifestResourceStream(resourceName);
                            }
                        }
                    }
                }
            }

            // Fallback to trying the Lantedor.Resources.Images assembly directly, with the original key
            var imageKey = ImageAssemblyName + "." + key;
            // Null when the images assembly was not found, or the resource does not exist.
            return _baseImagesAssembly?.GetManifestResourceStream(imageKey);
        }


        private static Assembly? RetrieveBaseImagesAssembly()
        {
            string assemblyName = ImageAssemblyName.ToLowerInvariant();
            // Matches by prefix of the lower-cased full name, so the first loaded assembly with
            // that prefix wins.
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.FullName!.ToLowerInvariant().StartsWith(assemblyName));

        }
    }
}
