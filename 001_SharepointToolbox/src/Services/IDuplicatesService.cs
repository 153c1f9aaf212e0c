using Microsoft.SharePoint.Client;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

/// <summary>
/// Duplicate-file scanning service: scans a SharePoint site and returns
/// the groups of duplicate files found.
/// </summary>
public interface IDuplicatesService
{
    /// <summary>
    /// Scan the site for duplicate files, reporting progress and honoring
    /// the CancellationToken.
    /// </summary>
    Task<IReadOnlyList<DuplicateGroup>> ScanDuplicatesAsync(
        ClientContext ctx,
        DuplicateScanOptions options,
        IProgress<OperationProgress> progress,
        CancellationToken ct);
}
