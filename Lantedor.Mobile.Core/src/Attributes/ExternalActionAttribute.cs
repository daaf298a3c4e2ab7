using System.Reflection;

namespace Lantedor.Mobile.Core.Attributes;

/// <summary>
/// Used to distinguish ViewModels having the exact same signature (Parameters and return).
/// This is used by the Commands since they use Delegates instead of inheritance to create
/// their command.
/// </summary>
public class ExternalActionAttribute : Attribute
{
    public string Location { get; set; }

    public ExternalActionAttribute(string location)
    {
        Location = location;
    }
}

public static class ExternalActionExtensions
{
    /// <summary>
    /// Only the attribute found on the object's runtime type is checked. Location must match
    /// exactly, and an undecorated type returns false.
    /// </summary>
    public static bool IsDecoratedWith(this object context, string location)
    {
        if (Attribute.GetCustomAttribute(context.GetType(), typeof(ExternalActionAttribute)) is not
            ExternalActionAttribute externalActionAttribute) return false;

        return externalActionAttribute.Location == location;
    }
}
