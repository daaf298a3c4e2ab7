/*
 * Records which page Type belongs to a given string page id.
 */
using System;

namespace Lantedor.Mobile.Core.Navigation
{
    public interface IPageRegistration
    {
        void RegisterPage(string pageId, Type pageType);
    }
}
