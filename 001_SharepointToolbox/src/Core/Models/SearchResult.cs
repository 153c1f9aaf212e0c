namespace SharepointToolbox.Core.Models;

/// <summary>
/// Mutable so results can be filled field by field; dates are DateTime.MinValue when unknown.
/// </summary>
public class SearchResult
{
    public string? Title { get; set; }
    public string? Path { get; set; }
    public string? FileExtension { get; set; }
    public DateTime Created { get; set; }
    public DateTime LastModified { get; set; }
    public string? Author { get; set; }
    public string? ModifiedBy { get; set; }
    public long SizeBytes { get; set; }
    public string? SiteUrl { get; set; }
    public string? SiteTitle { get; set; }
    public string? LibraryName { get; set; }
    public string? ServerRelativeUrl { get; set; }
    public string? Version { get; set; }
}
