using Microsoft.Maui.Controls;
using System.Collections.Generic;

namespace Lantedor.Mobile.Core.Navigation
{
    /// <summary>
    /// This will never absorbe an exception. 
    /// The idea is to let the caller handle the exception presentation themselvesa
    /// </summary>
    internal interface IPageFactory
    {
        /// <summary>
        /// A single navigation url may produce more than one page.
        /// </summary>
        IEnumerable<Page> GetPagesFromNavigationUrl(string navigationUrl);
    }
}
