using SharepointToolbox.Core.Models;
using Microsoft.SharePoint.Client;

namespace SharepointToolbox.Services;

/// <summary>
/// Permission scan service: scans a SharePoint site per ScanOptions and returns the PermissionEntry
/// list, reporting progress and honoring the CancellationToken.
/// </summary>
public interface IPermissionsService
{
    Task<IReadOnlyList<PermissionEntry>> ScanSiteAsync(
        ClientContext ctx,
        ScanOptions options,
        IProgress<OperationProgress> progress,
        CancellationToken ct);

    /// <summary>
    /// The site and its lists, signed in with the profile; lists that inherit are read only with
    /// includeInherited.
    /// </summary>
    Task<Result<IReadOnlyList<PermissionEntry>>> ScanSitePermissionsAsync(
        TenantProfile profile,
        string siteUrl,
        bool includeInherited,
        CancellationToken ct,
        IProgress<OperationProgress> progress);

    /// <summary>
    /// As ScanSitePermissionsAsync, with the folders of each library down to folderDepth levels
    /// (-1 for all).
    /// </summary>
    Task<Result<IReadOnlyList<PermissionEntry>>> ScanFolderPermissionsAsync(
        TenantProfile profile,
        string siteUrl,
        int folderDepth,
        bool includeInherited,
        CancellationToken ct,
        IProgress<OperationProgress> progress);
}
