/*
 * Pairs a list of entities with a total count under the rsp root; the constructor sets both
 * values, and XmlIgnore keeps them out of XML serialization.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    [XmlRoot("rsp", IsNullable = false)]
    public class ListEntitiesCommandResult
    {
        [XmlIgnore]
        public int TotalEntities { get; private set; }

        [XmlIgnore]
        public IList<IEntity> Children { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="totalEntities"></param>
        /// <param name="children"></param>
        public ListEntitiesCommandResult(int totalEntities, IList<IEntity> children)
        {
            // The caller's list is stored by reference rather than copied, so later changes to it
            // show through Children.
            Children = children;
            TotalEntities = totalEntities;
        }
    }
}
