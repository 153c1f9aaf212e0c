/*
 * Finds duplicate files in a site, or in it and its subsites, by running DuplicatesService on each
 * site's context in the order SiteUrlsAsync gives and pooling every group into one list. When a
 * single library is chosen, each group is rebuilt from only its instances in that library, so the
 * counts and wasted bytes match what remains.
 */
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

public class FileDuplicatesService : IFileDuplicatesService
{
    private readonly ISessionManager _sessions;

    public FileDuplicatesService(ISessionManager sessions)
    {
        _sessions = sessions;
    }

    /// <summary>
    /// Each site's list and search scan; with a library chosen, only its files are kept, and only
    /// groups that still hold two. Failures come back as the result's error.
    /// </summary>
    public async Task<Result<IReadOnlyList<DuplicateGroup>>> ScanFilesAsync(TenantProfile profile, string siteUrl, DuplicateScanOptions options,
        CancellationToken ct, IProgress<OperationProgress> progress)
    {
        try
        {
            var groups = new List<DuplicateGroup>();
            foreach (var url in await SiteEnumerationService.SiteUrlsAsync(_sessions, profile, siteUrl, options.IncludeSubsites, ct))
            {
                var ctx = await _sessions.GetOrCreateSiteContextAsync(profile, url, ct);
                groups.AddRange(await new DuplicatesService().ScanDuplicatesAsync(ctx, options, progress, ct));
            }
            // "All" is the value that skips library filtering. A group spread over two libraries
            // can fall below two instances here, and it is then removed.
            if (options.Library != "All")
                groups = groups.Select(g => InLibrary(g, options.Library)).Where(g => g.InstanceCount >= 2).ToList();
            return Result<IReadOnlyList<DuplicateGroup>>.Ok(groups);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return Result<IReadOnlyList<DuplicateGroup>>.Fail(ex.Message);
        }
    }

    private static DuplicateGroup InLibrary(DuplicateGroup group, string library)
    {
        var items = group.Instances.Where(i => string.Equals(i.LibraryName, library, StringComparison.OrdinalIgnoreCase)).ToList();
        // Wasted is the total of the kept sizes minus the first kept one, so three kept copies of
        // 10 bytes give 30 - 10 = 20. With none kept, FirstOrDefault is null, the whole
        // subtraction becomes null, and ?? turns it into 0.
        return new DuplicateGroup
        {
            GroupKey = group.GroupKey,
            Name = group.Name,
            Wasted = items.Sum(i => i.FileSizeBytes) - items.FirstOrDefault()?.FileSizeBytes ?? 0,
            InstanceCount = items.Count,
            Instances = [.. items]
        };
    }
}
