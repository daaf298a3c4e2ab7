/*
 * Contract that supplies a font resource as a Stream for callers to read.
 */
using System.IO;

namespace Lantedor.Mobile.Core.Services;
public interface IGenFontService
{
    Stream LoadFontResourceStream();
}
