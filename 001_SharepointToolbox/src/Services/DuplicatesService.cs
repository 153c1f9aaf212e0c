using System.Security.Cryptography;
using Microsoft.SharePoint.Client;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

/// <summary>
/// Collects file items from the lists and, optionally, from the search index. It groups them by a
/// key built from the chosen options and keeps only groups of two or more, largest first.
/// </summary>
public class DuplicatesService : IDuplicatesService
{
    private readonly IFileDuplicatesService? _fileService;
    private readonly IFolderDuplicatesService? _folderService;

    /// <summary>
    /// The list and search scan of one site (ScanDuplicatesAsync).
    /// </summary>
    public DuplicatesService()
    {
    }

    /// <summary>
    /// The tab's scans (ScanAsync): files or folders.
    /// </summary>
    public DuplicatesService(IFileDuplicatesService fileService, IFolderDuplicatesService folderService)
    {
        _fileService = fileService;
        _folderService = folderService;
    }

    /// <summary>
    /// Files are grouped by name and, when ticked, size and dates; folders by name and the ticked
    /// criteria. library is a library's title or "All".
    /// </summary>
    public Task<Result<IReadOnlyList<DuplicateGroup>>> ScanAsync(TenantProfile profile, string siteUrl, DuplicatesScanMode mode,
        bool matchSize, bool matchCreated, bool matchModified, bool matchSubfolders, bool matchFileCount,
        string library, bool includeSubsites, CancellationToken ct, IProgress<OperationProgress> progress)
    {
        var options = new DuplicateScanOptions(CompareByName: true, CompareBySize: matchSize, CompareByHash: false,
            IncludeSystemLibraries: false, DetectCrossLibrary: false)
        {
            Mode = mode,
            MatchSize = matchSize,
            MatchCreated = matchCreated,
            MatchModified = matchModified,
            MatchSubfolderCount = matchSubfolders,
            MatchFileCount = matchFileCount,
            IncludeSubsites = includeSubsites,
            Library = library
        };
        return mode == DuplicatesScanMode.FolderDuplicates
            ? _folderService!.ScanFoldersAsync(profile, siteUrl, options, ct, progress)
            : _fileService!.ScanFilesAsync(profile, siteUrl, options, ct, progress);
    }

    public async Task<IReadOnlyList<DuplicateGroup>> ScanDuplicatesAsync(
        Microsoft.SharePoint.Client.ClientContext ctx,
        DuplicateScanOptions options,
        IProgress<OperationProgress>? progress,
        CancellationToken ct)
    {
        var allItems = new List<DuplicateItem>();

        // allItems.Count is the progress offset, so the reported count carries on across both
        // scans instead of restarting.
        allItems.AddRange(await ScanListItemsAsync(
            ctx, allItems.Count, options, progress, ct));

        if (options.DetectCrossLibrary)
        {
            // Search rows carry LibraryName "Search" and ListId 0, so they match list items only
            // through name, size or hash. Files already read from the lists are left out, so none
            // pairs with itself.
            var listed = allItems.Select(i => i.FileUrl).ToHashSet(StringComparer.OrdinalIgnoreCase);
            allItems.AddRange((await ScanSearchIndexAsync(
                ctx, allItems.Count, options, progress, ct)).Where(i => !listed.Contains(i.FileUrl)));
        }

        if (options.CompareByHash)
            await HashContentsAsync(ctx, allItems, ct);

        return allItems
            .GroupBy(item => MakeKey(item, options))
            .Where(g => g.Count() >= 2)
            .Select(g =>
            {
                var first  = g.First();
                var count  = g.Count();
                var group  = new DuplicateGroup
                {
                    GroupKey      = $"{first.FileName}_{first.FileSizeBytes}_{first.ContentHash ?? ""}",
                    Name          = first.FileName,
                    Wasted        = g.Sum(i => i.FileSizeBytes) - first.FileSizeBytes,
                    InstanceCount = count
                };
                foreach (var item in g)
                    group.Instances.Add(item);
                return group;
            })
            .OrderByDescending(g => g.InstanceCount)
            .ThenBy(g => g.GroupKey)
            .ToList();
    }

    /// <summary>
    /// Joins the selected parts with "_". For example, name and size on "Report.PDF" of 2048 bytes
    /// give "report.pdf_2048". With no flag set, every item gets the empty key and falls into one
    /// group. Items without a hash all share the "ns" part.
    /// </summary>
    internal static string MakeKey(DuplicateItem item, DuplicateScanOptions opts)
    {
        var parts = new List<string>();
        if (opts.CompareByName)
            parts.Add(item.FileName.ToLowerInvariant());
        if (opts.CompareBySize)
            parts.Add(item.FileSizeBytes.ToString());
        if (opts.CompareByHash)
            parts.Add(item.ContentHash ?? "ns");
        if (opts.MatchCreated)
            parts.Add(item.Created.ToString("yyyy-MM-dd"));
        if (opts.MatchModified)
            parts.Add(item.Modified.ToString("yyyy-MM-dd"));
        return string.Join("_", parts);
    }

    /// <summary>
    /// The SHA-256 of each file's content, read from its server-relative URL.
    /// </summary>
    private static async Task HashContentsAsync(ClientContext ctx, List<DuplicateItem> items, CancellationToken ct)
    {
        foreach (var item in items)
        {
            ct.ThrowIfCancellationRequested();
            var content = ctx.Web.GetFileByServerRelativePath(ResourcePath.FromDecodedUrl(item.FileRef)).OpenBinaryStream();
            await ctx.ExecuteQueryAsync();
            item.ContentHash = Convert.ToHexString(await SHA256.HashDataAsync(content.Value, ct));
        }
    }

    private async Task<List<DuplicateItem>> ScanListItemsAsync(
        Microsoft.SharePoint.Client.ClientContext ctx,
        int startCount,
        DuplicateScanOptions options,
        IProgress<OperationProgress>? progress,
        CancellationToken ct)
    {
        var items = new List<DuplicateItem>();
        var web = ctx.Web;
        ctx.Load(web, w => w.Id, w => w.Lists.Include(
            l => l.Id, l => l.Title, l => l.BaseTemplate,
            l => l.Hidden, l => l.ItemCount));
        await ctx.ExecuteQueryAsync();

        var siteId = web.Id.GetHashCode();
        var relevantLists = options.IncludeSystemLibraries
            ? web.Lists
            : web.Lists.Where(l => l.BaseTemplate == 101 && !l.Hidden);

        const int BATCH_SIZE = 5000;

        foreach (var list in relevantLists)
        {
            ct.ThrowIfCancellationRequested();

            // RecursiveAll reaches items inside subfolders, of which only files are read. The paged
            // RowLimit caps each request at BATCH_SIZE rows.
            var cq = new Microsoft.SharePoint.Client.CamlQuery
            {
                ViewXml = "<View Scope='RecursiveAll'>" +
                          "<Query><Where><Eq><FieldRef Name='FSObjType'/><Value Type='Integer'>0</Value></Eq></Where></Query>" +
                          "<ViewFields>" +
                          "<FieldRef Name='ID'/>" +
                          "<FieldRef Name='FileLeafRef'/>" +
                          "<FieldRef Name='FileRef'/>" +
                          "<FieldRef Name='File_x0020_Size'/>" +
                          "<FieldRef Name='_CheckinComment'/>" +
                          "<FieldRef Name='Created'/>" +
                          "<FieldRef Name='Modified'/>" +
                          "</ViewFields>" +
                          $"<RowLimit Paged='TRUE'>{BATCH_SIZE}</RowLimit>" +
                          "</View>"
            };

            while (true)
            {
                var li = list.GetItems(cq);
                ctx.Load(li);
                await ctx.ExecuteQueryAsync();

                foreach (var item in li)
                {
                    var fieldValues = item.FieldValues;
                    var fileName = fieldValues["FileLeafRef"]?.ToString() ?? "";
                    var fileRef = fieldValues["FileRef"]?.ToString() ?? "";
                    var sizeStr = fieldValues["File_x0020_Size"]?.ToString();
                    // A missing or non-numeric size counts as 0 bytes.
                    var sizeBytes = long.TryParse(sizeStr, out var s) ? s : 0L;

                    items.Add(new DuplicateItem
                    {
                        SiteId = siteId,
                        ListId = list.Id.GetHashCode(),
                        ListItemId = item.Id,
                        FileName = fileName,
                        FileUrl = new Uri(ctx.Url).GetLeftPart(UriPartial.Authority) + fileRef,
                        FileRef = fileRef,
                        FileSizeBytes = sizeBytes,
                        ContentHash = null,
                        LibraryName = list.Title,
                        Created = fieldValues.GetValueOrDefault("Created") as DateTime? ?? DateTime.MinValue,
                        Modified = fieldValues.GetValueOrDefault("Modified") as DateTime? ?? DateTime.MinValue
                    });
                }

                progress?.Report(new OperationProgress(Current: startCount + items.Count, Total: 0,
                    Message: $"Scanning list items ({list.Title})..."));

                // A null position means the last page has been read. Otherwise it is fed back into
                // the query to fetch the next page.
                if (li.ListItemCollectionPosition == null)
                    break;

                cq.ListItemCollectionPosition = li.ListItemCollectionPosition;
            }
        }

        return items;
    }

    private async Task<List<DuplicateItem>> ScanSearchIndexAsync(
        Microsoft.SharePoint.Client.ClientContext ctx,
        int startCount,
        DuplicateScanOptions options,
        IProgress<OperationProgress>? progress,
        CancellationToken ct)
    {
        var items = new List<DuplicateItem>();

        const int ROW_LIMIT = 500;
        // Paging moves StartRow forward in ROW_LIMIT steps. TrimDuplicates is off so search does
        // not collapse near-identical files before they are grouped here.
        var query = new Microsoft.SharePoint.Client.Search.Query.KeywordQuery(ctx)
        {
            QueryText = "NOT(ContentClass:STS_Web) IsDocument:true", // Filter only files/docs etc.
            RowLimit = ROW_LIMIT,
            StartRow = 0,
            TrimDuplicates = false,
            SelectProperties = { "UniqueId", "Title", "FileName", "FileExtension", "Path", "Size", "LastModifiedTime", "SPWebUrl", "listItemId", "SiteId" }
        };

        var searchExecutor = new Microsoft.SharePoint.Client.Search.Query.SearchExecutor(ctx);

        while (true)
        {
            ct.ThrowIfCancellationRequested();

            var result = searchExecutor.ExecuteQuery(query);
            await ctx.ExecuteQueryAsync();

            // Only the first ResultTable is read; if it is missing or empty, the scan ends.
            var table = result.Value.OfType<Microsoft.SharePoint.Client.Search.Query.ResultTable>().FirstOrDefault();
            if (table == null || table.RowCount == 0)
                break;

            foreach (var row in table.ResultRows)
            {
                var fileName = row["FileName"]?.ToString() ?? "";
                var path = row["Path"]?.ToString() ?? "";
                var sizeStr = row["Size"]?.ToString() ?? "0";
                var sizeBytes = long.TryParse(sizeStr, out var s) ? s : 0L;

                items.Add(new DuplicateItem
                {
                    SiteId = int.TryParse(row["SiteId"]?.ToString(), out var sId) ? sId : 0,
                    ListId = 0,
                    ListItemId = int.TryParse(row["listItemId"]?.ToString(), out var li) ? li : 0,
                    FileName = fileName,
                    FileUrl = path,
                    FileRef = Uri.TryCreate(path, UriKind.Absolute, out var uri) ? uri.PathAndQuery : path,
                    FileSizeBytes = sizeBytes,
                    ContentHash = null,
                    LibraryName = "Search"
                });
            }

            progress?.Report(new OperationProgress(Current: startCount + items.Count, Total: 0,
                Message: "Scanning search index..."));

            // A page shorter than ROW_LIMIT is taken as the last one. A full page triggers another
            // request 500 rows further on.
            if (table.RowCount < ROW_LIMIT)
                break;

            query.StartRow += ROW_LIMIT;
        }

        return items;
    }
}
