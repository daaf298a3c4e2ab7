using System;
using Android.Media;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Provides a means to control the speakerphone.
    /// </summary>
    public interface ISpeakerphoneController
    {
        /// <summary>
        /// Sets the desired <c>SpeakerphoneOn</c> of the <see cref="AudioManager"/>.
        /// </summary>
        void SetSpeakerphone(bool speakerphoneOn);

        /// <summary>
        /// Represents the desired <c>SpeakerphoneOn</c> of the <see cref="AudioManager"/>.
        /// </summary>
        bool IsSpeakerphoneOn { get; }

        /// <summary>
        /// Raised when the desired <c>SpeakerphoneOn</c> of the <see cref="AudioManager"/> has changed.
        /// </summary>
        event EventHandler SpeakerphoneStateChanged;
    }
}
