namespace Lantedor.Mobile.Core.Helpers;

public static class DeviceHelper
{
    ///<summary>Calls the action on main thread (invokes on main thread only if needed) and eats any exception</summary>
    public static void SafeBeginInvoke(Action action)
    {
        // Only exceptions raised while dispatching, or by the action when run inline, are traced
        // and swallowed; a queued action's exceptions are not caught here.
        try
        {
            if(Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(action);
            }

            else
            {
                action();
            }
        }

        catch(Exception e)
        {
            Microsoft.Maui.Controls.Application.Current.Trace("SafeInvoke Failed", e, null, nameof(SafeBeginInvoke));
        }
    }
}
