/*
 * Represents a failure whose cause is only a text message, kept in the Error property.
 */
namespace Lantedor.Mobile.Core.WebRtc;

public class ErrorStringException(string error) : Exception
{
    public string Error { get; private set; } = error;
}
