/*
 * Mutable holder for client credentials, authority and scope; every property may be null.
 */
namespace Lantedor.Mobile.Core.Services;

public class OpenIdAuthoritySignatureData
{
    public string? ClientId { get; set; }
    public string? ClientSecret { get; set; }
    public string? Authority { get; set; }
    public string? Scope { get; set; }
}
