namespace SharepointToolbox.Core.Models;

/// <summary>
/// One row of the file search report.
/// </summary>
public record SearchRow(string? Name, string? Url, string? Type, string? Library, long SizeBytes, DateTime? Created, DateTime? Modified);
