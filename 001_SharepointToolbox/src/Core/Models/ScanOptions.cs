namespace SharepointToolbox.Core.Models;

/// <summary>
/// FolderDepth only matters when ScanFolders is set.
/// </summary>
public record ScanOptions(bool IncludeInherited, bool ScanFolders, int FolderDepth, bool IncludeSubsites);
