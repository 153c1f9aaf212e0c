namespace SharepointToolbox.Core.Models;

/// <summary>
/// Mutable so results can be filled field by field; dates stay null when unknown.
/// </summary>
public class SearchResult
{
    public string? Title { get; set; }
    public string? Path { get; set; }
    public string? FileExtension { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? LastModified { get; set; }
    public string? Author { get; set; }
    public string? ModifiedBy { get; set; }
    public long SizeBytes { get; set; }
}
