/*
 * Declares conversion of reference-type entities to and from XML strings or XElement, and a test
 * of whether an element can be deserialized.
 */
using System.Xml.Linq;

namespace Lantedor.ScMobile.Core.Entities
{
    public interface IEntityXmlSerializer
    {
        T Deserialize<T>(string xml) where T : class;

        T Deserialize<T>(XElement xelement) where T : class;

        string Serialize<T>(T entity) where T : class;

        bool CanDeserializeEntity(XElement xelement);
    }
}
