using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// The root name "html" lets an HTML response deserialize into an empty object.
    /// </summary>
    [XmlRootAttribute("html", IsNullable = false)]
    public class TestLinkCommandResult
    {
        //This is a ugly hack, note the xml root name being html, and the absence of props set on this object
    }
}
