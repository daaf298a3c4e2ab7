/*
 * Builds a URL query string from a NameValueCollection, with each value of a key as its own
 * URL-encoded pair, so key "a" with values "1" and "2" gives "?a=1&a=2".
 */
using System.Collections.Specialized;
using System.Linq;

namespace Lantedor.Mobile.Core.Extensions;

public static class CollectionExtensions
{
    /// <summary>
    /// Converts a NameValueCollection to a QueryString
    /// </summary>
    /// <param name="data">Collection of strings</param>
    /// <returns></returns>
    public static string ToQueryString( this NameValueCollection data )
    {
        var array = (from key in data.AllKeys
            from value in data.GetValues( key )
            select string.Format(
                "{0}={1}",
                System.Net.WebUtility.UrlEncode( key ),
                System.Net.WebUtility.UrlEncode( value ) ) )
            .ToArray();
            
        // An empty collection still yields "?".
        return "?" + string.Join( "&", array );
    }
}
