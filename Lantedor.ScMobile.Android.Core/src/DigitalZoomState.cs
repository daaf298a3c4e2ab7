using Android.Graphics;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;
using System;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Zoom state of one tile, saved and restored as XML.
    /// </summary>
    [XmlRoot("DigitalZoomState", IsNullable = false)]
    public class DigitalZoomState
    {
        public enum TileState
        {
            None,
            Live,
            Playback
        }

        /// <summary>
        /// Defaults to no zoom: identity matrix, magnification 1 and no translation.
        /// </summary>
        public DigitalZoomState()
        {
            DigitalZoomMatrix = new Matrix();
            Magnification = 1.0f;
            TranslationXPixels = 0.0f;
            TranslationYPixels = 0.0f;
        }

        [XmlIgnore]
        public Matrix DigitalZoomMatrix { get; set; }

        /// <summary>
        /// XmlSerializer cannot serialize Matrix class, so convert it into a serializable float array.
        /// </summary>
        [XmlElement("DigitalZoomMatrixXml")]
        public float[] DigitalZoomMatrixXml
        {
            get
            {
                // The 3x3 matrix as the nine values Matrix.GetValues returns, in row order.
                var values = new float[9];
                DigitalZoomMatrix.GetValues(values);
                return values;
            }
            set
            {
                // A new matrix is built on every set, so a restored array replaces the state
                // instead of changing a matrix shared elsewhere.
                var matrix = new Matrix();
                matrix.SetValues(value);
                DigitalZoomMatrix = matrix;
            }
        }

        [XmlElement("LiveOverviewEnabled")]
        public bool LiveOverviewEnabled { get; set; }

        [XmlElement("Magnification")]
        public float Magnification { get; set; }

        [XmlElement("PtzMode")]
        public bool PtzMode { get; set; }

        [XmlIgnore]
        public CameraSelectionProperties CameraSelectionProperties { get; set; }

        /// <summary>
        /// XmlSerializer cannot serialize CameraSelectionProperties class, so convert it into a string
        /// </summary>
        [XmlElement("CameraSelectionPropertiesXml", IsNullable = false)]
        // ReSharper disable once InconsistentNaming
        public string CameraSelectionPropertiesXml
        {
            get
            {
                return EntitySelectionPropertiesHelper.XmlSerialize(CameraSelectionProperties);
            }

            set
            {
                // Text that does not deserialize to CameraSelectionProperties leaves the property
                // null.
                CameraSelectionProperties = EntitySelectionPropertiesHelper.XmlDeserialize(value) as CameraSelectionProperties;
            }
        }

        [XmlElement("StartStreamImmediately", IsNullable = false)]
        public bool StartStreamImmediately { get; set; }

        /// <summary>
        /// This is used to check if broadcast camera requests are valid. Broadcast messages are not affected by 'mute' variable.
        /// Therefore, a more strict check is required in order to prevent gzoom for unexpected cameras.
        /// </summary>
        [XmlElement("TileState")]
        public TileState StreamType { get; set; }

        [XmlElement("TranslationXPixels")]
        public float TranslationXPixels { get; set; }

        [XmlElement("TranslationYPixels")]
        public float TranslationYPixels { get; set; }

        public static DigitalZoomState Deserialize(String from)
        {
            return from.ParseXml<DigitalZoomState>();
        }

        /// <summary>
        /// Uses XmlSerializer explicitly so the XmlElement and XmlIgnore attributes on this class
        /// apply.
        /// </summary>
        public String Serialize()
        {
            return this.ToXml(SerializerType.XmlSerializer).ToString();
        }
    }
}
