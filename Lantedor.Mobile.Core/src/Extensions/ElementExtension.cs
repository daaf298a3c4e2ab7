namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Extensions for <see cref="Element"/> class.
/// </summary>
public static class ElementExtension
{
    /// <summary>
    /// Every element below this one in the visual tree (not the element itself) that is a T.
    /// </summary>
    public static IEnumerable<T> FindElementChildren<T>(this Element element)
        where T : Element
    {
        return element.GetVisualTreeDescendants().OfType<T>().Where(child => !ReferenceEquals(child, element));
    }
}
