// Stand-in for the maker's configuration library (Lantedor.Configuration): configuration classes read
// from the program's .config file, from the element named by their ConfigurationClass attribute.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Lantedor.Configuration
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ConfigurationClassAttribute : Attribute
    {
        /// <summary>Name of the configuration element.</summary>
        public string DefaultName { get; set; }
    }

    public static class GlobalConfigurationManager
    {
        /// <summary>
        /// The section of T in the program's .config file (the first element named after T's
        /// ConfigurationClass attribute, read with XmlSerializer), or a new T when there is none.
        /// </summary>
        public static T GetExeConfigurationSection<T>() where T : class, new()
        {
            var attribute = (ConfigurationClassAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(ConfigurationClassAttribute));
            string name = attribute != null && !string.IsNullOrEmpty(attribute.DefaultName) ? attribute.DefaultName : typeof(T).Name;
            string file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return new T();
            }
            var element = XDocument.Load(file).Descendants(name).FirstOrDefault();
            if (element == null)
            {
                return new T();
            }
            var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(name));
            using (var reader = element.CreateReader())
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
