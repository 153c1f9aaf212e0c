namespace SharepointToolbox.Core.Models;

/// <summary>
/// A member of a SharePoint group, as the group-structure exports name it.
/// </summary>
public sealed record GroupMember;
