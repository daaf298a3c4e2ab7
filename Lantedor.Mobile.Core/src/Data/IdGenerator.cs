/*
 * Builds a random identifier from a new Guid's text, using the "N" form if the requested format
 * string is rejected.
 */
using System;

namespace Lantedor.Mobile.Core.Data
{
    public static class IdGenerator
    {
        public static string GenerateGuid(int length = 10, string format="N") {
            string guid;

            try {
                guid = Guid.NewGuid().ToString(format);
            } catch (FormatException) {
                guid = Guid.NewGuid().ToString("N");
            }

            // A length past the end of the Guid text becomes 10, and a zero or negative length
            // returns the whole text.
            if (length > guid.Length) {
                length = 10;
            }

            if (length <= 0) {
                return guid;
            }
            return guid.Substring(0, length);
        }
    }
}
