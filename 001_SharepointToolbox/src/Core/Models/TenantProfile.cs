using System.Text.Json.Serialization;
using SharepointToolbox.Authentication;

namespace SharepointToolbox.Core.Models;

/// <summary>
/// Mutable so a profile can be edited and saved in place.
/// </summary>
public record TenantProfile
{
    public TenantProfile()
    {
    }

    /// <summary>
    /// A profile as the profile store keeps it: its name, tenant URL and last scanned site.
    /// </summary>
    public TenantProfile(string name, string tenantUrl, string lastSiteUrl)
    {
        Name = name;
        TenantUrl = tenantUrl;
        LastSiteUrl = lastSiteUrl;
    }

    /// <summary>Given by the profile service when the profile is first saved.</summary>
    public string Id { get; set; } = "";
    [JsonPropertyName("TenantName")]
    public string Name { get; set; } = "";
    public string TenantUrl { get; set; } = "";
    public string ClientId { get; set; } = "";
    public string LastSiteUrl { get; set; } = "";
    public string Username { get; set; } = "";
    public AuthMethod AuthMethod { get; set; }
    /// <summary>A token URL to ask for sign-in instead of Microsoft Entra ID.</summary>
    public string? UserUrl { get; set; }
}
