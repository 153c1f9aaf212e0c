/*
 * Builds a storage tree with a root for the given URL and a site node for that site and, when
 * asked, each subsite. Library nodes sit below each site, with optional folder nodes below them.
 * Sizes, file counts and last-modified times come from each folder's StorageMetrics. Each site
 * node gets its totals by AddUp over all its libraries, and the root gets its totals by AddUp over
 * its sites once the loop ends. Unlike the duplicate and permission scans, failures here are
 * thrown rather than returned.
 */
using Microsoft.SharePoint.Client;
using SharepointToolbox.Core.Helpers;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

public class StorageService : IStorageService
{
    private readonly ISessionManager _sessions;

    public StorageService(ISessionManager sessions)
    {
        _sessions = sessions;
    }

    public async Task<StorageNode> ScanStorageAsync(TenantProfile profile, string siteUrl,
        bool perLibrary, bool includeSubsites, int folderDepth, IProgress<OperationProgress> progress, CancellationToken ct)
    {
        var options = new StorageScanOptions(perLibrary, includeSubsites, folderDepth);
        var root = new StorageNode { NodeType = StorageNodeType.Site, Name = siteUrl, Url = siteUrl };
        foreach (var url in await SiteEnumerationService.SiteUrlsAsync(_sessions, profile, siteUrl, includeSubsites, ct))
        {
            var ctx = await _sessions.GetOrCreateSiteContextAsync(profile, url, ct);
            // CollectStorageAsync also loads the web's Title and Url, which the site node reads
            // next.
            var libraries = await CollectStorageAsync(ctx, options, progress, ct);
            var site = new StorageNode
            {
                NodeType = StorageNodeType.Site,
                Name = ctx.Web.Title,
                Url = ctx.Web.Url,
                SiteTitle = ctx.Web.Title,
                Children = options.PerLibrary ? [.. libraries] : []
            };
            AddUp(site, libraries);
            root.Children.Add(site);
        }
        AddUp(root, root.Children);
        return root;
    }

    /// <summary>
    /// A node per visible document library of the context's web, its folders below it when
    /// PerLibrary, down to FolderDepth levels (0 for all).
    /// </summary>
    public async Task<IReadOnlyList<StorageNode>> CollectStorageAsync(ClientContext ctx, StorageScanOptions options,
        IProgress<OperationProgress> progress, CancellationToken ct)
    {
        ctx.Load(ctx.Web, w => w.Title, w => w.Url, w => w.Lists.Include(l => l.Title, l => l.BaseTemplate, l => l.Hidden, l => l.RootFolder));
        await ExecuteQueryRetryHelper.ExecuteQueryRetryAsync(ctx, progress, ct);
        var libraries = ctx.Web.Lists.Where(l => l.BaseTemplate == 101 && !l.Hidden).ToList();
        var nodes = new List<StorageNode>();
        foreach (var library in libraries)
        {
            ct.ThrowIfCancellationRequested();
            progress.Report(new OperationProgress(nodes.Count + 1, libraries.Count, $"Measuring {ctx.Web.Title} / {library.Title}..."));
            // With PerLibrary off, depth is 0 and only the library is measured. A FolderDepth of 0
            // gives every level. A FolderDepth of 2 gives the library, its folders and their
            // folders, because each MeasureAsync level passes depth - 1 and stops at 0.
            var depth = !options.PerLibrary ? 0 : options.FolderDepth == 0 ? int.MaxValue : options.FolderDepth;
            nodes.Add(await MeasureAsync(ctx, library.RootFolder, StorageNodeType.Library, library.Title, ctx.Web.Title, ctx.Web.Title, 1, depth, ct));
        }
        return nodes;
    }

    private static async Task<StorageNode> MeasureAsync(ClientContext ctx, Folder folder, StorageNodeType type, string library,
        string siteTitle, string parentName, int indentLevel, int depth, CancellationToken ct)
    {
        // Takes one round trip per folder. Folders is loaded even when not recursing because
        // FolderCount reads it.
        ctx.Load(folder, f => f.StorageMetrics, f => f.Folders);
        await ExecuteQueryRetryHelper.ExecuteQueryRetryAsync(ctx, null, ct);
        var name = type == StorageNodeType.Library ? library : folder.Name;
        // A default LastModified from the server is stored as null, which AddUp treats as older
        // than any date.
        var node = new StorageNode
        {
            NodeType = type,
            Name = name,
            ParentName = parentName,
            Url = new Uri(ctx.Url).GetLeftPart(UriPartial.Authority) + folder.ServerRelativeUrl,
            SiteTitle = siteTitle,
            Library = library,
            TotalSizeBytes = folder.StorageMetrics.TotalSize,
            FileStreamSizeBytes = folder.StorageMetrics.TotalFileStreamSize,
            TotalFileCount = folder.StorageMetrics.TotalFileCount,
            LastModified = folder.StorageMetrics.LastModified == default ? null : folder.StorageMetrics.LastModified,
            FolderCount = folder.Folders.Count,
            IndentLevel = indentLevel
        };
        if (depth > 0)
        {
            foreach (var subfolder in folder.Folders)
                node.Children.Add(await MeasureAsync(ctx, subfolder, StorageNodeType.Folder, library, siteTitle, name, indentLevel + 1, depth - 1, ct));
        }
        return node;
    }

    /// <summary>
    /// Adds onto the node's existing values, so calling it twice counts the parts twice. For
    /// LastModified, the lifted &gt; is false when either side is null, so a null part is skipped
    /// and a null node takes the first part. For parts null, T1, null, T2, with T2 later than T1,
    /// the result is T2.
    /// </summary>
    private static void AddUp(StorageNode node, IEnumerable<StorageNode> parts)
    {
        foreach (var part in parts)
        {
            node.TotalSizeBytes += part.TotalSizeBytes;
            node.FileStreamSizeBytes += part.FileStreamSizeBytes;
            node.TotalFileCount += part.TotalFileCount;
            if (part.LastModified > node.LastModified || node.LastModified == null)
                node.LastModified = part.LastModified;
        }
    }
}
