using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Medias
{
    /// <summary>
    /// Almost the same as xamanrin's iDevicePhotoMedia interface, but all the bugs are fixed. 
    /// The options are not the same though. https://github.com/xamarin/Essentials/issues/700
    /// </summary>
    public interface INativeDevicePhotoMediaService
    {
        /// <summary>
        /// The result is nullable, so callers must handle no photo coming back; options may be
        /// omitted.
        /// </summary>
        Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null);
    }
}
