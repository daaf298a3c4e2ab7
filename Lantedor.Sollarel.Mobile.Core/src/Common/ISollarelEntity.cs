/*
 * Gives an entity's Sollarel type and whether it can have children.
 */
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    public interface ISollarelEntity
    {
        SollarelEntityType SollarelEntityType { get; }

        bool CanHaveChildren { get; }
    }
}
