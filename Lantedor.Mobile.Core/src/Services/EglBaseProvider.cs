/*
 * Creates one EGL base when constructed and hands that same instance out through EglBase.
 */
using Lantedor.Mobile.Maui.WebRTC.Android;

namespace Lantedor.Mobile.Core.Services;

public record EglBaseProvider : IEglBaseProvider
{
    private readonly IEglBase _eglBase;

    public IEglBase EglBase => _eglBase;

    public EglBaseProvider()
    {
        _eglBase = EglHelper.Create();
    }
}
