
/*
 * HTTP verbs; each member's StringValue attribute holds its uppercase HTTP method name.
 */
namespace Lantedor.Mobile.Core.RestApi
{
    public enum RestCommandMethodType
    {
        [StringValue(StringValue = "GET")]
        Get,
        [StringValue(StringValue = "POST")]
        Post,
        [StringValue(StringValue = "PUT")]
        Put,
        [StringValue(StringValue = "DELETE")]
        Delete
    }
}
