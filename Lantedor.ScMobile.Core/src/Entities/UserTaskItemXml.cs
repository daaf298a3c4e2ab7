/*
 * XML-side user task item, with the element and attribute names used when reading one.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    public class UserTaskItemXml
    {
        public static string EntityTypeElement = "type";
        public static string GuidAttribute = "guid";

        /// <summary>
        /// Content and Id are getter-only, so only the three-argument constructor sets them; the
        /// parameterless constructor leaves them null and Guid.Empty.
        /// </summary>
        public IEnumerable<UserTaskItemXml> Content { get; }
        public Guid Id { get; }
        public EntityType Type { get; set; }

        public UserTaskItemXml()
        { }

        public UserTaskItemXml(Guid id, string type, List<UserTaskItemXml> userTaskItems)
        {
            Id = id;
            EntityType usertype;
            // Text that names no EntityType leaves Type at its default.
            if (Enum.TryParse(type, out usertype))
            {
                Type = usertype;
            }
            Content = userTaskItems;
        }
    }
}
