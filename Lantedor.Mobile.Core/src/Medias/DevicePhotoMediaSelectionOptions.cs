namespace Lantedor.Mobile.Core.Medias
{
    /// <summary>
    /// Options for selection a photo operation
    /// </summary>
    public class DevicePhotoMediaSelectionOptions : DevicePhotoMediaFileOptions
    {
    }
}
