using DryIoc;

namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Provides extension methods for the <see cref="ServiceRegistrationInfo"/> class.
/// </summary>
public static class ServiceRegistrationInfoExtensions
{
    /// <summary>
    /// Creates an instance of the registered service of type <typeparamref name="T" /> using the provided DryIoc container.
    /// </summary>
    /// <typeparam name="T">The type of service to create.</typeparam>
    /// <param name="serviceRegistrationInfo">The service registration info instance from which to create the service.</param>
    /// <param name="container">The DryIoc container used to resolve dependencies for the service instance.</param>
    /// <returns>An instance of the service of type <typeparamref name="T"/>, with all dependencies resolved by the container.</returns>
    public static T CreateInstance<T>(this ServiceRegistrationInfo serviceRegistrationInfo, IContainer container)
    {
        // A creation delegate is built from this registration's own factory for a new request
        // against the container.
        var serviceCreator = serviceRegistrationInfo.Factory.GetDelegateOrDefault(Request.Create(container, serviceRegistrationInfo.ToServiceInfo()));
        // The result is cast without a check, so T must be assignable from the registered service,
        // or InvalidCastException is thrown.
        return (T)serviceCreator!(container);
    }
}
