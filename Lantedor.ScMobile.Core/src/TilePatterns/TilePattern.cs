/*
 * Describes one tile layout read from XML: its id, grid size, allowed orientations and rows of
 * tiles. OrientationMode holds the raw attribute text, and SupportedOrientations turns it into
 * enum values lazily and caches them. TileCount adds up the tiles of all rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.TilePatterns
{
    [XmlRootAttribute("pattern", IsNullable = false)]
    public class TilePattern
    {
        #region Instance Fields
        private const string ORIENTATION_MODE_PORTRAIT = "portrait";
        private const string ORIENTATION_MODE_LANDSCAPE = "landscape";
        private const string ORIENTATION_MODE_BOTH = "both";

        /// <summary>
        /// Filled on the first successful read of SupportedOrientations and never reset, so a later
        /// change to OrientationMode is not reflected.
        /// </summary>
        private IEnumerable<Orientation> m_supportedOrientations;
        #endregion

        #region Types

        public enum Orientation
        {
            Portrait,
            Landscape
        }
        #endregion

        #region Properties

        [XmlAttribute("id")]
        public Guid Id { get; set; }

        [XmlAttribute("rows")]
        public int RowCount { get; set; }

        [XmlAttribute("columns")]
        public int ColumnCount { get; set; }

        [XmlAttribute("orientation")]
        public string OrientationMode { get; set; }

        [XmlIgnore]
        public IEnumerable<Orientation> SupportedOrientations
        {
            get
            {
                // A null OrientationMode throws from ToLower; an unrecognized value throws
                // ArgumentOutOfRangeException and caches nothing, so every read throws again.
                if (m_supportedOrientations == null)
                {
                    //need to use lower since "Both" is not the same as "both" but should work
                    if (OrientationMode.ToLower().Equals(ORIENTATION_MODE_BOTH))
                    {
                        // "both" lists Portrait before Landscape.
                        m_supportedOrientations = new[] { Orientation.Portrait, Orientation.Landscape };
                    }
                    else if (OrientationMode.ToLower().Equals(ORIENTATION_MODE_PORTRAIT))
                    {
                        m_supportedOrientations = new[] { Orientation.Portrait };
                    }
                    else if (OrientationMode.ToLower().Equals(ORIENTATION_MODE_LANDSCAPE))
                    {
                        m_supportedOrientations = new[] { Orientation.Landscape };
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }
                return m_supportedOrientations;
            }
        }

        [XmlElement("row")]
        public Row[] Rows { get; set; }

        [XmlIgnore]
        public int TileCount
        {
            // Counts tiles, not grid cells: rows of 2 and 3 tiles give 5 even if a tile spans
            // several cells. Aggregate has no seed, so an empty Rows array throws
            // InvalidOperationException.
            get { return Rows.Select(r => r.Tiles.Count()).Aggregate((a, b) => a + b); }
        }
        #endregion
    }
}
