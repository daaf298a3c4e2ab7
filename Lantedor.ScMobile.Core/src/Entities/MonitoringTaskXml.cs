/*
 * XML-side shape of a monitoring task, plus the element and attribute names EntityXmlSerializer
 * uses to read a task and its user task items.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    public class MonitoringTaskXml
    {
        /// <summary>
        /// These names are matched exactly against element and attribute names, so their spelling
        /// and case must agree with the XML.
        /// </summary>
        public static string EntitiesRootName = "entities";
        public static string GuidAttribute = "guid";
        public static string NameElement = "name";
        public static string UserTaskItemRootName = "usertaskitem";
        public static string UserTaskItemsRootName = "usertaskitems";
        public static string UserTaskTypeElement = "usertasktype";

        public IEnumerable<EntityXml> EntityList { get; set; }

        public IEnumerable<UserTaskItemXml> Content { get; set; }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public TaskType Type { get; set; }

        public MonitoringTaskXml()
        { }

        public MonitoringTaskXml(Guid id, string name, string type, List<UserTaskItemXml> userTaskItems, List<EntityXml> entities)
        {
            Guid = id;
            Name = name;
            // Enum.Parse is case-sensitive and throws ArgumentException when type names no
            // TaskType.
            Type = (TaskType)Enum.Parse(typeof(TaskType), type);
            Content = userTaskItems;
            EntityList = entities;
        }
    }
}
