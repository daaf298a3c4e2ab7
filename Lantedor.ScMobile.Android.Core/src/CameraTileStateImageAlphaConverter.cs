using System.Linq;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// The video image is drawn opaque while the tile streams, and dimmed in every other state so
    /// the last frame shows behind the state message.
    /// </summary>
    public class CameraTileStateImageAlphaConverter : IBindingConverter<CameraTileStateType, float>
    {
        private const float DimmedAlpha = 0.3f;
        private readonly CameraTileStateType[] m_opaqueStates;

        public CameraTileStateImageAlphaConverter(params CameraTileStateType[] opaqueStates)
        {
            m_opaqueStates = opaqueStates;
        }

        public float Convert(CameraTileStateType state)
        {
            return m_opaqueStates.Contains(state) ? 1f : DimmedAlpha;
        }
    }
}
