/*
 * Adds font icons with a command and an optional color; an icon is removed by the same source
 * string it was added with.
 */
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Lantedor.Mobile.Core.Services
{
    public interface IGlobalToolbarService
    {
        void AddFontIcon(string fontIconSource, ICommand iconCommand, Color iconColor = null);

        void RemoveIcon(string fontIconSource);
    }
}
