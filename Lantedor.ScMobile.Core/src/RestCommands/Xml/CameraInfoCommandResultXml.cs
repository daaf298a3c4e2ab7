/*
 * XmlSerializer mapping for a cameraInfo element in which every capability arrives as text. Each
 * *AsString property receives the raw element value. The matching bool property, ignored by the
 * serializer, reports true only when that text equals "true" ignoring case, so "True" counts but
 * "1" or "yes" give false. Eight of the bool getters read their string without a null check.
 * CanUseDigitalZoom, CanUseFocusIrisElements, SupportIrisElement and SupportFocusElement treat a
 * missing value as false.
 */
using Lantedor.Mobile.Core.Data;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    using System;
    using System.Xml.Serialization;

    [XmlRoot("cameraInfo", IsNullable = false)]
    public class CameraInfoCommandResultXml
    {
        [XmlIgnore]
        public bool CanAddBookmark
        {
            get
            {
                // If canAddBookmark was absent, the string is null and this getter throws
                // NullReferenceException. The same holds for every other getter here that calls
                // Equals directly.
                return this.CanAddBookmarkAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// typeof(string) fixes the serialized type. IsNullable = false means a null value is left
        /// out on write rather than emitted as a nil element.
        /// </summary>
        [XmlElement("canAddBookmark", typeof(string), IsNullable = false)]
        public string CanAddBookmarkAsString
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool CanCenterOnClick
        {
            get
            {
                return this.CanCenterOnClickAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        [XmlElement("canCenterOnClick", typeof(string), IsNullable = false)]
        public string CanCenterOnClickAsString
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool CanExecuteBasicPtzOperations
        {
            get
            {
                return this.CanExecuteBasicPtzOperationsAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        [XmlElement("canExecuteBasicPtzOperations", typeof(string), IsNullable = false)]
        public string CanExecuteBasicPtzOperationsAsString
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool CanRecordManually
        {
            get
            {
                return this.CanRecordManuallyAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        [XmlElement("canRecordManually", typeof(string), IsNullable = false)]
        public string CanRecordManuallyAsString
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool CanUseDigitalZoom
        {
            get
            {
                var str = this.CanUseDigitalZoomAsString;
                // This getter is null-checked, so an absent canUseDigitalZoom element reads as
                // false instead of throwing.
                return str != null && str.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        [XmlElement("canUseDigitalZoom", typeof(string), IsNullable = false)]
        public string CanUseDigitalZoomAsString
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool CanUseFocusIrisElements
        {
            get
            {
                return this.CanUseFocusIrisElementsAsString != null && this.CanUseFocusIrisElementsAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// IsNullable = true lets a null value be written as an xsi:nil element and read back as
        /// null; the getter then reports false.
        /// </summary>
        [XmlElement("canUseFocusIrisElements", typeof(string), IsNullable = true)]
        public string CanUseFocusIrisElementsAsString
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool SupportIrisElement
        {
            get
            {
                // Iris and focus support are reported separately from CanUseFocusIrisElements, and
                // each is false when its element is missing.
                return null != this.SupportIrisElementAsString && this.SupportIrisElementAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        [XmlElement("supportIrisElement", typeof(string), IsNullable = true)]
        public string SupportIrisElementAsString
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool SupportFocusElement
        {
            get
            {
                return null != this.SupportFocusElementAsString && this.SupportFocusElementAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        [XmlElement("supportFocusElement", typeof(string), IsNullable = true)]
        public string SupportFocusElementAsString
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool CanUsePresets
        {
            get
            {
                // Like CanAddBookmark, this getter and the ones below it assume their element was
                // present.
                return this.CanUsePresetsAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        [XmlElement("canUsePresets", typeof(string), IsNullable = false)]
        public string CanUsePresetsAsString
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool CanUseSpecificCommands
        {
            get
            {
                return this.CanUseSpecificCommandsAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        [XmlElement("canUseSpecificCommands", typeof(string), IsNullable = false)]
        public string CanUseSpecificCommandsAsString
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool CanViewLive
        {
            get
            {
                return this.CanViewLiveAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        [XmlElement("canViewLive", typeof(string), IsNullable = false)]
        public string CanViewLiveAsString
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool CanViewPlayback
        {
            get
            {
                return this.CanViewPlaybackAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        [XmlElement("canViewPlayback", typeof(string), IsNullable = false)]
        public string CanViewPlaybackAsString
        {
            get;
            set;
        }
    }
}
