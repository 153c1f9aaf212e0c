using System.Text.RegularExpressions;

namespace SharepointToolbox.Services;

/// <summary>
/// The KQL clauses of the file search tab; each gives null when it has nothing to restrict.
/// </summary>
public static partial class SearchKqlBuilder
{
    /// <summary>" .PDF " gives "pdf".</summary>
    public static string NormalizeExtension(string extension) => extension.Trim().TrimStart('.').ToLowerInvariant();

    /// <summary>Letters and digits only, so an extension cannot change the query.</summary>
    public static bool IsAllowedExtension(string extension) => ExtensionPattern().IsMatch(extension);

    /// <summary>"pdf" and "docx" give (FileExtension:pdf OR FileExtension:docx).</summary>
    public static string? BuildTypeKql(IReadOnlyList<string> extensions) =>
        extensions.Count == 0 ? null : "(" + string.Join(" OR ", extensions.Select(e => $"FileExtension:{e}")) + ")";

    /// <summary>
    /// Whole days: a "before" date includes its own day, so 2024-01-31 gives Created&lt;2024-02-01.
    /// </summary>
    public static string? BuildDateOnlyKql(DateTime? createdBefore, DateTime? createdAfter, DateTime? modifiedAfter, DateTime? modifiedBefore) =>
        Join([
            createdAfter is { } ca ? $"Created>={ca:yyyy-MM-dd}" : null,
            createdBefore is { } cb ? $"Created<{cb.Date.AddDays(1):yyyy-MM-dd}" : null,
            modifiedAfter is { } ma ? $"LastModifiedTime>={ma:yyyy-MM-dd}" : null,
            modifiedBefore is { } mb ? $"LastModifiedTime<{mb.Date.AddDays(1):yyyy-MM-dd}" : null
        ]);

    /// <summary>
    /// Any of the creators, and any of the last editors: "Alice", "Bob" and "Carol" give
    /// (Author:"Alice" OR Author:"Bob") (ModifiedBy:"Carol").
    /// </summary>
    public static string? BuildAuthorsKql(IReadOnlyList<string> createdBy, IReadOnlyList<string> modifiedBy) =>
        Join([AnyOf("Author", createdBy), AnyOf("ModifiedBy", modifiedBy)]);

    /// <summary>"Alice | Bob" gives "Alice" and "Bob"; null gives none.</summary>
    public static IReadOnlyList<string> SplitPipeSeparated(string? value) =>
        (value ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    private static string? AnyOf(string property, IReadOnlyList<string> names) =>
        names.Count == 0 ? null : "(" + string.Join(" OR ", names.Select(n => $"{property}:\"{n.Replace("\"", "")}\"")) + ")";

    private static string? Join(IEnumerable<string?> clauses) =>
        string.Join(" ", clauses.Where(c => c != null)) is { Length: > 0 } kql ? kql : null;

    [GeneratedRegex("^[a-z0-9]{1,16}$")]
    private static partial Regex ExtensionPattern();
}
