/*
 * Root of the patterns XML; each repeated pattern element becomes one TilePattern.
 */
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.TilePatterns
{
    [XmlRootAttribute("patterns")]
    public class TileDocument
    {
        #region Properties

        [XmlElement("pattern")]
        public TilePattern[] TilePatterns { get; set; }
        #endregion
    }
}
