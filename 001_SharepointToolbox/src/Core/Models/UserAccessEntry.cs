namespace SharepointToolbox.Core.Models;

/// <summary>
/// One user's access to one object, for the user access reports. PrincipalType EXTUSER marks a
/// guest from outside the tenant.
/// </summary>
public class UserAccessEntry
{
    public string UserLogin { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string PrincipalType { get; init; } = string.Empty;
    public string Url { get; init; } = string.Empty;
    public string ObjectTitle { get; init; } = string.Empty;
    public string ObjectType { get; init; } = string.Empty;
    public string PermissionLevels { get; init; } = string.Empty;
    public string GrantedThrough { get; init; } = string.Empty;
}
