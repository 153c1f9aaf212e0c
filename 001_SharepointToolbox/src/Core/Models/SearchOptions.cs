/*
 * Criteria for a file search, fixed at construction through positional values and init-only
 * properties. Results are capped at 500 unless MaxResults is given.
 */
namespace SharepointToolbox.Core.Models;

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
    string? SiteUrl = null)
{
    /// <summary>Query text used as it is, instead of FileName.</summary>
    public string? RawKql { get; init; }
    public bool UseRawKql { get; init; }
    public string? FileName { get; init; }
    public int? MinSizeKb { get; init; }
    public int? MaxSizeKb { get; init; }
}
