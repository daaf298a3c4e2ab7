/*
 * Recursive DataContract node for a user task item: each item has an id, an entity type and its
 * nested child items in Content.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    [DataContract(Name = "UserTaskItemModel", Namespace = "")]
    public class UserTaskItem
    {
        [DataMember(Name = "Content")]
        public IEnumerable<UserTaskItem> Content { get; set; }
        [DataMember(Name = "Id")]
        public Guid Id { get; set; }
        [DataMember(Name = "Type")]
        public EntityType Type { get; set; }

        public UserTaskItem()
        { }

        /// <summary>
        /// Stores the given list itself as Content.
        /// </summary>
        public UserTaskItem(Guid id, EntityType type, List<UserTaskItem> userTaskItems)
        {
            Id = id;
            Type = type;
            Content = userTaskItems;
        }
    }
}
