using System.IO;
using System.Text;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services.Export;

/// <summary>
/// Every CSV the toolbox writes: UTF-8 with a byte order mark, CRLF lines, and fields quoted when
/// they hold a comma, a quote or a line break.
/// </summary>
public class CsvExportService : IExportService
{
    public async Task<Result> ExportCsvAsync(IEnumerable<string[]> rows, string path, string[] headers)
    {
        try
        {
            await File.WriteAllTextAsync(path, Format(headers, rows), new UTF8Encoding(true));
            return Result.Ok();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Result.Fail(ex.Message);
        }
    }

    public static string Format(IEnumerable<string> headers, IEnumerable<IEnumerable<string?>> rows)
    {
        var csv = new StringBuilder();
        foreach (var row in rows.Prepend(headers))
            csv.Append(string.Join(",", row.Select(Quote))).Append("\r\n");
        return csv.ToString();
    }

    /// <summary>
    /// The user access report: one row per user, level and way of access, its locations joined.
    /// </summary>
    public static string BuildCsv(IEnumerable<UserAccessEntry> entries) =>
        Format(["UserLogin", "DisplayName", "UserType", "PermissionLevels", "GrantedThrough", "Site_URL_list_folder"],
            entries.GroupBy(e => (e.UserLogin, e.DisplayName, e.PrincipalType, e.PermissionLevels, e.GrantedThrough))
                .Select(g => new[] { g.Key.UserLogin, g.Key.DisplayName, g.Key.PrincipalType, g.Key.PermissionLevels, g.Key.GrantedThrough,
                                     string.Join(" | ", g.Select(e => e.Url).Distinct()) }));

    private static string Quote(string? field) =>
        field != null && field.IndexOfAny([',', '"', '\r', '\n']) >= 0 ? $"\"{field.Replace("\"", "\"\"")}\"" : field ?? "";
}
