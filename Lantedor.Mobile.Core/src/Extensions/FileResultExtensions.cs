using Lantedor.Mobile.Core.Medias;
using Microsoft.Maui.Storage;

namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Provides modular extensions for file results.
/// </summary>
public static class FileResultExtensions
{
    /// <summary>
    /// Creates the device media asynchronously.
    /// </summary>
    /// <returns>A Task of DeviceMedia.</returns>
    public static async Task<DeviceMedia> ToDeviceMediaAsync(this FileResult fileResult)
    {
        // The stream is disposed after the copy, and the whole file is held in memory.
        await using var stream = await fileResult.OpenReadAsync();
        // The extension includes the leading dot and is empty when the file name has none.
        return new DeviceMedia()
        {
            Data = stream.ToByteArray(),
            Extension = Path.GetExtension(fileResult.FileName),
        };
    }
}
