namespace SharepointToolbox.Core.Helpers;

public static class SearchKqlHelper
{
    /// <summary>
    /// Appends "Key:Value" for each filter whose value is not blank, joined by spaces. If none
    /// remain, the query comes back unchanged. For example, "report" with Size "0..1024" gives
    /// "report Size:0..1024".
    /// </summary>
    public static string AppendRefiners(string kql, IDictionary<string, string?> filters)
    {
        var parts = filters
            .Where(kvp => !string.IsNullOrWhiteSpace(kvp.Value))
            .Select(kvp => $"{kvp.Key}:{kvp.Value}");

        var filterStr = string.Join(" ", parts);
        return string.IsNullOrEmpty(filterStr) ? kql : $"{kql} {filterStr}";
    }
}
