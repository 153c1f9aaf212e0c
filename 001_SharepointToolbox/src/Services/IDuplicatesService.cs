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

    /// <summary>
    /// Scan the profile's site for duplicate files or folders, as the tab asks.
    /// </summary>
    Task<Result<IReadOnlyList<DuplicateGroup>>> ScanAsync(
        TenantProfile profile,
        string siteUrl,
        DuplicatesScanMode mode,
        bool matchSize,
        bool matchCreated,
        bool matchModified,
        bool matchSubfolders,
        bool matchFileCount,
        string library,
        bool includeSubsites,
        CancellationToken ct,
        IProgress<OperationProgress> progress);
}
