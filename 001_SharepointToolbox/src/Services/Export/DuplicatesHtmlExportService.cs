using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services.Export;

public class DuplicatesHtmlExportService
{
    /// <summary>
    /// The duplicates report: a card per group with its copies and the space they waste.
    /// </summary>
    public static string BuildHtml(IReadOnlyList<DuplicateGroup> groups) =>
        ReportBuilder.DuplicatesPage(null, groups.Select(g => ReportBuilder.DuplicateCard(g.Name,
            $"{g.InstanceCount} copies, {ReportBuilder.FormatSize(g.Wasted)} wasted",
            g.Instances.Select(i => new[] { ReportBuilder.Encode(i.FileName), ReportBuilder.Encode(i.FileUrl), ReportBuilder.FormatSize(i.FileSizeBytes) }))));
}
