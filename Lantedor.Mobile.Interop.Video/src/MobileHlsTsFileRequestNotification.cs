using System;
using Lantedor.Mobile.Interop.Video.HttpStreaming;

namespace Lantedor.Mobile.Interop.Video
{
	///<summary>
	/// Get Hls Ts file request notification
    ///</summary>
	public class MobileHlsTsFileRequestNotification
    {
        /// <summary>
        /// Context is required; a null one throws before any field is set.
        /// </summary>
        public MobileHlsTsFileRequestNotification( HttpContext context , int segmentId , int videoLength, Guid instanceId)
		{
            if ( context == null )
            {
                throw new ArgumentNullException( "context" );
            }
            Context = context;
			SegmentId = segmentId;
			// The segment length is the time value of the request, in milliseconds.
			SegmentLength = videoLength;
		    InstanceId = instanceId;
		}
        /// <summary>
        /// Gets the Segment ID requested
        /// </summary>
        public int SegmentId { get; private set; }

		/// <summary>
		/// Gets the requested segment length in milliseconds
		/// </summary>
		public int SegmentLength { get; private set; }

        /// <summary>
        /// Gets or sets the data bytes sent count
        /// </summary>
        public long DataSentLength { get; set; }

        /// <summary>
        /// Gets the context containing the presentation and request context
        /// </summary>
        public HttpContext Context { get; private set; }
        /// <summary>
        /// Unique instance id for playback session
        /// </summary>
        public Guid InstanceId { get; private set; }
    }
}
