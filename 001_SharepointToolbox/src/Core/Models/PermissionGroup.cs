namespace SharepointToolbox.Core.Models;

/// <summary>
/// A SharePoint group, as the group-structure exports name it.
/// </summary>
public sealed record PermissionGroup;
