using System.Reflection;
using Lantedor.Mobile.Core.Mvvm;

namespace Lantedor.Mobile.Core.Services;

/// <summary>
/// A generic service that locates and organizes views by their attached view model types.
/// </summary>
public class ViewLocatorService : IViewLocatorService
{
    /// <inheritdoc />
    public async Task RefreshViews()
    {
        // only discover the views if we haven't already
        if(Views.Count == 0)
        {
            // The reflection scan runs off the calling thread. If no attached view is found, Views
            // stays empty and every later call scans again.
            await Task.Run(() => DiscoverAttachedViews());
        }
    }

    /// <summary>
    /// Looks for all <c>AttachedViewModel</c> attributes on all public exported types in the current app domain.
    /// </summary>
    private void DiscoverAttachedViews()
    {
        var foundAttributes = new List<AttachedViewData>();
        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
        foreach (var assembly in assemblies)
        {
            try
            {
                // Dynamic assemblies are skipped
                if (!assembly.IsDynamic)
                {
                    // Only public types are inspected. Assemblies that throw here are caught below
                    // and skipped.
                    Type[] exportedTypes = assembly.GetExportedTypes();
                    foreach (Type exportedType in exportedTypes) // ex: EventDetailsPage
                    {
                        object[] attributes = exportedType.GetCustomAttributes(typeof(AttachedViewModelAttribute), false);
                        if (attributes.Length > 0)
                        {
                            // Only the first attribute is used, and attributes inherited from base
                            // types are not considered.
                            foundAttributes.Add(new AttachedViewData(((AttachedViewModelAttribute)attributes[0]).ViewModelType, exportedType));
                        }
                    }
                }
            }
            catch(Exception)
            {
                // Assemblies whose types can't be loaded are ignored
            }
        }
        // The whole list is swapped in at once, so readers never see a partially filled
        // collection.
        Views = foundAttributes;
    }

    /// <inheritdoc />
    public IReadOnlyCollection<AttachedViewData> Views { get; private set; } = new List<AttachedViewData>();
}
