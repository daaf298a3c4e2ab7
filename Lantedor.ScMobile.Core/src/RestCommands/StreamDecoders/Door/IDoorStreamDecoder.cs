using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using System;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Door
{
    /// <summary>
    /// Streams door events; dispose of it only after StopAsync has completed.
    /// </summary>
    public interface IDoorStreamDecoder : IDisposable
    {
        /// <summary>
        /// Reflects the lifecycle: None before Start, then Started, and finally Closed or Error.
        /// </summary>
        StreamDecoderState State { get; }

        /// <summary>
        /// Occurs when the connection is closed.
        /// </summary>
        event EventHandler Closed;

        /// <summary>
        /// Occurs when the connection returns an error.
        /// </summary>
        event EventHandler<StreamDecoderErrorEventArgs> Error;

        /// <summary>
        /// Occurs when a new DoorEvent is received.
        /// </summary>
        event EventHandler<DoorEventEventArgs> DoorEvent;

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
