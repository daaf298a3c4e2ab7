/*
 * Maps each VideoStreamResolution value to the pixel size in its PixelsAttribute, built once by
 * reflection in the static constructor, and picks a resolution for a requested width. GetPixels
 * reads that map, and FindBestMatchingResolution searches it, caching each answer per width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Helper methods to work with video stream resolutions.
    /// </summary>
    public static class VideoStreamResolutionExtensions
    {
        private static readonly IDictionary<VideoStreamResolution, Size> s_mappedResolution;
        private static readonly IDictionary<int, VideoStreamResolution> s_memoization;

        static VideoStreamResolutionExtensions()
        {
            s_mappedResolution = new Dictionary<VideoStreamResolution, Size>();
            s_memoization = new Dictionary<int, VideoStreamResolution>();

            var resolutionType = typeof(VideoStreamResolution);
            foreach (var item in Enum.GetValues(resolutionType).OfType<VideoStreamResolution>())
            {
                var itemName = Enum.GetName(resolutionType, item);
                var fieldInformation = resolutionType.GetRuntimeField(itemName);
                var resolutionAttribute = fieldInformation.GetCustomAttribute<PixelsAttribute>();
                if (resolutionAttribute != null)
                {
                    s_mappedResolution.Add(item, resolutionAttribute.Resolution);
                }
                else
                {
                    // Values without a PixelsAttribute still get an entry, so GetPixels returns
                    // null for them, and the width search skips them.
                    s_mappedResolution.Add(item, null);
                }
            }
        }

        /// <summary>
        /// Gets the size of the pixels for the stream resolution.
        /// </summary>
        /// <param name="resolution">The resolution to convert to pixel.</param>
        /// <returns>The size of the pixels.</returns>
        public static Size GetPixels(this VideoStreamResolution resolution)
        {
            // A value not defined in the enum has no key here, so the indexer throws.
            return s_mappedResolution[resolution];
        }

        /// <summary>
        /// Finds the resolution from pixels.
        /// </summary>
        /// <param name="widthPixels">The width pixels.</param>
        /// <returns>The corresponding <see cref="VideoStreamResolution"/>.</returns>
        public static VideoStreamResolution FindBestMatchingResolution(int widthPixels)
        {
            // The lock serializes all reads and writes of the cache.
            lock (s_memoization)
            {
                if (!s_memoization.ContainsKey(widthPixels))
                {
                    var sortedResolution = s_mappedResolution.Where(r => r.Value != null).OrderByDescending(r => r.Value.Width).Select(r => Tuple.Create(r.Value.Width, r.Key));
                    // Starting from the widest entry, each narrower one replaces the pick while it
                    // is still at least widthPixels wide. The result is the narrowest resolution
                    // not below the request, or the widest if the request exceeds all. For widths
                    // 1920, 1280 and 640, a request of 1000 gives 1280 and a request of 2500 gives
                    // 1920. First throws if no resolution has a size.
                    var closest = sortedResolution.Aggregate(sortedResolution.First(), (previous, next) => widthPixels > next.Item1 ? previous : next, r => r.Item2);
                    s_memoization.Add(widthPixels, closest);
                }

                return s_memoization[widthPixels];
            }
        }
    }
}
