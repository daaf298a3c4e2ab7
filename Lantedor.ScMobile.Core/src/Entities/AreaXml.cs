/*
 * XML-serializable form of an area, read from or written to an area element. The federated flag
 * travels as a text element, and the IsFederated property turns it into a bool. As in Area,
 * children are always allowed.
 */
using System;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    [XmlRoot("area", IsNullable = false)]
    public class AreaXml : EntityXml
    {
        #region Properties

        [XmlElement("isFederatedDirectory", typeof(String), IsNullable = false)]
        public string IsFederatedDirectoryAsString { get; set; }

        /// <summary>
        /// True only for a case-insensitive "true"; false if the element was never set, which the
        /// parameterless constructor allows.
        /// </summary>
        [XmlIgnore]
        public bool IsFederated
        {
            get
            {
                return String.Equals(IsFederatedDirectoryAsString, bool.TrueString, StringComparison.OrdinalIgnoreCase);
            }
        }

        [XmlElement("roleType", typeof(String), IsNullable = false)]
        public string RoleType { get; set; }

        [XmlIgnore]
        public override bool CanHaveChildren => true;

        #endregion

        #region Constructors

        public AreaXml(Guid guid, bool isSynchronized, bool isShared, bool isSharedOverride)
            : base(guid, EntityType.Area, isSynchronized, isShared, isSharedOverride)
        {
            // An empty string makes IsFederated read false while keeping the element non-null. The
            // parameterless constructor sets nothing here.
            IsFederatedDirectoryAsString = String.Empty;
        }

        public AreaXml()
            : base(EntityType.Area)
        {
        }

        #endregion
    }
}
