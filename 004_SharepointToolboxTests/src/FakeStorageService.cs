using Microsoft.SharePoint.Client;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Services;

namespace SharepointToolbox.Tests;

/// <summary>
/// A storage service that answers every scan with ResultToReturn: by default a root holding one
/// site.
/// </summary>
internal sealed class FakeStorageService : IStorageService
{
    public StorageNode ResultToReturn { get; set; } = new() { Children = [new StorageNode { NodeType = StorageNodeType.Site, Name = "Site" }] };

    public Task<IReadOnlyList<StorageNode>> CollectStorageAsync(ClientContext ctx, StorageScanOptions options, IProgress<OperationProgress> progress, CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<StorageNode>>(ResultToReturn.Children);

    public Task<StorageNode> ScanStorageAsync(TenantProfile profile, string siteUrl, bool perLibrary, bool includeSubsites,
        int folderDepth, IProgress<OperationProgress> progress, CancellationToken ct) => Task.FromResult(ResultToReturn);
}
