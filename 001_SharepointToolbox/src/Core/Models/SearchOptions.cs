namespace SharepointToolbox.Core.Models;

/// <summary>
/// Null filters are unset; MaxResults defaults to 500 and SiteUrl to none.
/// </summary>
public record SearchOptions(
    string[]? Extensions,
    string? Regex,
    DateTime? CreatedAfter,
    DateTime? CreatedBefore,
    DateTime? ModifiedAfter,
    DateTime? ModifiedBefore,
    string? CreatedBy,
    string? ModifiedBy,
    string? Library,
    int MaxResults = 500,
    string? SiteUrl = null);
