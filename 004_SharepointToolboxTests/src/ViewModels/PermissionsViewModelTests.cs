using SharepointToolbox.Core.Models;
using SharepointToolbox.Services;
using SharepointToolbox.ViewModels;
using Xunit;

namespace SharepointToolbox.Tests.ViewModels;

public class PermissionsViewModelTests
{
    /// <summary>
    /// StartScanAsync calls service.ScanSiteAsync() once per non-empty URL entry.
    /// </summary>
    [Fact]
    public async Task StartScanAsync_WithMultipleSiteUrls_CallsServiceOncePerUrl()
    {
        var vm = new PermissionsViewModel();
        var scanService = new FakePermissionsService();

        // Lines are split on Environment.NewLine; three URLs must yield exactly three scans.
        vm.SiteUrlsText = $"https://contoso.sharepoint.com/sites/a{Environment.NewLine}https://contoso.sharepoint.com/sites/b{Environment.NewLine}https://contoso.sharepoint.com/sites/c";
        vm.Scope = ScanScope.SingleSite;
        // The profile's site URL equals the first entry, and that site must still be scanned once,
        // not skipped or counted twice.
        vm.SelectedProfile = new TenantProfile("integration-test", "https://contoso.sharepoint.com/sites/a", "TestClient");

        await vm.StartScanAsync(scanService);

        // Exactly three calls; a duplicate or missing call for any line fails the count.
        Assert.Equal(3, scanService.CallLog.Count);
        Assert.Contains(scanService.CallLog, u => u.Contains("/sites/a"));
        Assert.Contains(scanService.CallLog, u => u.Contains("/sites/b"));
        Assert.Contains(scanService.CallLog, u => u.Contains("/sites/c"));
    }
}
