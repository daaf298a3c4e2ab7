/*
 * Exposes a read-only IEglBase from the Android WebRTC library.
 */
using Lantedor.Mobile.Maui.WebRTC.Android;

namespace Lantedor.Mobile.Core.Services;

public interface IEglBaseProvider
{
    IEglBase EglBase { get;  }
}
