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
    bool DetectCrossLibrary)
{
    public DuplicatesScanMode Mode { get; init; }

    /// <summary>
    /// Flags choose which properties must also match for items to count as duplicates.
    /// </summary>
    public bool MatchSize { get; init; }
    public bool MatchCreated { get; init; }
    public bool MatchModified { get; init; }
    public bool MatchSubfolderCount { get; init; }
    public bool MatchFileCount { get; init; }
    public bool IncludeSubsites { get; init; }
    /// <summary>A library's title, or "All".</summary>
    public string Library { get; init; } = "All";
}
