using Lantedor.Client;
using Lantedor.Mobile.Core.Enums;
using Lantedor.Resources;
using System.Text.RegularExpressions;

namespace Lantedor.Mobile.Core.Extensions;

/// <summary>
/// Provides extension methods for common <see cref="string"/> procedures.
/// </summary>
public static class StringExtensions
{
    #region --IsSecure Constants Patterns--
    /// <summary>
    /// This matches any character outside the allowed set: letters, digits, currency symbols, the
    /// listed punctuation, newline, hyphen, backslash and space. Tabs and other control characters
    /// therefore count as invalid.
    /// </summary>
    private static readonly string _invalidStringPattern = "[^\\p{L}\\p{N}\\p{Sc}!@&=+$#%?*:;_,.~\"'`°^<>«»(){}[\\]|\\/\\n\\-\\\\ ]";
    /// <summary>
    /// The first character may not be ';', '=', '+', '-', '@' or a space.
    /// </summary>
    private static readonly string _invalidFirstCharactersPattern = "[;=+\\-@ ]";
    #endregion

    #region Compiled Patterns and File Name Constants
    private static readonly Regex _regexInvalidString = new(_invalidStringPattern);
    /// <summary>
    /// Any of these nine characters makes a file name invalid.
    /// </summary>
    private const string _forbiddenCharsInFileName = "\\/:*?\"<>|";
    #endregion

    /// <summary>
    /// Apply a automatic casting value to the received string.
    /// Please note that this will only apply to the simple types.
    /// While using this extension in a text box, make sure your markup parameters are correct.
    /// The following types are checked in this order:
    /// bool, int, Language, DistanceUnit, Guid, TimeSpan, DateTime, otherwise string.
    /// </summary>
    /// <param name="textValue">The string that should be converted.</param>
    /// <returns>The object to which the text actually references to.</returns>
    public static object ToBoxedObject(this string textValue)
    {
        // The order matters. "1" becomes int, not bool, and integer text never reaches the enum
        // branches. Null input falls through every check and returns null.
        if (bool.TryParse(textValue?.ToLowerInvariant(), out var resultBool))
        {
            return resultBool;
        }
        else if (int.TryParse(textValue, out var resultInt))
        {
            return resultInt;
        }
        else if (Enum.TryParse<Language>(textValue, true, out var resultLanguage))
        {
            return resultLanguage;
        }
        else if (Enum.TryParse<DistanceUnit>(textValue, true, out var resultMapDistancesUnit))
        {
            return resultMapDistancesUnit;
        }
        else if (Guid.TryParse(textValue, out var resultGuid))
        {
            return resultGuid;
        }
        else if (TimeSpan.TryParse(textValue, out var resultTimeSpan))
        {
            return resultTimeSpan;
        }
        else if (DateTime.TryParse(textValue, out var resultDateTime))
        {
            return resultDateTime;
        }
        else
        {
            return textValue;
        }
    }

    /// <summary>
    /// Ensures that a string value is valid.
    /// </summary>
    /// <param name="stringInput">The string to evaluate.</param>
    /// <returns>
    /// <list type="bullet">
    /// <listheader>
    /// <term>Type</term>
    /// <description>Description</description>
    /// </listheader>
    /// <item>
    /// <term>None</term>
    /// <description>The string is valid.</description>
    /// </item>
    /// <item>
    /// <term>InvalidFirstCharacter</term>
    /// <description>There's an invalid character as first character of the string.  The message include the invalid characters.</description>
    /// </item>
    /// <item>
    /// <term>InvalidCharacter</term>
    /// <description>There's an invalid character in the string.  The message include the invalid characters.</description>
    /// </item>
    /// </list>
    /// </returns>
    public static (TextErrorType TextErrorType, string Message) IsSecure(this string? stringInput)
    {
        // Null and empty input are reported as valid.
        if (!string.IsNullOrEmpty(stringInput))
        {
            string firstChar = stringInput[0].ToString();
            // Only the first character is tested here, so at most one character is reported.
            var firstCharactersMatch = Regex.Matches(firstChar, _invalidFirstCharactersPattern);

            if (firstCharactersMatch.Count > 0)
            {
                // The resource text must contain a {0} placeholder for the quoted, comma-joined
                // characters.
                return (TextErrorType.InvalidFirstCharacter, string.Format(ResourcesProvider.GetString("STE_MESSAGE_INFO_FIRST_CHARACTER_CANNOT_BE"), string.Join(",", firstCharactersMatch.Cast<Match>().Select(m => $"'{m}'"))));
            }

            // Every occurrence is reported with no de-duplication, so a repeated character is
            // listed once per occurrence.
            var matches = _regexInvalidString.Matches(stringInput);

            if (matches.Count > 0)
            {
                return (TextErrorType.InvalidCharacter, string.Format(ResourcesProvider.GetString("STE_MESSAGE_INFO_CANNOT_BE_USED"), string.Join(",", matches.Cast<Match>().Select(m => $"'{m}'"))));
            }
        }

        return (TextErrorType.None, string.Empty);
    }

    /// <summary>
    /// Checks if the string contains only valid characters for a file name.
    /// </summary>
    /// <param name="stringInput">The string to check.</param>
    /// <returns>True if the string is valid, false otherwise.</returns>
    public static bool ContainsOnlyValidCharactersForFileName(this string stringInput)
    {
        // An empty name is rejected, but a whitespace-only name passes.
        if (string.IsNullOrEmpty(stringInput))
        {
            return false;
        }

        return !stringInput.Any(character => _forbiddenCharsInFileName.Contains(character));
    }

    /// <summary>
    /// If the original string is null or white space, the replacement string is returned otherwise the original string.
    /// Will never return null.
    /// </summary>
    /// <param name="originalString">The original string.</param>
    /// <param name="replacementString">The replacement string.</param>
    /// <returns>Either the original string if anything is written in it or the replacement string.</returns>
    public static string ReplaceIfNullOrWhiteSpace(this string originalString, string replacementString)
    {
        return string.IsNullOrWhiteSpace(originalString) ? replacementString : originalString;
    }
}
