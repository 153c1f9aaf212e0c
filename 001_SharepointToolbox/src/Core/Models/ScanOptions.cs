namespace SharepointToolbox.Core.Models;

/// <summary>
/// FolderDepth only matters when ScanFolders is set.
/// </summary>
public record ScanOptions(bool IncludeInherited, bool ScanFolders, int FolderDepth, bool IncludeSubsites)
{
    public bool IncludeLists { get; init; } = true;
    public bool IncludeGroupMembers { get; init; } = true;
    /// <summary>
    /// Keeps Limited Access only grants, flagged; otherwise Limited Access is left out of every
    /// entry's levels and an entry with no level left is dropped.
    /// </summary>
    public bool FlagLimitedAccess { get; init; }
}
