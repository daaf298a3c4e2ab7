/*
 * Disposable controller whose only member is a readable and writable cache root path.
 */
using System;

namespace Lantedor.Mobile.Interop.Video
{
    public interface IPlaybackCacheController : IDisposable
    {
        string CacheRootLocation { set; get; }
    }
}
