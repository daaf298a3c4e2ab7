// Stand-in for the Security Center SDK (Lantedor.Sdk.Entities): the entities of the directory, read
// from the stand-in's data file (see data/securitycenter.xml) when the engine logs on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Lantedor.Sdk.Entities
{
    public abstract class Entity
    {
        private bool m_isOnline;

        internal Entity(Engine engine, EntityType type, XElement element)
        {
            Engine = engine;
            EntityType = type;
            Guid = new Guid(Attr(element, "guid"));
            Name = Attr(element, "name") ?? string.Empty;
            m_isOnline = Bool(element, "online", true);
            Children = new List<Guid>();
            CustomFields = element.Elements("customField").ToDictionary(e => Attr(e, "name"), e => Attr(e, "value") ?? e.Value);
        }

        internal Engine Engine { get; private set; }

        public Guid Guid { get; private set; }

        public string Name { get; private set; }

        public EntityType EntityType { get; private set; }

        /// <summary>Member entities: an area's entities, a door's sides, a door side's cameras, an alarm's attached entities.</summary>
        public IList<Guid> Children { get; private set; }

        /// <summary>Custom fields by name (data file: &lt;customField name="" value=""/&gt;).</summary>
        public IDictionary<string, string> CustomFields { get; private set; }

        public event EventHandler IsOnlineChanged;

        public bool IsOnline
        {
            get { return m_isOnline; }
            set
            {
                if (m_isOnline == value)
                {
                    return;
                }
                m_isOnline = value;
                var handler = IsOnlineChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        public override string ToString()
        {
            return EntityType + " " + Name + " " + Guid;
        }

        internal static string Attr(XElement element, string name)
        {
            var attribute = element.Attribute(name);
            return attribute == null ? null : attribute.Value;
        }

        internal static bool Bool(XElement element, string name, bool defaultValue)
        {
            string text = Attr(element, name);
            return text == null ? defaultValue : bool.Parse(text);
        }

        internal static double Number(XElement element, string name, double defaultValue)
        {
            string text = Attr(element, name);
            return text == null ? defaultValue : double.Parse(text, CultureInfo.InvariantCulture);
        }

        internal static IEnumerable<Guid> GuidList(XElement element, string name)
        {
            string text = Attr(element, name) ?? string.Empty;
            return text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => new Guid(s));
        }
    }

    public class Area : Entity
    {
        internal Area(Engine engine, XElement element) : base(engine, EntityType.Area, element) { }
    }

    /// <summary>A server role (an archiver), named by cameras as their source archiver.</summary>
    public class Role : Entity
    {
        internal Role(Engine engine, XElement element) : base(engine, EntityType.Role, element) { }
    }

    public class User : Entity
    {
        private readonly string m_password;
        private readonly HashSet<SdkPrivilege> m_privileges;

        internal User(Engine engine, XElement element)
            : base(engine, EntityType.User, element)
        {
            m_password = Attr(element, "password") ?? string.Empty;
            SecurityLevel = (byte)Number(element, "securityLevel", 254);
            string privileges = Attr(element, "privileges") ?? string.Empty;
            m_privileges = privileges.Trim() == "All"
                ? new HashSet<SdkPrivilege>(SdkPrivilege.All)
                : new HashSet<SdkPrivilege>(privileges.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(SdkPrivilege.Parse));
        }

        /// <summary>1 is the highest level, 254 the lowest.</summary>
        public byte SecurityLevel { get; private set; }

        public bool HasPrivilege(SdkPrivilege privilege)
        {
            return m_privileges.Contains(privilege);
        }

        public bool CheckPassword(string password)
        {
            return string.Equals(m_password, password ?? string.Empty, StringComparison.Ordinal);
        }
    }

    public class DoorSide : Entity
    {
        internal DoorSide(Engine engine, XElement element, Guid door)
            : base(engine, EntityType.DoorSide, element)
        {
            Door = door;
            foreach (var camera in GuidList(element, "cameras"))
            {
                Children.Add(camera);
            }
        }

        public Guid Door { get; private set; }
    }

    public class Alarm : Entity
    {
        internal Alarm(Engine engine, XElement element)
            : base(engine, EntityType.Alarm, element)
        {
            Priority = (int)Number(element, "priority", 1);
            PreTriggerTime = TimeSpan.FromSeconds(Number(element, "preTriggerSeconds", 10));
            foreach (var attached in GuidList(element, "attached"))
            {
                Children.Add(attached);
            }
        }

        public int Priority { get; private set; }

        /// <summary>How long before the trigger time playback of the attached cameras starts.</summary>
        public TimeSpan PreTriggerTime { get; private set; }
    }

    /// <summary>One occurrence of an alarm, made by AlarmManager.TriggerAlarm.</summary>
    public class AlarmInstance
    {
        internal AlarmInstance(int instanceId, Alarm alarm, Guid triggerEntity, DateTime triggerTime)
        {
            InstanceId = instanceId;
            Alarm = alarm.Guid;
            TriggerEntity = triggerEntity;
            TriggerTime = triggerTime;
            AttachedEntities = alarm.Children.ToList();
        }

        public int InstanceId { get; private set; }

        public Guid Alarm { get; private set; }

        public Guid TriggerEntity { get; private set; }

        /// <summary>UTC.</summary>
        public DateTime TriggerTime { get; private set; }

        public IList<Guid> AttachedEntities { get; private set; }

        /// <summary>UTC time of the acknowledgement, or null while it is active.</summary>
        public DateTime? AckedTime { get; internal set; }

        public Guid AckedBy { get; internal set; }
    }
}
