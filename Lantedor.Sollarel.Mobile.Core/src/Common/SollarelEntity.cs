using System.Xml.Serialization;

namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// Super class for Sollarel entities
    /// </summary>
    public abstract class SollarelEntity : ISollarelEntity
    {
        /// <summary>
        /// Fixed at construction; subclasses may override CanHaveChildren instead of using this
        /// value.
        /// </summary>
        private readonly bool m_canHaveChildren;

        /// <summary>
        /// Gets a value indicating whether this entity can have child entities.
        /// </summary>
        [XmlIgnore]
        public virtual bool CanHaveChildren => m_canHaveChildren;

        /// <summary>
        /// Gets the Sollarel entity type.
        /// </summary>
        [XmlIgnore]
        public SollarelEntityType SollarelEntityType { get; private set; }

        /// <summary>
        /// Main constructor for a Sollarel entity.
        /// </summary>
        /// <param name="type">Sollarel entity type</param>
        /// <param name="canHaveChildren">Whether the underlying entity can have children entities</param>
        protected SollarelEntity(SollarelEntityType type, bool canHaveChildren)
        {
            // The type is fixed by each subclass constructor; the private setter keeps XML
            // deserialization from changing it.
            SollarelEntityType = type;
            m_canHaveChildren = canHaveChildren;
        }
    }
}
