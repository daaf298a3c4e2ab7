/*
 * Reports a player state, read from one byte and cast to PlayerState, along with a length-prefixed
 * UTF-8 text, both decoded by StreamEventDecoder.
 */
namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    public class PlayerStateStreamEvent : StreamEventBase
    {
        public const string TypeName = "playerstate";

        public override string EventTypeName
        {
            get { return TypeName; }
        }

        /// <summary>
        /// Holds an empty string, not null, when the payload's text length is zero.
        /// </summary>
        public string ExtraInfo { get; private set; }

        /// <summary>
        /// Gets the video player state.
        /// </summary>
        public PlayerState PlayerState { get; private set; }

        public PlayerStateStreamEvent(PlayerState playerState, string extraInfo)
        {
            PlayerState = playerState;
            ExtraInfo = extraInfo;
        }
    }
}
