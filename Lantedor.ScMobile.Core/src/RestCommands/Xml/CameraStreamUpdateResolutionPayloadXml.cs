using System.Xml.Serialization;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    //
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the
    // UpdateCameraStreamResolutionCommand command
    //
    // <action uid="0">
    //     <camera streamer="..."/>
    //     <camerastreamresolution>
    //         <desiredStreamHeight>...</desiredStreamHeight>
    //         <desiredStreamWidth>...</desiredStreamWidth>
    //     </camerastreamresolution>
    // </action>
    //
    [XmlRoot("CameraStreamUpdateResolution")]
    public class CameraStreamUpdateResolutionPayloadXml
    {
        #region Public Properties
        
        /// <summary>
        /// The desired Height in pixels of the stream
        /// </summary>
        [XmlElement("desiredStreamHeight")]
        public int DesiredStreamHeight { get; set; }

        /// <summary>
        /// The desired Width in pixels of the stream
        /// </summary>
        [XmlElement("desiredStreamWidth")]
        public int DesiredStreamWidth { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The parameterless constructor required by serialization.
        /// </summary>
        public CameraStreamUpdateResolutionPayloadXml()
        {
        }

        /// <summary>
        /// The constructor to be used by the developer.
        /// </summary>
        /// <param name="desiredStreamResolutionSize"></param>
        public CameraStreamUpdateResolutionPayloadXml(Size desiredStreamResolutionSize)
        {
            // Copies both sides as they are; zero or negative sizes are not rejected. The
            // parameterless constructor leaves both at 0, and as int values they are always
            // written.
            DesiredStreamHeight = desiredStreamResolutionSize.Height;
            DesiredStreamWidth = desiredStreamResolutionSize.Width;
        }

        #endregion
    }
}
