using System;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    /// <summary>
    /// Interface that defines the different states of the Stream Decoder.
    /// </summary>
    public interface IVideoStreamDecoder : IDisposable
    {
        /// <summary>
        /// Same lifecycle as the door decoder: None, Started, then Closed or Error.
        /// </summary>
        StreamDecoderState State { get; }

        /// <summary>
        /// Occurs when the connection is closed, but the video has not reached the end (either because the client disconnected or because some error occured).
        /// </summary>
        event EventHandler Closed;

        /// <summary>
        /// Occurs when the connection returns an error.
        /// </summary>
        event EventHandler<StreamDecoderErrorEventArgs> Error;

        /// <summary>
        /// Occurs when a new StreamEvent is received.
        /// </summary>
        event EventHandler<StreamEventEventArgs> StreamEvent;

        /// <summary>
        /// Opens the connection with the server.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the decoder and waits for the background threads to coordinately end.
        /// </summary>
        Task StopAsync();
    }
}
