/*
 * Holds a selected door entity and whether it is being viewed live; both can be set after
 * construction.
 */
namespace Lantedor.ScMobile.Core.Entities
{
    public class DoorSelectionProperties : IEntitySelectionProperties
    {
        #region Properties

        public IEntity Entity { get; set; }

        public bool IsLive { get; set; }

        #endregion

        #region Constructors

        public DoorSelectionProperties(IEntity door, bool isLive)
        {
            Entity = door;
            IsLive = isLive;
        }

        #endregion
    }
}
