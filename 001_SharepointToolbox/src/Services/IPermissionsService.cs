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
}
