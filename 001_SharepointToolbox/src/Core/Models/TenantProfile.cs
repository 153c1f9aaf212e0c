namespace SharepointToolbox.Core.Models;

/// <summary>
/// Mutable so a profile can be edited and saved in place.
/// </summary>
public class TenantProfile
{
    public string Name { get; set; } = "";
    public string TenantUrl { get; set; } = "";
    public string ClientId { get; set; } = "";
}
