namespace SharepointToolbox.Core.Models;

/// <summary>
/// The entries of one scan, a section of the permissions report.
/// </summary>
public class PermissionsScanResult
{
    public IReadOnlyList<ReportEntry> Entries { get; init; } = [];
}
