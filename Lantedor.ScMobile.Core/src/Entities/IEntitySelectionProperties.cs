/*
 * Declares a selection holder that exposes only the chosen entity.
 */
namespace Lantedor.ScMobile.Core.Entities
{
    public interface IEntitySelectionProperties
    {
        IEntity Entity { get; }
    }
}
