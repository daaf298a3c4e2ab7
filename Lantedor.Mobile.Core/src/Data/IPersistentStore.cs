using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.Mobile.Core.Data
{
    /// <summary>
    /// Interface that is used to add application-wide a persistent object store
    /// </summary>
    public interface IPersistentStore
    {
        /// <summary>
        /// Bus exposed by the store alongside the typed save, load and remove by key.
        /// </summary>
        IMessageBus MessageBus { get; }

        void Save<T>( string key, T data );

        T Load<T>( string key );

        T Remove<T>( string key );
    }
}
