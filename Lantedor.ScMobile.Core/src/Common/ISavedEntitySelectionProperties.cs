/*
 * Declares a saved entity selection that converts to selection properties or serializes to a
 * string.
 */
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.Common
{
    public interface ISavedEntitySelectionProperties
    {
        IEntity Entity { get; }

        IEntitySelectionProperties ToEntitySelectionProperties();

        string Serialize();
    }
}
