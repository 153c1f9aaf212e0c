/*
 * Runs permission scans for a site and for its library folders as part of PermissionsService. Both
 * public entry points build a ScanOptions and go through ScanAsync. ScanAsync opens the site
 * context, runs ScanSiteAsync and, unless FlagLimitedAccess is set, passes the entries through
 * WithoutLimitedAccess. ScanFoldersAsync walks the folder items of a web's visible document
 * libraries and hands each folder it keeps to ExtractPermissionsAsync.
 */
using Microsoft.SharePoint.Client;
using SharepointToolbox.Core.Helpers;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

public partial class PermissionsService
{
    private readonly ISessionManager _sessions;

    public PermissionsService(ISessionManager sessions)
    {
        _sessions = sessions;
    }

    public Task<Result<IReadOnlyList<PermissionEntry>>> ScanSitePermissionsAsync(
        TenantProfile profile, string siteUrl, bool includeInherited, CancellationToken ct, IProgress<OperationProgress> progress) =>
        ScanAsync(profile, siteUrl, new ScanOptions(includeInherited, false, 0, false), ct, progress);

    /// <summary>
    /// Differs from the site scan only in the second and third ScanOptions arguments: true and the
    /// caller's folderDepth take the place of false and 0.
    /// </summary>
    public Task<Result<IReadOnlyList<PermissionEntry>>> ScanFolderPermissionsAsync(
        TenantProfile profile, string siteUrl, int folderDepth, bool includeInherited, CancellationToken ct, IProgress<OperationProgress> progress) =>
        ScanAsync(profile, siteUrl, new ScanOptions(includeInherited, true, folderDepth, false), ct, progress);

    /// <summary>
    /// Failures come back as the result's error; cancellation passes through.
    /// </summary>
    private async Task<Result<IReadOnlyList<PermissionEntry>>> ScanAsync(
        TenantProfile profile, string siteUrl, ScanOptions options, CancellationToken ct, IProgress<OperationProgress> progress)
    {
        try
        {
            var ctx = await _sessions.GetOrCreateSiteContextAsync(profile, siteUrl, ct);
            var entries = await ScanSiteAsync(ctx, options, progress, ct);
            return Result<IReadOnlyList<PermissionEntry>>.Ok(options.FlagLimitedAccess ? entries : WithoutLimitedAccess(entries));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return Result<IReadOnlyList<PermissionEntry>>.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Permission levels are held as one string joined with ", ", so they are split, filtered
    /// through PermissionEntryHelper.FilterPermissionLevels and joined again. An entry whose levels
    /// are all filtered out is dropped rather than kept with an empty string.
    /// </summary>
    private static List<PermissionEntry> WithoutLimitedAccess(IEnumerable<PermissionEntry> entries) =>
        entries
            .Select(e => e with { PermissionLevels = string.Join(", ", PermissionEntryHelper.FilterPermissionLevels(e.PermissionLevels.Split(", "))) })
            .Where(e => e.PermissionLevels.Length > 0)
            .ToList();

    /// <summary>
    /// The folders of the site's visible libraries, level 1 being those in a library's root, down
    /// to FolderDepth (-1 for all). Folders that inherit are read only with IncludeInherited.
    /// </summary>
    private async Task<IEnumerable<PermissionEntry>> ScanFoldersAsync(
        ClientContext ctx,
        Web web,
        ScanOptions options,
        IProgress<OperationProgress>? progress,
        CancellationToken ct)
    {
        var entries = new List<PermissionEntry>();
        var authority = new Uri(web.Url).GetLeftPart(UriPartial.Authority);
        // RecursiveAll reaches items in every subfolder, and the FSObjType filter keeps folders
        // only. Paging at 5000 rows keeps each request at SharePoint's list view threshold.
        var query = "<View Scope='RecursiveAll'><Query><Where><Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>1</Value></Eq></Where></Query>" +
                    "<RowLimit Paged='TRUE'>5000</RowLimit></View>";
        foreach (var list in web.Lists.Where(l => l.BaseTemplate == 101 && !l.Hidden))
        {
            var root = list.RootFolder.ServerRelativeUrl.TrimEnd('/');
            await foreach (var folder in SharePointPaginationHelper.GetAllItemsAsync(ctx, list, new CamlQuery { ViewXml = query }, ct))
            {
                var folderUrl = (string)folder["FileRef"]!;
                // The level is the count of slashes after the library root. With root
                // /sites/a/Docs, the folder /sites/a/Docs/X/Y leaves /X/Y, which is level 2.
                var level = folderUrl[root.Length..].Count(c => c == '/');
                // A negative FolderDepth sets no limit. A FolderDepth of 0 skips every folder,
                // because each level is at least 1.
                if ((options.FolderDepth >= 0 && level > options.FolderDepth) ||
                    !(folder.HasUniqueRoleAssignments || options.IncludeInherited))
                    continue;
                progress?.Report(OperationProgress.Indeterminate($"Scanning folder {folderUrl}..."));
                entries.AddRange(await ExtractPermissionsAsync(
                    ctx, folder, "Folder", (string)folder["FileLeafRef"]!, authority + folderUrl, options, null, ct));
            }
        }
        return entries;
    }
}
