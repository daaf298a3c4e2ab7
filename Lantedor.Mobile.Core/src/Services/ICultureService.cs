/*
 * Sets the culture from a Language value and exposes the current CultureInfo.
 */
using Lantedor.Resources;
using System.Globalization;

namespace Lantedor.Mobile.Core.Services
{
    public interface ICultureService
    {
        void SetCulture(Language language);

        CultureInfo CurrentCulture { get; }
    }
}
