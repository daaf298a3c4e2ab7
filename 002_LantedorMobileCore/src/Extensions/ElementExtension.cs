namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Extensions for <see cref="Element"/> class.
/// </summary>
public static class ElementExtension
{
}
