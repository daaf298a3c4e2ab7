using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Lantedor.Mobile.Common.Ccr;

namespace Lantedor.Mobile.Common.Configuration
{
    /// <summary>Gives the configuration sections of the server and tells the registered ports when one changes.</summary>
    public interface IConfigurationManager
    {
        /// <summary>The folder the server runs from; relative paths of the configuration start there.</summary>
        string InstallationDirectory { get; }

        T GetConfiguration<T>() where T : class, new();

        /// <summary>The section now, and every later change of it posted to <paramref name="changedPort"/>.</summary>
        T GetAndRegister<T>(MessagePort<T> changedPort) where T : class, new();
    }

    /// <summary>A configuration manager reachable from another application domain (the ASP.NET host).</summary>
    public interface IRemoteConfigurationManager : IConfigurationManager
    {
    }

    /// <summary>
    /// Reads the sections of the server's configuration file: a root element holding one element per section, named
    /// after the section's class, e.g. <c>&lt;configuration&gt;&lt;RestApiConfiguration Port="8100" /&gt;&lt;/configuration&gt;</c>.
    /// A section the file lacks has its default values.
    /// </summary>
    public class XmlConfigurationManager : MarshalByRefObject, IRemoteConfigurationManager
    {
        private readonly XElement m_root;
        private readonly Dictionary<Type, object> m_sections = new Dictionary<Type, object>();
        private readonly Dictionary<Type, List<object>> m_changedPorts = new Dictionary<Type, List<object>>();

        public XmlConfigurationManager(string fileName, string installationDirectory)
        {
            m_root = fileName != null && File.Exists(fileName) ? XElement.Load(fileName) : new XElement("configuration");
            InstallationDirectory = installationDirectory ?? Path.GetDirectoryName(Path.GetFullPath(fileName));
        }

        public string InstallationDirectory { get; private set; }

        public T GetConfiguration<T>() where T : class, new()
        {
            lock (m_sections)
            {
                object section;
                if (!m_sections.TryGetValue(typeof(T), out section))
                {
                    section = Read<T>();
                    m_sections.Add(typeof(T), section);
                }
                return (T)section;
            }
        }

        public T GetAndRegister<T>(MessagePort<T> changedPort) where T : class, new()
        {
            if (changedPort == null)
            {
                throw new ArgumentNullException("changedPort");
            }
            lock (m_sections)
            {
                List<object> ports;
                if (!m_changedPorts.TryGetValue(typeof(T), out ports))
                {
                    ports = new List<object>();
                    m_changedPorts.Add(typeof(T), ports);
                }
                ports.Add(changedPort);
                return GetConfiguration<T>();
            }
        }

        /// <summary>Replaces a section and posts the new one to the ports registered for it.</summary>
        public void Update<T>(T newConfiguration) where T : class, new()
        {
            List<object> ports;
            lock (m_sections)
            {
                m_sections[typeof(T)] = newConfiguration;
                m_changedPorts.TryGetValue(typeof(T), out ports);
                ports = ports == null ? new List<object>() : new List<object>(ports);
            }
            foreach (MessagePort<T> port in ports)
            {
                port.Post(newConfiguration);
            }
        }

        private T Read<T>() where T : class, new()
        {
            XElement element = m_root.Element(typeof(T).Name);
            if (element == null)
            {
                return new T();
            }
            var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(typeof(T).Name));
            using (XmlReader reader = element.CreateReader())
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
