/*
 * One tile of a row, read from its id, rowspan and colspan XML attributes.
 */
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.TilePatterns
{
    [XmlRootAttribute("tile")]
    public class Tile
    {
        #region Properties

        [XmlAttribute("id")]
        public int Id { get; set; }
        [XmlAttribute("rowspan")]
        public int RowSpan { get; set; }
        [XmlAttribute("colspan")]
        public int ColSpan { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// XmlSerializer uses this constructor, so an omitted rowspan or colspan attribute leaves a
        /// span of 1.
        /// </summary>
        public Tile()
        {
            RowSpan = 1;
            ColSpan = 1;
        }
        #endregion
    }
}
