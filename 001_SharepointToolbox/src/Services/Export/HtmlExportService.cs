/*
 * Builds the user access HTML report with one table row per entry, in the order given. Every cell
 * is encoded through ReportBuilder, and the object is shown as its type and title joined by a
 * colon. The guest marker is appended after encoding as raw markup, so its span stays markup while
 * the login text stays escaped.
 */
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services.Export;

public class HtmlExportService
{
    /// <summary>
    /// The user access report; a guest (EXTUSER) is marked #ext#.
    /// </summary>
    public static string BuildHtml(IEnumerable<UserAccessEntry> entries) =>
        ReportBuilder.Page("Session EPO", null, ReportBuilder.Table(
            ["User", "Login", "Type", "Object", "URL", "Permission levels", "Granted through"],
            entries.Select(e => new[]
            {
                ReportBuilder.Encode(e.DisplayName),
                ReportBuilder.Encode(e.UserLogin) + (e.PrincipalType == "EXTUSER" ? " <span class=\"ext\">&#35;ext&#35;</span>" : ""),
                ReportBuilder.Encode(e.PrincipalType),
                ReportBuilder.Encode($"{e.ObjectType}: {e.ObjectTitle}"),
                ReportBuilder.Encode(e.Url),
                ReportBuilder.Encode(e.PermissionLevels),
                ReportBuilder.Encode(e.GrantedThrough)
            })));
}
