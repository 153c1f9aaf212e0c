namespace SharepointToolbox.Core.Models;

/// <summary>
/// Users, logins and levels are each held as a single string per entry.
/// </summary>
public record PermissionEntry(string ObjectType, string Title, string Url, bool HasUniquePermissions,
    string Users, string UserLogins, string PermissionLevels, string GrantedThrough, string PrincipalType);
