/*
 * Finds folders that look like copies of one another across the document libraries of a site and,
 * when asked, its subsites. Each site's visible libraries (BaseTemplate 101) are read item by
 * item, and every folder is described from the items of its own library. The folders of all sites
 * and libraries are then pooled, grouped by MakeKey and kept in groups of two or more. Groups come
 * back with the most copies first, then ordered by key.
 */
using Microsoft.SharePoint.Client;
using SharepointToolbox.Core.Helpers;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

public class FolderDuplicatesService : IFolderDuplicatesService
{
    private readonly ISessionManager _sessions;

    public FolderDuplicatesService(ISessionManager sessions)
    {
        _sessions = sessions;
    }

    /// <summary>
    /// Folders of the visible libraries (or the chosen one) that share a name and every ticked
    /// criterion: the size of all files below them, the day created or modified, and the folders
    /// and files directly in them. With no criterion ticked nothing is compared, so no group comes
    /// back. Failures come back as the result's error.
    /// </summary>
    public async Task<Result<IReadOnlyList<DuplicateGroup>>> ScanFoldersAsync(TenantProfile profile, string siteUrl, DuplicateScanOptions options,
        CancellationToken ct, IProgress<OperationProgress> progress)
    {
        // Returns before any session is opened or any server request is sent.
        if (!(options.MatchSize || options.MatchCreated || options.MatchModified || options.MatchSubfolderCount || options.MatchFileCount))
            return Result<IReadOnlyList<DuplicateGroup>>.Ok([]);
        try
        {
            var folders = new List<DuplicateItem>();
            foreach (var url in await SiteEnumerationService.SiteUrlsAsync(_sessions, profile, siteUrl, options.IncludeSubsites, ct))
            {
                var ctx = await _sessions.GetOrCreateSiteContextAsync(profile, url, ct);
                // Title, BaseTemplate and Hidden are loaded with the lists because the filter
                // below reads all three after this query has run.
                ctx.Load(ctx.Web, w => w.Url, w => w.Lists.Include(l => l.Title, l => l.BaseTemplate, l => l.Hidden));
                await ExecuteQueryRetryHelper.ExecuteQueryRetryAsync(ctx, progress, ct);
                foreach (var list in ctx.Web.Lists.Where(l => l.BaseTemplate == 101 && !l.Hidden &&
                                                              (options.Library == "All" || string.Equals(l.Title, options.Library, StringComparison.OrdinalIgnoreCase))))
                {
                    // The whole library is held in memory because Describe searches it again for
                    // each folder, to find the folder's children and the files below it.
                    var items = new List<ListItem>();
                    await foreach (var item in SharePointPaginationHelper.GetAllItemsAsync(ctx, list, null, ct))
                        items.Add(item);
                    // The scheme and host of the context URL are put in front of each
                    // server-relative FileRef to make the folder's full URL.
                    folders.AddRange(items.Where(IsFolder).Select(folder => Describe(folder, items, list.Title, new Uri(ctx.Url).GetLeftPart(UriPartial.Authority))));
                    progress.Report(OperationProgress.Indeterminate($"Comparing folders ({folders.Count})..."));
                }
            }
            // The key holds the lower-cased name and the ticked values. With size and file count
            // ticked, a folder named Reports holding 2048 bytes in 3 files gets reports|2048|3.
            // Wasted is the group's total minus one copy, so two folders of 5 MB each waste 5 MB.
            IReadOnlyList<DuplicateGroup> groups = folders
                .GroupBy(f => MakeKey(f, options))
                .Where(g => g.Count() >= 2)
                .Select(g => new DuplicateGroup
                {
                    GroupKey = g.Key,
                    Name = g.First().FileName,
                    Wasted = g.Sum(f => f.FileSizeBytes) - g.First().FileSizeBytes,
                    InstanceCount = g.Count(),
                    Instances = [.. g]
                })
                .OrderByDescending(g => g.InstanceCount)
                .ThenBy(g => g.GroupKey)
                .ToList();
            return Result<IReadOnlyList<DuplicateGroup>>.Ok(groups);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return Result<IReadOnlyList<DuplicateGroup>>.Fail(ex.Message);
        }
    }

    /// <summary>
    /// The lower-cased name and each ticked criterion, joined with "|".
    /// </summary>
    internal static string MakeKey(DuplicateItem folder, DuplicateScanOptions options) => string.Join("|", new[]
    {
        folder.FileName.ToLowerInvariant(),
        options.MatchSize ? folder.FileSizeBytes.ToString() : null,
        options.MatchCreated ? folder.Created.ToString("yyyy-MM-dd") : null,
        options.MatchModified ? folder.Modified.ToString("yyyy-MM-dd") : null,
        options.MatchSubfolderCount ? folder.SubFolderCount.ToString() : null,
        options.MatchFileCount ? folder.DirectFileCount.ToString() : null
    }.Where(part => part != null));

    /// <summary>
    /// FSObjType is SharePoint's file-or-folder flag, with 1 meaning folder. The field comes back
    /// as object, so Convert.ToInt32 turns it into a number before the comparison.
    /// </summary>
    private static bool IsFolder(ListItem item) => Convert.ToInt32(item["FSObjType"]) == 1;

    /// <summary>
    /// Children are the items whose FileDirRef equals this folder's FileRef, so the two counts see
    /// only one level. The size adds File_x0020_Size for every file at any depth under the folder,
    /// and a missing size counts as 0. The trailing slash in the prefix keeps a folder /A from
    /// taking the files of a sibling /AB. A missing Created or Modified becomes DateTime.MinValue,
    /// so two such folders match on that date.
    /// </summary>
    private static DuplicateItem Describe(ListItem folder, List<ListItem> items, string library, string authority)
    {
        var folderRef = (string)folder["FileRef"]!;
        var children = items.Where(i => string.Equals((string?)i["FileDirRef"], folderRef, StringComparison.OrdinalIgnoreCase)).ToList();
        return new DuplicateItem
        {
            ListItemId = folder.Id,
            FileName = (string)folder["FileLeafRef"]!,
            FileRef = folderRef,
            FileUrl = authority + folderRef,
            LibraryName = library,
            FileSizeBytes = items.Where(i => !IsFolder(i) && ((string)i["FileRef"]!).StartsWith(folderRef + "/", StringComparison.OrdinalIgnoreCase))
                .Sum(i => Convert.ToInt64(i.FieldValues.GetValueOrDefault("File_x0020_Size") ?? 0L)),
            Created = folder.FieldValues.GetValueOrDefault("Created") as DateTime? ?? DateTime.MinValue,
            Modified = folder.FieldValues.GetValueOrDefault("Modified") as DateTime? ?? DateTime.MinValue,
            SubFolderCount = children.Count(IsFolder),
            DirectFileCount = children.Count(i => !IsFolder(i))
        };
    }
}
