/*
 * Empty mapping for an rsp logout response; no content is read from it.
 */
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    [XmlRoot("rsp", IsNullable = false)]
    public class LogoutCommandResult
    {
    }
}
