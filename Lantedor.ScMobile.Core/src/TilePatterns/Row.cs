/*
 * Maps a row element; each repeated tile child is deserialized into Tiles.
 */
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.TilePatterns
{
    [XmlRootAttribute("row")]
    public class Row
    {
        #region Properties

        [XmlElement("tile")]
        public Tile[] Tiles { get; set; }
        #endregion
    }
}
