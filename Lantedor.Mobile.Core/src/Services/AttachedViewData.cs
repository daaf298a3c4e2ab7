/*
 * Immutable pairing of a view-model type with a view type, constructible only inside this
 * assembly.
 */
namespace Lantedor.Mobile.Core.Services;

public class AttachedViewData
{
    internal AttachedViewData(Type viewModelType, Type viewType)
    {
        ViewModelType = viewModelType;
        ViewType = viewType;
    }

    public Type ViewModelType { get; }
    public Type ViewType { get; }
}
