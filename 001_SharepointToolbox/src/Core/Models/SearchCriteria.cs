namespace SharepointToolbox.Core.Models;

/// <summary>
/// A file search as the tab sets it: the KQL clauses it built, and the values behind them.
/// </summary>
public record SearchCriteria(
    string? ExtensionsKql,
    string? TypeKql,
    string? DatesKql,
    string? AuthorsKql,
    IReadOnlyList<string> FilterExtensions,
    string? Library,
    DateTime? CreatedAfter,
    DateTime? CreatedBefore,
    DateTime? ModifiedAfter,
    DateTime? ModifiedBefore,
    string? CreatedBy,
    string? ModifiedBy,
    int MaxResults);
