/*
 * Checks that PermissionsViewModel, given several selected sites, runs the scan once for each of
 * them. A FakePermissionsService stands in for the scanner and records each URL it receives in
 * CallLog, and the operation is started through TestRunOperationAsync instead of the command.
 */
using SharepointToolbox.Core.Models;
using SharepointToolbox.Localization;
using SharepointToolbox.Services;
using SharepointToolbox.Services.Auth;
using SharepointToolbox.Services.Export;
using SharepointToolbox.ViewModels;
using SharepointToolbox.ViewModels.Tabs;
using Xunit;

namespace SharepointToolbox.Tests.ViewModels;

public class PermissionsViewModelTests
{
    /// <summary>
    /// A scan of picked sites calls the service once per site.
    /// </summary>
    [Fact]
    public async Task StartScanAsync_WithMultipleSiteUrls_CallsServiceOncePerUrl()
    {
        var scanService = new FakePermissionsService();
        var vm = new PermissionsViewModel(scanService, new SiteEnumerationService(new SessionManager()), new CsvExportService(), new LocalizationService());

        // Splitting on Environment.NewLine turns the joined string into three URLs, each added as
        // a SiteInfo whose URL and title are the same.
        foreach (var url in $"https://contoso.sharepoint.com/sites/a{Environment.NewLine}https://contoso.sharepoint.com/sites/b{Environment.NewLine}https://contoso.sharepoint.com/sites/c".Split(Environment.NewLine))
            vm.SelectedSites.Add(new SiteInfo(url, url));
        vm.IncludeSubsites = true;
        vm.SetCurrentProfile(new TenantProfile("integration-test", "https://contoso.sharepoint.com/sites/a", "TestClient"));
        vm.SiteUrl = "https://contoso.sharepoint.com/sites/a";

        // Runs the operation body directly with no cancellation and a progress sink whose reports
        // are ignored.
        await vm.TestRunOperationAsync(CancellationToken.None, new Progress<OperationProgress>());

        // Exactly three calls: site a, which is also set as SiteUrl, is still scanned only once.
        Assert.Equal(3, scanService.CallLog.Count);
        Assert.Contains(scanService.CallLog, u => u.Contains("/sites/a"));
        Assert.Contains(scanService.CallLog, u => u.Contains("/sites/b"));
        Assert.Contains(scanService.CallLog, u => u.Contains("/sites/c"));
    }
}
