/*
 * Builds one WebRTC PeerConnectionFactory for the whole process and exposes it through an instance
 * property. The constructor reads the application context and the shared EGL base. Under a static
 * lock, the first constructor initializes the WebRTC library and builds the factory, with default
 * video decoder and encoder factories bound to that EGL context. Later instances reuse the factory
 * stored in the static field.
 */
using Android.Content;
using Lantedor.Mobile.Maui.WebRTC.Android;

namespace Lantedor.Mobile.Core.Services;

public class AndroidPeerConnectionFactoryProvider : IAndroidPeerConnectionFactoryProvider
{
    private static readonly object _syncRoot = new object();
    private static PeerConnectionFactory? _peerConnectionFactory;
    /// <summary>
    /// Because the field is static, every instance returns the factory built by whichever
    /// constructor ran first.
    /// </summary>
    public PeerConnectionFactory PeerConnectionFactory => _peerConnectionFactory!;

    public AndroidPeerConnectionFactoryProvider(IApplicationContextProvider applicationContextProvider, IEglBaseProvider eglBaseProvider)
    {
        Context androidContext = applicationContextProvider.ApplicationContext;
        IEglBase eglBase = eglBaseProvider.EglBase;
        // The lock plus the null check mean only one constructor, even across threads, runs
        // Initialize and the builder; later ones skip straight out.
        lock (_syncRoot)
        {
            if (_peerConnectionFactory is null)
            {
                PeerConnectionFactory.InitializationOptions? initializationOptions = PeerConnectionFactory.InitializationOptions.InvokeBuilder(androidContext)!
                                                                                                    .CreateInitializationOptions();
                // Library initialization has to happen before the factory builder is invoked
                // below.
                PeerConnectionFactory.Initialize(initializationOptions);

                // The decoder and encoder share the EGL context from IEglBaseProvider, so video
                // frames and codecs use the same rendering context as the rest of the WebRTC code.
                var videoDecoderFactory = new DefaultVideoDecoderFactory(eglBase.EglBaseContext);
                var videoEncoderFactory = new DefaultVideoEncoderFactory(eglBase.EglBaseContext, false, false);
                var options = new PeerConnectionFactory.Options();

                _peerConnectionFactory = PeerConnectionFactory.InvokeBuilder()!
                                                              .SetVideoDecoderFactory(videoDecoderFactory)!
                                                              .SetVideoEncoderFactory(videoEncoderFactory)!
                                                              .SetOptions(options)!
                                                              .CreatePeerConnectionFactory();
            }
        }
    }
}
