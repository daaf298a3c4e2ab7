namespace Lantedor.Mobile.Core.Container;

/// <summary>
/// Registers the platform's own services (implemented by the app's PlatformInitializer).
/// </summary>
public interface IPlatformInitializer
{
    void InitPlatform(IContainerRegistry containerRegistry);
}
