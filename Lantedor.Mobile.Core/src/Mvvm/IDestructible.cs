/*
 * Contract for objects torn down by Destroy, with IsDestroyed reporting whether that has happened.
 */
namespace Lantedor.Mobile.Core.Mvvm
{
    public interface IDestructible
    {
        void Destroy();

        bool IsDestroyed { get; }
    }
}
