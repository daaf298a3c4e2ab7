/*
 * A message with no data and a constructor that does nothing; only its type carries meaning.
 */
using Lantedor.Mobile.Common;

namespace Lantedor.Mobile.Net
{
    public class UpdateDevicesWithPushDisabledNotification 
    {
        #region Constructors
        public UpdateDevicesWithPushDisabledNotification()
        {
            
        }
        #endregion
    }
}
