using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZHomeCommand command
    //
    // <action uid="0">
    //     <camera streamer="..."/>
    //     <ptz>
    //         <home></home>
    //     </ptz>
    // </action>
    //
    [XmlRoot("action", IsNullable = false)]
    public class PtzHomeCommandPayloadXml
    {
        #region Public Properties
        
        /// <summary>
        /// Only the ptz child of action is mapped here. The uid attribute and the camera element in
        /// the sample are not members of this class, and the same holds for every payload below.
        /// </summary>
        [XmlElement("ptz", typeof(PtzHomeXmlElement), IsNullable = false)]
        public PtzHomeXmlElement Ptz { get; set; }

        #endregion

        #region Constructors

        public PtzHomeCommandPayloadXml()
        {
            // Ptz is created up front, because with IsNullable = false a null Ptz would leave the
            // ptz element out entirely.
            Ptz = new PtzHomeXmlElement();
        }

        #endregion
    }

    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZFlipCommand command
    //
    // <action uid="0">
    //     <camera streamer="..."/>
    //     <ptz>
    //         <flip></flip>
    //     </ptz>
    // </action>
    //
    [XmlRoot("action", IsNullable = false)]
    public class PtzFlipCommandPayloadXml
    {
        #region Public Properties
        
        [XmlElement("ptz", typeof(PtzFlipXmlElement), IsNullable = false)]
        public PtzFlipXmlElement Ptz { get; set; }

        #endregion

        #region Constructors

        public PtzFlipCommandPayloadXml()
        {
            Ptz = new PtzFlipXmlElement();
        }

        #endregion
    }

    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZFocusCommand command
    //
    // <action uid="0">
    //     <camera streamer="..."/>
    //     <ptz>
    //         <focusspeed>xxx</focusspeed>
    //     </ptz>
    // </action>
    //
    [XmlRoot("action", IsNullable = false)]
    public class PtzFocusCommandPayloadXml
    {
        #region Public Properties
        
        [XmlElement("ptz", typeof(PtzFocusXmlElement), IsNullable = false)]
        public PtzFocusXmlElement Ptz { get; set; }

        #endregion

        #region Constructors

        public PtzFocusCommandPayloadXml()
        {
            Ptz = new PtzFocusXmlElement();
        }

        public PtzFocusCommandPayloadXml(int speed)
        {
            // The speed is passed through unchecked; the parameterless form sends 0.
            Ptz = new PtzFocusXmlElement(speed);
        }

        #endregion
    }

    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZIrisCommand command
    //
    // <action uid="0">
    //     <camera streamer="..."/>
    //     <ptz>
    //         <irisspeed>xxx</irisspeed>
    //     </ptz>
    // </action>
    //
    [XmlRoot("action", IsNullable = false)]
    public class PtzIrisCommandPayloadXml
    {
        #region Public Properties
        
        [XmlElement("ptz", typeof(PtzIrisXmlElement), IsNullable = false)]
        public PtzIrisXmlElement Ptz { get; set; }

        #endregion

        #region Constructors

        public PtzIrisCommandPayloadXml()
        {
            Ptz = new PtzIrisXmlElement();
        }

        public PtzIrisCommandPayloadXml(int speed)
        {
            Ptz = new PtzIrisXmlElement(speed);
        }

        #endregion
    }

    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZPanTiltCommand command
    //
    // <action uid="0">
    //     <camera streamer="..."/>
    //     <ptz>
    //         <panspeed>xxx</panspeed>
    //         <tiltspeed>xxx</tiltspeed>
    //     </ptz>
    // </action>
    //
    [XmlRoot("action", IsNullable = false)]
    public class PtzPanTiltCommandPayloadXml
    {
        #region Public Properties
        
        [XmlElement("ptz", typeof(PtzPanTiltXmlElement), IsNullable = false)]
        public PtzPanTiltXmlElement Ptz { get; set; }

        #endregion

        #region Constructors

        public PtzPanTiltCommandPayloadXml()
        {
            // A default-constructed payload still carries a full ptz element, with both speeds at
            // 0.
            Ptz = new PtzPanTiltXmlElement();
        }

        public PtzPanTiltCommandPayloadXml(int panSpeed, int tiltSpeed)
        {
            // Both speeds are passed through unchecked.
            Ptz = new PtzPanTiltXmlElement(panSpeed, tiltSpeed);
        }

        #endregion
    }

    //
    // <action uid="0">
    //     <camera streamer="...." />
    //     <ptz>
    //         <centerandzoom>
    //             <zoomrect>
    //                 <x>xxx</x>
    //                 <y>xxx</y>
    //                 <width>xxx</width>
    //                 <height>xxx</height>
    //            </zoomrect>
    //            <parentsize>
    //                <width>xxx</width>
    //                <height>xxx</height>
    //            </parentsize>
    //        </centerandzoom>
    //    </ptz>
    // </action>

    [XmlRoot("action", IsNullable = false)]
    public class PtzCenterAndClickCommandPayloadXml
    {
        #region Public Properties

        [XmlElement("ptz", typeof(PtzCenterAndClickCommandXmlElement), IsNullable = false)]
        public PtzCenterAndClickCommandXmlElement Ptz { get; set; }

        #endregion

        #region Constructors

        public PtzCenterAndClickCommandPayloadXml()
        {
            Ptz = new PtzCenterAndClickCommandXmlElement();
        }

        /// <summary>
        /// Argument order is size first, then click position. All four are int, so swapping them
        /// still compiles.
        /// </summary>
        public PtzCenterAndClickCommandPayloadXml(int parentWidth,
                                                  int parentHeight,
                                                  int clickPositionX,
                                                  int clickPositionY)
        {
            Ptz = new PtzCenterAndClickCommandXmlElement(parentWidth, parentHeight, clickPositionX, clickPositionY);
        }

        #endregion
    }

    /// <summary>
    /// Adds the centerandzoom level between ptz and the zoom rectangle and parent size.
    /// </summary>
    public class PtzCenterAndClickCommandXmlElement
    {
        #region Public Properties
       
        [XmlElement("centerandzoom", typeof(PtzCenterAndClickXmlElement), IsNullable = false)]
        public PtzCenterAndClickXmlElement CenterAndZoom { get; set; }

        #endregion

        #region Constructors

        public PtzCenterAndClickCommandXmlElement()
        {
            CenterAndZoom = new PtzCenterAndClickXmlElement();
        }

        public PtzCenterAndClickCommandXmlElement(int parentWidth, int parentHeight, int clickPositionX, int clickPositionY)
        {
            CenterAndZoom = new PtzCenterAndClickXmlElement(parentWidth, parentHeight, clickPositionX, clickPositionY);
        }

        #endregion
    }

    public class PtzCenterAndClickXmlElement
    {
        #region Public Properties

        [XmlElement("zoomrect", typeof(PtzZoomRectangleXmlElement), IsNullable = false)]
        public PtzZoomRectangleXmlElement ZoomRectangle { get; set; }
      
        [XmlElement("parentsize", typeof(PtzParentSizeXmlElement), IsNullable = false)]
        public PtzParentSizeXmlElement ParentSize { get; set; }

        #endregion
        
        #region Constructors

        public PtzCenterAndClickXmlElement()
        {
            // Both children are filled with zeros, so the element shape is complete before any
            // values are set.
            ZoomRectangle = new PtzZoomRectangleXmlElement();
            ParentSize = new PtzParentSizeXmlElement();
        }

        public PtzCenterAndClickXmlElement(int parentWidth, int parentHeight, int clickPositionX, int clickPositionY)
        {
            // The click becomes a zero-size zoom rectangle at its position. A tap at 320,240 in a
            // 640x480 view sends x=320, y=240, width=0, height=0 and parentsize 640x480.
            ZoomRectangle = new PtzZoomRectangleXmlElement(clickPositionX, clickPositionY, 0, 0);
            ParentSize = new PtzParentSizeXmlElement(parentWidth, parentHeight);
        }

        #endregion
    }

    public class PtzZoomRectangleXmlElement
    {
        #region Public Properties
       
        /// <summary>
        /// int is a value type, so x, y, width and height are always written, 0 included.
        /// </summary>
        [XmlElement("x", typeof(int))]
        public int X { get; set; }

        [XmlElement("y", typeof(int))]
        public int Y { get; set; }
       
        [XmlElement("width", typeof(int))]
        public int Width { get; set; }
        
        [XmlElement("height", typeof(int))]
        public int Height { get; set; }

        #endregion

        #region Constructors

        public PtzZoomRectangleXmlElement()
        {
            X = 0;
            Y = 0;
            Width = 0;
            Height = 0;
        }

        public PtzZoomRectangleXmlElement(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        #endregion
    }

    public class PtzParentSizeXmlElement
    {
        #region Public Properties
       
        [XmlElement("width", typeof(int))]
        public int Width { get; set; }
        
        [XmlElement("height", typeof(int))]
        public int Height { get; set; }

        #endregion
        
        #region Constructors

        public PtzParentSizeXmlElement()
        {
            Width = 0;
            Height = 0;
        }

        public PtzParentSizeXmlElement(int width, int height)
        {
            Width = width;
            Height = height;
        }

        #endregion
    }

    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZPresetCommand command
    //
    // <action uid="0">
    //     <camera streamer="..."/>
    //     <ptz>
    //         <preset>xxx</preset>
    //     </ptz>
    // </action>
    //
    [XmlRoot("action", IsNullable = false)]
    public class PtzPresetCommandPayloadXml
    {
        #region Public Properties
        
        [XmlElement("ptz", typeof(PtzPresetXmlElement), IsNullable = false)]
        public PtzPresetXmlElement Ptz { get; set; }

        #endregion

        #region Constructors

        public PtzPresetCommandPayloadXml()
        {
            Ptz = new PtzPresetXmlElement();
        }

        public PtzPresetCommandPayloadXml(int preset)
        {
            // The preset number is passed through unchecked; the parameterless form sends 0.
            Ptz = new PtzPresetXmlElement(preset);
        }

        #endregion
    }

    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZZoomCommand command
    //
    // <action uid="0">
    //     <camera streamer="...."/>
    //     <ptz>
    //         <zoomspeed>xxx</zoomspeed>
    //     </ptz>
    // </action>
    //
    [XmlRoot("action", IsNullable = false)]
    public class PtzZoomCommandPayloadXml
    {
        #region Public Properties
        
        [XmlElement("ptz", typeof(PtzZoomXmlElement), IsNullable = false)]
        public PtzZoomXmlElement Ptz { get; set; }

        #endregion

        #region Constructors

        public PtzZoomCommandPayloadXml()
        {
            Ptz = new PtzZoomXmlElement();
        }

        public PtzZoomCommandPayloadXml(int speed)
        {
            // The speed is passed through unchecked; the parameterless form sends 0.
            Ptz = new PtzZoomXmlElement(speed);
        }

        #endregion
    }

    /// <summary>
    /// Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZHomeCommand command
    /// <home></home>
    /// </summary>
    public class PtzHomeXmlElement
    {
        #region Public Properties
        
        [XmlElement("home", typeof(string), IsNullable = false)]
        public string Home { get; set; }

        #endregion

        #region Constructors

        public PtzHomeXmlElement()
        {
            // Must stay non-null. With IsNullable = false a null Home is left out, and ptz would
            // be written empty instead of holding an empty home element.
            Home = string.Empty;
        }

        #endregion
    }

    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZFlipCommand command
    // 
    // <flip></flip>
    //
    public class PtzFlipXmlElement
    {
        #region Public Properties
        
        [XmlElement("flip", typeof(string), IsNullable = false)]
        public string Flip { get; set; }

        #endregion

        #region Constructors

        public PtzFlipXmlElement()
        {
            // Must stay non-null for the same reason as Home: a null Flip drops the flip element
            // and leaves ptz empty.
            Flip = string.Empty;
        }

        #endregion
    }

    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZFocusCommand command
    // 
    // <focusspeed>xxx</focusspeed>
    //
    public class PtzFocusXmlElement
    {
        #region Public Properties
       
        /// <summary>
        /// Always written, since an int cannot be null; 0 when built with the parameterless
        /// constructor.
        /// </summary>
        [XmlElement("focusspeed", typeof(int))]
        public int FocusSpeed { get; set; }

        #endregion

        #region Constructors

        public PtzFocusXmlElement()
        {
            FocusSpeed = 0;
        }

        public PtzFocusXmlElement(int speed)
        {
            FocusSpeed = speed;
        }

        #endregion
    }

    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZIrisCommand command
    // 
    // <irisspeed>xxx</irisspeed>
    //
    public class PtzIrisXmlElement
    {
        #region Public Properties
        
        [XmlElement("irisspeed", typeof(int))]
        public int IrisSpeed { get; set; }

        #endregion

        #region Constructors

        public PtzIrisXmlElement()
        {
            IrisSpeed = 0;
        }

        public PtzIrisXmlElement(int speed)
        {
            IrisSpeed = speed;
        }

        #endregion
    }

    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZPanTiltCommand command
    // 
    // <panspeed>xxx</panspeed>
    // <tiltspeed>xxx</tiltspeed>
    //
    public class PtzPanTiltXmlElement
    {
        #region Public Properties
        
        [XmlElement("panspeed", typeof(int))]
        public int PanSpeed { get; set; }

        [XmlElement("tiltspeed", typeof(int))]
        public int TiltSpeed { get; set; }

        #endregion

        #region Constructors

        public PtzPanTiltXmlElement()
        {
            PanSpeed = 0;
            TiltSpeed = 0;
        }

        public PtzPanTiltXmlElement(int panSpeed, int tiltSpeed)
        {
            PanSpeed = panSpeed;
            TiltSpeed = tiltSpeed;
        }

        #endregion
    }

    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZPresetCommand command
    // 
    // <preset>xxx</preset>
    //
    public class PtzPresetXmlElement
    {
        #region Public Properties
        
        [XmlElement("preset", typeof(int))]
        public int Preset { get; set; }

        #endregion

        #region Constructors

        public PtzPresetXmlElement()
        {
            Preset = 0;
        }

        public PtzPresetXmlElement(int preset)
        {
            Preset = preset;
        }

        #endregion
    }

    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the PTZZoomCommand command
    // 
    // <zoomspeed>xxx</zoomspeed>
    //
    public class PtzZoomXmlElement
    {
        #region Public Properties
        
        [XmlElement("zoomspeed", typeof(int))]
        public int ZoomSpeed { get; set; }

        #endregion

        #region Constructors

        public PtzZoomXmlElement()
        {
            ZoomSpeed = 0;
        }

        public PtzZoomXmlElement(int speed)
        {
            ZoomSpeed = speed;
        }

        #endregion
    }
}
