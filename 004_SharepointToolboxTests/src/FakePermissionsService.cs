using Microsoft.SharePoint.Client;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Services;

namespace SharepointToolbox.Tests;

/// <summary>
/// A permissions service that records the sites it is asked to scan and finds nothing, with
/// makers of the entries and items other tests need.
/// </summary>
internal sealed class FakePermissionsService : IPermissionsService
{
    public List<string> CallLog { get; } = [];

    public static class SharePointPermissionLevels
    {
        public const string Read = "Read";
        public const string Contribute = "Contribute";
    }

    public static PermissionEntry MakeEntry(string memberName, string memberLoginName, string memberKind,
        string objectTitle, string objectUrl, string objectType) =>
        new(objectType, objectTitle, objectUrl, true, memberName, memberLoginName, SharePointPermissionLevels.Read, "Direct", memberKind);

    public static DriveItem MakeDriveItem(string path, long? size, DateTime created = default, DateTime modified = default) =>
        new() { Path = path, Size = size, Created = created, Modified = modified };

    public Task<IReadOnlyList<PermissionEntry>> ScanSiteAsync(ClientContext ctx, ScanOptions options, IProgress<OperationProgress> progress, CancellationToken ct) =>
        Record(ctx.Url);

    public async Task<Result<IReadOnlyList<PermissionEntry>>> ScanSitePermissionsAsync(TenantProfile profile, string siteUrl, bool includeInherited, CancellationToken ct, IProgress<OperationProgress> progress) =>
        Result<IReadOnlyList<PermissionEntry>>.Ok(await Record(siteUrl));

    public async Task<Result<IReadOnlyList<PermissionEntry>>> ScanFolderPermissionsAsync(TenantProfile profile, string siteUrl, int folderDepth, bool includeInherited, CancellationToken ct, IProgress<OperationProgress> progress) =>
        Result<IReadOnlyList<PermissionEntry>>.Ok(await Record(siteUrl));

    private Task<IReadOnlyList<PermissionEntry>> Record(string siteUrl)
    {
        CallLog.Add(siteUrl);
        return Task.FromResult<IReadOnlyList<PermissionEntry>>([]);
    }
}

/// <summary>
/// A file as the duplicate-key tests describe it.
/// </summary>
internal sealed class DriveItem
{
    public string Path { get; init; } = "";
    public long? Size { get; init; }
    public DateTime Created { get; init; }
    public DateTime Modified { get; init; }
}

/// <summary>
/// How much of a file the duplicate-key tests compare: its name, then its size, then its dates.
/// </summary>
internal enum DuplicateCriteria
{
    NameOnly,
    SizeMatch,
    CompositeMatch
}
