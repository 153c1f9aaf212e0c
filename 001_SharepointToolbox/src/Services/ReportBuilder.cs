/*
 * Builds whole HTML report pages as strings. Each builder turns its rows into cell arrays, renders
 * them with Table and wraps the result in Page. Page adds the shared style, an h1 title, the
 * optional run details list and an optional script at the end of the body. Table encodes only the
 * headers, so builders encode their text cells first, while sizes from FormatSize and formatted
 * dates go in as they are. The search page's script filters rows on each keystroke and sorts a
 * column in ascending order with a numeric-aware comparison, so 9 comes before 10.
 */
using System.Net;
using System.Text;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

/// <summary>
/// The HTML reports: one page form, with the run's details in its header when given.
/// </summary>
public static class ReportBuilder
{
    /// <summary>
    /// Each scan gets its own table, in scan order, with all eight fields encoded.
    /// </summary>
    public static string BuildPermissionsHtml(ReportOptions options, IEnumerable<PermissionsScanResult> scans) =>
        Page("Permissions report", options, string.Concat(scans.Select(scan => Table(
            ["Object URL", "Type", "Title", "Login/Name", "Group Name", "Group Type", "Permission Levels", "Granted Through"],
            scan.Entries.Select(e => new[] { e.ObjectUrl, e.ObjectType, e.Title, e.LoginOrGroupName, e.GroupName, e.GroupType, e.PermissionLevels, e.GrantedThrough }
                .Select(Encode).ToArray())))));

    /// <summary>
    /// A card per group of duplicates, in the order the rows come.
    /// </summary>
    public static string BuildDuplicatesHtml(ReportOptions? options, IEnumerable<(string GroupName, string Name, string Path, string Extra)> rows) =>
        DuplicatesPage(options, rows.GroupBy(r => r.GroupName).Select(g => DuplicateCard(g.Key, $"{g.Count()} copies",
            g.Select(r => new[] { Encode(r.Name), Encode(r.Path), Encode(r.Extra) }))));

    internal static string DuplicatesPage(ReportOptions? options, IEnumerable<string> cards) =>
        Page("Duplicates report", options, "<style>.dup-group{border:1px solid #ccc;border-radius:4px;margin:1em 0;padding:0 1em}</style>" + string.Concat(cards));

    /// <summary>
    /// The name and summary are encoded here, but the rows must arrive already encoded.
    /// </summary>
    internal static string DuplicateCard(string name, string summary, IEnumerable<string[]> rows) =>
        $"<div class=\"dup-group\"><h2>{Encode(name)}</h2><p>{Encode(summary)}</p>{Table(["Name", "Path", "Details"], rows)}</div>";

    /// <summary>
    /// The found files, with a box that hides the rows not containing its text, and headers that
    /// sort the rows by their column.
    /// </summary>
    public static string BuildSearchHtml(ReportOptions? options, IEnumerable<SearchRow> rows) =>
        Page("File search report", options,
            "<input id=\"filterInput\" placeholder=\"Filter\" oninput=\"filterRows(this.value)\">" +
            Table(["Name", "URL", "Type", "Library", "Size", "Created", "Modified"], rows.Select(r => new[]
            {
                Encode(r.Name), Encode(r.Url), Encode(r.Type), Encode(r.Library), FormatSize(r.SizeBytes),
                $"{r.Created:yyyy-MM-dd}", $"{r.Modified:yyyy-MM-dd}"
            })),
            "<script>function filterRows(text){text=text.toLowerCase();document.querySelectorAll('table.report tbody tr')" +
            ".forEach(r=>r.hidden=!r.textContent.toLowerCase().includes(text))}" +
            "function sortRows(c){const b=document.querySelector('table.report tbody');[...b.rows].sort((x,y)=>x.cells[c].textContent" +
            ".localeCompare(y.cells[c].textContent,undefined,{numeric:true})).forEach(r=>b.append(r))}" +
            "document.querySelectorAll('table.report th').forEach((h,c)=>h.onclick=()=>sortRows(c))</script>");

    /// <summary>
    /// Bytes in the largest unit that keeps one or more: 1536 gives "1.5 KB"; null gives "".
    /// </summary>
    public static string FormatSize(long? bytes)
    {
        if (bytes == null)
            return string.Empty;
        string[] units = ["B", "KB", "MB", "GB", "TB"];
        var size = (double)bytes.Value;
        var unit = 0;
        // Divides by 1024 until the value is under 1024 or TB is reached. 1048576 gives 1 MB
        // because 0.# drops a zero decimal, and values past TB stay in TB. Below 1024 the raw byte
        // count is printed, as in 1023 B.
        for (; size >= 1024 && unit < units.Length - 1; unit++)
            size /= 1024;
        return unit == 0 ? $"{bytes} B" : $"{size:0.#} {units[unit]}";
    }

    public static string Encode(string? text) => WebUtility.HtmlEncode(text ?? string.Empty);

    /// <summary>
    /// A table of cells already in HTML.
    /// </summary>
    public static string Table(IEnumerable<string> headers, IEnumerable<string[]> rows, string cssClass = "report")
    {
        // cssClass goes in unencoded. Its default, report, is the class the search page's script
        // selects rows by.
        var html = new StringBuilder($"<table class=\"{cssClass}\"><thead><tr>");
        html.Append(string.Concat(headers.Select(h => $"<th>{Encode(h)}</th>"))).Append("</tr></thead><tbody>");
        foreach (var row in rows)
            html.Append("<tr>").Append(string.Concat(row.Select(cell => $"<td>{cell}</td>"))).Append("</tr>");
        return html.Append("</tbody></table>").ToString();
    }

    public static string Page(string title, ReportOptions? options, string body, string script = "")
    {
        // With no options there is no details list. Otherwise each field with a null or empty
        // value is left out, and dates use the universal sortable format u.
        var header = options == null ? "" : "<dl>" + string.Concat(new (string Label, string? Value)[]
        {
            ("Tenant", options.TenantUrl), ("Profile", options.ProfileName), ("Administrator", options.AdminEmail),
            ("Operator", options.OperatorName), ("App", options.EntraAppName), ("App id", options.EntraAppId),
            ("Sign-in", options.AuthMethod), ("Certificate", options.CertificateThumbprint),
            ("Certificate expiry", options.CertificateExpiry?.ToString("u")), ("Scanned", options.ScannedUrl),
            ("Executed", options.ExecutedAt.ToString("u"))
        }.Where(f => !string.IsNullOrEmpty(f.Value)).Select(f => $"<dt>{f.Label}</dt><dd>{Encode(f.Value)}</dd>")) + "</dl>";
        // The $$ prefix makes single braces literal, so the CSS needs no escaping and only {{...}}
        // is interpolated.
        return $$"""
            <!DOCTYPE html>
            <html lang="en">
            <head><meta charset="utf-8"><title>{{Encode(title)}}</title>
            <style>body{font-family:Segoe UI,sans-serif;margin:1.5em}table{border-collapse:collapse;margin:1em 0}th,td{border:1px solid #ccc;padding:.3em .6em;text-align:left}th{background:#f0f0f0}dt{font-weight:bold;float:left;clear:left;width:10em}.ext{color:#b00}</style>
            </head>
            <body><h1>{{Encode(title)}}</h1>{{header}}{{body}}{{script}}</body>
            </html>
            """;
    }
}
