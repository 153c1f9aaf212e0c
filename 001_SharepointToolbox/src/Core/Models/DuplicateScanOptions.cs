namespace SharepointToolbox.Core.Models;

/// <summary>
/// The three Compare flags choose which parts make up the grouping key in
/// DuplicatesService.MakeKey.
/// </summary>
public record DuplicateScanOptions(
    bool CompareByName,
    bool CompareBySize,
    bool CompareByHash,
    bool IncludeSystemLibraries,
    bool DetectCrossLibrary);
