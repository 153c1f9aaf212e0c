/*
 * Renders the storage report as one HTML page. The page holds a table of every node under the
 * given roots, an optional treemap sized by the roots' totals, and a script that shows or hides a
 * root's folder rows.
 */
using System.IO;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services.Export;

public class StorageHtmlExportService : IHtmlExportService
{
    /// <summary>
    /// A row per node with its sizes; a library's row opens and closes the rows of its folders
    /// (toggleLib). The treemap shows the top nodes' total sizes side by side.
    /// </summary>
    public static string BuildHtml(IReadOnlyList<StorageNode> roots, string siteTitle, bool includeTreemap)
    {
        // Each root's whole subtree gets the class lib plus its index, e.g. lib0 and lib1, which
        // toggleLib selects.
        var rows = roots.SelectMany((root, i) => StorageCsvExportService.Flatten(root).Select(n => (Node: n, Group: $"lib{i}")));
        // Folder rows start hidden and carry the class, while other rows carry the click and no
        // class, so a click toggles only its group's folder rows.
        var table = string.Concat(rows.Select(r => r.Node.NodeType == StorageNodeType.Folder
            ? $"<tr class=\"{r.Group}\" hidden>{Cells(r.Node)}</tr>"
            : $"<tr onclick=\"toggleLib('{r.Group}')\">{Cells(r.Node)}</tr>"));
        // At least 1, so roots that all have zero size never cause a division by zero.
        var total = Math.Max(1, roots.Sum(r => r.TotalSizeBytes));
        // Each flex weight is the root's share in thousandths, by integer division: 300 of 1000
        // bytes gives flex:300.
        var treemap = !includeTreemap ? "" : "<div style=\"display:flex;height:4em\">" + string.Concat(roots.Select(r =>
            $"<div style=\"flex:{r.TotalSizeBytes * 1000 / total};background:#9cf;border:1px solid #fff;overflow:hidden\" title=\"{ReportBuilder.Encode(r.Name)}\">{ReportBuilder.Encode(r.Name)}</div>")) + "</div>";
        return ReportBuilder.Page($"Storage of {siteTitle}", null,
            treemap + "<table class=\"report\"><thead><tr><th>Name</th><th>Total</th><th>Files</th><th>Versions</th><th>File count</th><th>Last modified</th></tr></thead><tbody>" +
            table + "</tbody></table>",
            "<script>function toggleLib(id){document.querySelectorAll('tr.'+id).forEach(r=>r.hidden=!r.hidden)}</script>");
    }

    public void ExportAsync(StorageNode root, string filePath) =>
        File.WriteAllText(filePath, BuildHtml(root.Children, root.Name, includeTreemap: true));

    /// <summary>
    /// Indents the name by IndentLevel em; a null LastModified leaves the last cell empty.
    /// </summary>
    private static string Cells(StorageNode n) =>
        $"<td style=\"padding-left:{n.IndentLevel}em\">{ReportBuilder.Encode(n.Name)}</td><td>{ReportBuilder.FormatSize(n.TotalSizeBytes)}</td>" +
        $"<td>{ReportBuilder.FormatSize(n.FileStreamSizeBytes)}</td><td>{ReportBuilder.FormatSize(n.VersionSizeBytes)}</td>" +
        $"<td>{n.TotalFileCount}</td><td>{n.LastModified:yyyy-MM-dd}</td>";
}
