namespace SharepointToolbox.Core.Models;

/// <summary>
/// Flags choose which properties must also match for items to count as duplicates.
/// </summary>
public record DuplicateScanOptions(string Mode, bool MatchSize, bool MatchCreated, bool MatchModified,
    bool MatchSubfolderCount, bool MatchFileCount, bool IncludeSubsites, string Library);
