/*
 * DataContract model of a monitoring task under the "MonitoringTaskModel" contract name, holding
 * its nested user task items and the entities it covers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    [DataContract(Name = "MonitoringTaskModel", Namespace = "")]
    public class MonitoringTask
    {
        [DataMember(Name = "Content")]
        public IEnumerable<UserTaskItem> Content { get; set; }
        [DataMember(Name = "EntityList")]
        public IEnumerable<Entity> EntityList { get; set; }
        [DataMember(Name = "Guid")]
        public Guid Guid { get; set; }
        [DataMember(Name = "Name")]
        public string Name { get; set; }
        [DataMember(Name = "Type")]
        public TaskType Type { get; set; }

        public MonitoringTask()
        { }

        /// <summary>
        /// Assigns the caller's lists directly, so later changes to them show through Content and
        /// EntityList.
        /// </summary>
        public MonitoringTask(Guid guid, string name, TaskType type, List<UserTaskItem> userTaskItems, List<Entity> entities)
        {
            Guid = guid;
            Name = name;
            Type = type;
            Content = userTaskItems;
            EntityList = entities;
        }
    }
}
