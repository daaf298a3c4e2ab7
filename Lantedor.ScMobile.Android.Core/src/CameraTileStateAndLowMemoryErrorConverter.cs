using Android.App;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// The error text of a tile: the low-memory message while memory is low, else the message of
    /// the error state.
    /// </summary>
    public class CameraTileStateAndLowMemoryErrorConverter : IBindingConverter2<CameraTileStateBase, bool, string>
    {
        private readonly CameraTileStateErrorConverter m_errorConverter = new CameraTileStateErrorConverter();

        public string Convert(CameraTileStateBase state, bool lowMemory)
        {
            if (lowMemory)
            {
                return Application.Context.GetString(Resource.String.ErrorLowMemory);
            }

            return m_errorConverter.Convert(state);
        }
    }
}
