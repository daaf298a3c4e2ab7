using Lantedor.Client.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Service to resolve icons. It retrieves automatically all IIconResolver
    /// </summary>
    public interface IIconResolverService
    {
        /// <summary>
        /// Get first resolved icon based on the order of priority of each concret IIconResolver
        /// </summary>
        /// <param name="sender">The object using the service</param>
        /// <param name="target">Object for what we need the icon. For example a control</param>
        /// <returns>First resolved icon</returns>
        Task<Icons?> GetFirstIconAsync(object sender, object target);

        /// <summary>
        /// Get all resolved icons sorted on by priority using all IIconResolver
        /// </summary>
        /// <param name="sender">The object using the service</param>
        /// <param name="target">Object for what we need the icon. For example a control</param>
        /// <returns>Sorted collection</returns>
        Task<IEnumerable<Icons>> GetIconsAsync(object sender, object target);
    }
}
