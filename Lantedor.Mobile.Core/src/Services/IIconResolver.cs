using Lantedor.Client.Enums;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    /// <summary>
    /// Contract implemented by an icon resolver
    /// </summary>
    public interface IIconResolver
    {
        /// <summary>
        /// Priority to know the order of the resolver when two resolver are handling a target specifically
        /// The first one with the smallest value of <see cref="Priority"/> will be taken
        /// </summary>
        int Priority { get; }

        /// <summary>
        /// Resolve the concret icon for the target 
        /// </summary>
        /// <param name="target">sender</param>
        /// <returns>It can return null when target is not handled by the resolver</returns>
        Task<Icons?> ResolveAsync(object target);
    }
}
