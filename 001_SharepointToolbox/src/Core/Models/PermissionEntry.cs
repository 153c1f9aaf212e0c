namespace SharepointToolbox.Core.Models;

/// <summary>
/// Users, logins and levels are each held as a single string per entry.
/// </summary>
public record PermissionEntry(string ObjectType, string Title, string Url, bool HasUniquePermissions,
    string Users, string UserLogins, string PermissionLevels, string GrantedThrough, string PrincipalType)
{
    public PermissionEntry() : this("", "", "", false, "", "", "", "", "")
    {
    }

    public string Source { get; init; } = "";
    public bool IsInherited { get; init; }
    /// <summary>"Limited Access only" or "Grants admin"; null when neither applies.</summary>
    public string? AuditFlags { get; init; }

    /// <summary>
    /// The group the access comes through: the one a member is listed from, or the principal
    /// itself when it is a group.
    /// </summary>
    public string? GroupName => GrantedThrough.StartsWith("Group: ", StringComparison.Ordinal)
        ? GrantedThrough["Group: ".Length..]
        : GroupType != null ? Users : null;

    public string? GroupType => GrantedThrough.StartsWith("Group: ", StringComparison.Ordinal)
        ? "Group"
        : PrincipalType is "User" or "EXTUSER" ? null : PrincipalType;
}
