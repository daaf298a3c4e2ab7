namespace Lantedor.Mobile.Core.Container;

public enum IfUnresolved
{
    Throw,
    ReturnDefault,
}

/// <summary>
/// Resolves the services registered through IContainerRegistry.
/// </summary>
public interface IContainerProvider
{
    T Resolve<T>();

    object Resolve(Type type);

    object Resolve(Type type, IfUnresolved ifUnresolved);

    /// <summary>A resolver for one view model's lifetime; dispose it with the view model.</summary>
    IScopedProvider OpenScope();
}

public interface IScopedProvider : IDisposable
{
    object Resolve(Type type);
}
