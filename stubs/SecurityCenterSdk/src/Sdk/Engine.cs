// Stand-in for the Security Center SDK engine (Lantedor.Sdk.Engine): logs on to "Security Center" by
// loading the stand-in's data file (entities, users with passwords and privileges) and checking the
// user against it; gives the entities, checks other users' credentials (a name is locked out after repeated
// wrong passwords), raises events (door, alarm,
// PTZ, recording, bookmark) and holds the alarm instances.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Events;

namespace Lantedor.Sdk
{
    public interface IEngine
    {
        bool IsConnected { get; }

        ActionManager ActionManager { get; }

        event EventHandler<EntityRemovedEventArgs> EntityRemoved;

        event EventHandler<LoggedOffEventArgs> LoggedOff;

        /// <summary>The entity with this guid, or null.</summary>
        Entity GetEntity(Guid guid);
    }

    public class Engine : IEngine, IDisposable
    {
        /// <summary>Environment variable naming the data file when the caller gives none.</summary>
        public const string DataFileVariable = "LANTEDOR_SC_DATA";

        /// <summary>Guid of the root area when the data file gives none.</summary>
        public static readonly Guid DefaultRootGuid = new Guid("00000000-0000-0000-0000-00000000000a");

        /// <summary>Wrong passwords in a row after which a user name is locked out, and for how long.</summary>
        public const int MaxFailedLogOns = 5;
        public static readonly TimeSpan LockoutDuration = TimeSpan.FromMinutes(15);

        private readonly object m_lock = new object();
        private readonly List<Alarm> m_activeAtLogOn = new List<Alarm>();
        private Dictionary<Guid, Entity> m_entities = new Dictionary<Guid, Entity>();
        private readonly Dictionary<string, int> m_failedLogOns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, DateTime> m_lockedOutUntil = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        private Guid m_rootGuid;

        /// <summary>An engine on the data file named by LANTEDOR_SC_DATA, else securitycenter.xml beside this assembly.</summary>
        public Engine()
            : this(null)
        {
        }

        /// <summary>An engine on <paramref name="dataFile"/> (null or empty: as <see cref="Engine()"/>).</summary>
        public Engine(string dataFile)
        {
            if (string.IsNullOrEmpty(dataFile))
            {
                dataFile = Environment.GetEnvironmentVariable(DataFileVariable);
            }
            if (string.IsNullOrEmpty(dataFile))
            {
                dataFile = DefaultDataFile();
            }
            DataFile = Path.GetFullPath(dataFile);
            ActionManager = new ActionManager(this);
            AlarmManager = new AlarmManager(this);
        }

        public string DataFile { get; private set; }

        /// <summary>securitycenter.xml beside this assembly's original location (test runners may run a shadow copy), else beside the program.</summary>
        private static string DefaultDataFile()
        {
            var assembly = typeof(Engine).Assembly;
            var folders = new[]
            {
                Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath),
                AppDomain.CurrentDomain.BaseDirectory,
                Path.GetDirectoryName(assembly.Location)
            };
            var files = folders.Select(folder => Path.Combine(folder, "securitycenter.xml"));
            return files.FirstOrDefault(File.Exists) ?? files.First();
        }

        public bool IsConnected { get; private set; }

        /// <summary>The user the engine is logged on as.</summary>
        public User LoggedUser { get; private set; }

        /// <summary>The root of the area tree (the data file's top level).</summary>
        public Area RootArea { get; private set; }

        public ActionManager ActionManager { get; private set; }

        public AlarmManager AlarmManager { get; private set; }

        public event EventHandler<EntityRemovedEventArgs> EntityRemoved;

        public event EventHandler<LoggedOffEventArgs> LoggedOff;

        /// <summary>Every event: door, alarm, PTZ, recording and bookmark events.</summary>
        public event EventHandler<EventReceivedEventArgs> EventReceived;

        /// <summary>
        /// Loads the data file and logs on as <paramref name="userName"/>. The server address is not
        /// used: the data file is the system. Returns false when the user or the password is wrong.
        /// </summary>
        public bool LogOn(string server, string userName, string password)
        {
            var entities = Load(DataFile);
            var user = entities.Values.OfType<User>().FirstOrDefault(u => string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase));
            if (user == null || !user.CheckPassword(password))
            {
                return false;
            }
            lock (m_lock)
            {
                m_entities = entities;
                RootArea = (Area)entities[m_rootGuid];
                LoggedUser = user;
                IsConnected = true;
            }
            // Alarms marked active="true" in the data file are raised once logged on.
            foreach (var alarm in m_activeAtLogOn)
            {
                AlarmManager.TriggerAlarm(alarm.Guid, alarm.Guid);
            }
            m_activeAtLogOn.Clear();
            return true;
        }

        public void LogOff()
        {
            lock (m_lock)
            {
                if (!IsConnected)
                {
                    return;
                }
                IsConnected = false;
                LoggedUser = null;
            }
            var handler = LoggedOff;
            if (handler != null)
            {
                handler(this, new LoggedOffEventArgs());
            }
        }

        public Entity GetEntity(Guid guid)
        {
            lock (m_lock)
            {
                Entity entity;
                return IsConnected && m_entities.TryGetValue(guid, out entity) ? entity : null;
            }
        }

        public IList<Entity> GetEntities(EntityType type)
        {
            lock (m_lock)
            {
                return IsConnected ? m_entities.Values.Where(e => e.EntityType == type).ToList() : new List<Entity>();
            }
        }

        /// <summary>
        /// The user with this name and password, or null. After MaxFailedLogOns wrong passwords in a row the name
        /// is locked out for LockoutDuration: every logon with it is refused and IsLockedOut tells why.
        /// </summary>
        public User AuthenticateUser(string userName, string password)
        {
            string name = userName ?? string.Empty;
            if (IsLockedOut(name))
            {
                return null;
            }
            User user = GetEntities(EntityType.User).OfType<User>()
                .FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase) && u.CheckPassword(password));
            lock (m_lock)
            {
                int failed;
                m_failedLogOns.TryGetValue(name, out failed);
                failed = user == null ? failed + 1 : 0;
                if (failed >= MaxFailedLogOns)
                {
                    m_lockedOutUntil[name] = DateTime.UtcNow + LockoutDuration;
                    failed = 0;
                }
                m_failedLogOns[name] = failed;
            }
            return user;
        }

        /// <summary>True while logons with this user name are refused for too many wrong passwords.</summary>
        public bool IsLockedOut(string userName)
        {
            lock (m_lock)
            {
                DateTime until;
                return m_lockedOutUntil.TryGetValue(userName ?? string.Empty, out until) && DateTime.UtcNow < until;
            }
        }

        /// <summary>Takes an entity out of the system and raises EntityRemoved.</summary>
        public void RemoveEntity(Guid guid)
        {
            Entity entity;
            lock (m_lock)
            {
                if (!m_entities.TryGetValue(guid, out entity))
                {
                    return;
                }
                m_entities.Remove(guid);
                foreach (var other in m_entities.Values)
                {
                    other.Children.Remove(guid);
                }
            }
            var handler = EntityRemoved;
            if (handler != null)
            {
                handler(this, new EntityRemovedEventArgs(guid, entity.EntityType));
            }
        }

        public void Dispose()
        {
            LogOff();
        }

        internal void Raise(Event ev)
        {
            var handler = EventReceived;
            if (handler != null)
            {
                handler(this, new EventReceivedEventArgs(ev));
            }
        }

        private Dictionary<Guid, Entity> Load(string dataFile)
        {
            m_activeAtLogOn.Clear();
            var document = XDocument.Load(dataFile);
            var entities = new Dictionary<Guid, Entity>();
            var rootElement = new XElement(document.Root);
            if (rootElement.Attribute("guid") == null)
            {
                rootElement.SetAttributeValue("guid", DefaultRootGuid);
            }
            if (rootElement.Attribute("name") == null)
            {
                rootElement.SetAttributeValue("name", "Security Center");
            }
            var root = new Area(this, rootElement);
            m_rootGuid = root.Guid;
            entities.Add(root.Guid, root);
            LoadChildren(root, rootElement, entities);
            return entities;
        }

        private void LoadChildren(Entity parent, XElement parentElement, Dictionary<Guid, Entity> entities)
        {
            foreach (var element in parentElement.Elements())
            {
                Entity entity;
                switch (element.Name.LocalName)
                {
                    case "area": entity = new Area(this, element); break;
                    case "camera": entity = new Camera(this, element); break;
                    case "door": entity = new Door(this, element); break;
                    case "doorSide": entity = new DoorSide(this, element, parent.Guid); break;
                    case "alarm": entity = new Alarm(this, element); break;
                    case "user": entity = new User(this, element); break;
                    case "archiver": entity = new Role(this, element); break;
                    case "member":
                        // An entity declared elsewhere that is also a member of this area.
                        parent.Children.Add(new Guid(Entity.Attr(element, "guid")));
                        continue;
                    default: continue;
                }
                entities.Add(entity.Guid, entity);
                if (entity.EntityType != EntityType.User && entity.EntityType != EntityType.Role)
                {
                    parent.Children.Add(entity.Guid);
                }
                if (entity is Area || entity is Door)
                {
                    LoadChildren(entity, element, entities);
                }
                if (entity is Alarm && Entity.Bool(element, "active", false))
                {
                    m_activeAtLogOn.Add((Alarm)entity);
                }
            }
        }

    }

    public class EntityRemovedEventArgs : EventArgs
    {
        public EntityRemovedEventArgs(Guid entityGuid, EntityType entityType)
        {
            EntityGuid = entityGuid;
            EntityType = entityType;
        }

        public Guid EntityGuid { get; private set; }

        public EntityType EntityType { get; private set; }
    }

    public class LoggedOffEventArgs : EventArgs
    {
    }

    public class EventReceivedEventArgs : EventArgs
    {
        public EventReceivedEventArgs(Event ev)
        {
            Event = ev;
        }

        public Event Event { get; private set; }

        public EventType EventType
        {
            get { return Event.Type; }
        }
    }

    /// <summary>Raises events on the engine.</summary>
    public class ActionManager
    {
        private readonly Engine m_engine;

        internal ActionManager(Engine engine)
        {
            m_engine = engine;
        }

        /// <summary>Raises <paramref name="ev"/> (stamped now when it has no time) on Engine.EventReceived.</summary>
        public void RaiseEvent(Event ev)
        {
            if (ev == null)
            {
                throw new ArgumentNullException("ev");
            }
            if (ev.Timestamp == default(DateTime))
            {
                ev.Timestamp = DateTime.UtcNow;
            }
            m_engine.Raise(ev);
        }
    }

    /// <summary>
    /// Alarm instances: TriggerAlarm raises an alarm (tests and the server call it), AcknowledgeAlarm
    /// acknowledges it; both raise an alarm event.
    /// </summary>
    public class AlarmManager
    {
        private readonly Engine m_engine;
        private readonly List<AlarmInstance> m_instances = new List<AlarmInstance>();
        private int m_lastInstanceId;

        internal AlarmManager(Engine engine)
        {
            m_engine = engine;
        }

        /// <summary>Raises the alarm <paramref name="alarm"/>, triggered by <paramref name="triggerEntity"/>; returns the new instance.</summary>
        public AlarmInstance TriggerAlarm(Guid alarm, Guid triggerEntity)
        {
            var alarmEntity = m_engine.GetEntity(alarm) as Alarm;
            if (alarmEntity == null)
            {
                throw new ArgumentException("No alarm " + alarm, "alarm");
            }
            AlarmInstance instance;
            lock (m_instances)
            {
                instance = new AlarmInstance(++m_lastInstanceId, alarmEntity, triggerEntity, DateTime.UtcNow);
                m_instances.Add(instance);
            }
            m_engine.Raise(new AlarmEvent(EventType.AlarmTriggered, instance, Guid.Empty));
            return instance;
        }

        /// <summary>Acknowledges the instance; false when there is no such active instance.</summary>
        public bool AcknowledgeAlarm(Guid alarm, int instanceId, Guid user)
        {
            AlarmInstance instance;
            lock (m_instances)
            {
                instance = m_instances.FirstOrDefault(i => i.Alarm == alarm && i.InstanceId == instanceId && !i.AckedTime.HasValue);
                if (instance == null)
                {
                    return false;
                }
                instance.AckedTime = DateTime.UtcNow;
                instance.AckedBy = user;
            }
            m_engine.Raise(new AlarmEvent(EventType.AlarmAcknowledged, instance, user));
            return true;
        }

        /// <summary>The instance with this id, or null.</summary>
        public AlarmInstance GetAlarmInstance(int instanceId)
        {
            lock (m_instances)
            {
                return m_instances.FirstOrDefault(i => i.InstanceId == instanceId);
            }
        }

        /// <summary>The instances not yet acknowledged, newest first.</summary>
        public IList<AlarmInstance> GetActiveAlarms()
        {
            lock (m_instances)
            {
                return m_instances.Where(i => !i.AckedTime.HasValue).OrderByDescending(i => i.InstanceId).ToList();
            }
        }
    }
}
