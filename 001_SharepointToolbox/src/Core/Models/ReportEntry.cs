namespace SharepointToolbox.Core.Models;

/// <summary>
/// One row of the permissions report.
/// </summary>
public record ReportEntry(string ObjectUrl, string ObjectType, string Title, string LoginOrGroupName,
    string? GroupName, string? GroupType, string PermissionLevels, string GrantedThrough);
