/*
 * Maps a string page id to a page Type.
 */
using System;

namespace Lantedor.Mobile.Core.Navigation
{
    public interface IPageInformation
    {
        Type GetPageType(string pageId);
    }
}
