namespace Lantedor.Mobile.Core.IoC
{
    /// <summary>
    /// The process-wide container of the legacy core: apps register their services at start-up
    /// and every class resolves them from here.
    /// </summary>
    public static class DependencyResolver
    {
        public static IDependencyContainer Container { get; set; } = new DependencyContainer();
    }
}
