using Microsoft.SharePoint.Client;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

/// <summary>
/// Storage scan service: collects the storage use of a site's libraries
/// and folders as StorageNode results, reporting progress and honoring
/// the CancellationToken.
/// </summary>
public interface IStorageService
{
    /// <summary>
    /// Returns the StorageNode results for the libraries and folders selected by
    /// StorageScanOptions, reporting progress as the scan goes and stopping when the
    /// CancellationToken is cancelled.
    /// </summary>
    Task<IReadOnlyList<StorageNode>> CollectStorageAsync(
        ClientContext ctx,
        StorageScanOptions options,
        IProgress<OperationProgress> progress,
        CancellationToken ct);

    /// <summary>
    /// Signs in as the profile says and returns a root whose children are the site and,
    /// with includeSubsites, its subsites; a site's children are its libraries when perLibrary,
    /// with their folders down to folderDepth (0 for all).
    /// </summary>
    Task<StorageNode> ScanStorageAsync(
        TenantProfile profile,
        string siteUrl,
        bool perLibrary,
        bool includeSubsites,
        int folderDepth,
        IProgress<OperationProgress> progress,
        CancellationToken ct);
}
