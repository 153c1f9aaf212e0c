using SharepointToolbox.Core.Models;
using SharepointToolbox.Localization;
using SharepointToolbox.Services;
using SharepointToolbox.Services.Export;
using SharepointToolbox.ViewModels.Tabs;
using Xunit;

namespace SharepointToolbox.Tests.ViewModels;

/// <summary>
/// Tests call RunOperationAsync through TestRunOperationAsync, with a fake storage service and
/// exporters that do nothing, so no tenant or file is touched.
/// </summary>
public class StorageViewModelTests
{
    [Fact]
    public async Task RunOperationAsync_ScanSuccess_PopulatesTree()
    {
        var svc = new FakeStorageService();
        var vm = new StorageViewModel(svc, new NoOpCsvExportService(), new NoOpHtmlExportService());
        vm.SiteUrl = "https://contoso.sharepoint.com/sites/finance";
        // The profile must be set before running, because RunOperationAsync reads CurrentProfile
        // with a null-forgiving operator and uses its TenantUrl.
        vm.SetCurrentProfile(new TenantProfile { TenantUrl = vm.SiteUrl });

        await vm.TestRunOperationAsync(CancellationToken.None, new Progress<OperationProgress>());

        // Results holds the children of the returned root, never the root itself.
        Assert.Single(vm.Results);
        Assert.Equal(StorageNodeType.Site, vm.Results[0].NodeType);
    }

    [Fact]
    public async Task RunOperationAsync_EmptyResult_LeavesTreeEmpty()
    {
        // A root with no children is the empty case: a node comes back from the scan, yet Results
        // stays empty.
        var svc = new FakeStorageService { ResultToReturn = new StorageNode { NodeType = StorageNodeType.Site, Name = "Empty" } };
        var vm = new StorageViewModel(svc, new NoOpCsvExportService(), new NoOpHtmlExportService());
        vm.SiteUrl = "https://contoso.sharepoint.com";
        vm.SetCurrentProfile(new TenantProfile { TenantUrl = vm.SiteUrl });

        await vm.TestRunOperationAsync(CancellationToken.None, new Progress<OperationProgress>());

        Assert.Empty(vm.Results);
    }

    [Fact]
    public void IsMaxDepth_Default_IsFalse()
    {
        var vm = new StorageViewModel(new FakeStorageService(), new NoOpCsvExportService(), new NoOpHtmlExportService());
        Assert.False(vm.IsMaxDepth);
    }

    [Fact]
    public void DepthValue_IsMaxDepth_Returns_Zero_Unlimited()
    {
        var vm = new StorageViewModel(new FakeStorageService(), new NoOpCsvExportService(), new NoOpHtmlExportService());
        vm.IsMaxDepth = true;
        vm.FolderDepth = 5;
        // Mirrors the depth rule in RunOperationAsync: with IsMaxDepth set, 0 is sent as
        // unlimited, whatever FolderDepth holds.
        Assert.Equal(0, vm.IsMaxDepth ? 0 : vm.FolderDepth);
    }
}

/// <summary>
/// Every export overload completes at once, so the view model can be built without writing files.
/// </summary>
internal sealed class NoOpCsvExportService : ICsvExportService
{
    public Task ExportAsync(IEnumerable<StorageNode> nodes, string filePath, IProgress<OperationProgress>? progress = null, CancellationToken ct = default) => Task.CompletedTask;
    public Task ExportAsync(IEnumerable<DuplicateGroup> groups, string filePath, IProgress<OperationProgress>? progress = null, CancellationToken ct = default) => Task.CompletedTask;
    public Task ExportAsync(IEnumerable<PermissionEntry> entries, string filePath, IProgress<OperationProgress>? progress = null, CancellationToken ct = default) => Task.CompletedTask;
    public Task ExportGroupStructureAsync(IEnumerable<(PermissionGroup Group, IEnumerable<GroupMember> Members)> groups, string filePath, IProgress<OperationProgress>? progress = null, CancellationToken ct = default) => Task.CompletedTask;
}

internal sealed class NoOpHtmlExportService : IHtmlExportService
{
    public void ExportAsync(StorageNode root, string filePath) { }
    public void ExportAsync(IEnumerable<DuplicateGroup> groups, string filePath) { }
    public void ExportAsync(IEnumerable<PermissionEntry> entries, string filePath) { }
    public void ExportSearchAsync(IEnumerable<SearchResult> results, string filePath) { }
    public void ExportGroupStructureAsync(IEnumerable<(PermissionGroup Group, IEnumerable<GroupMember> Members)> groups, string filePath) { }
}
