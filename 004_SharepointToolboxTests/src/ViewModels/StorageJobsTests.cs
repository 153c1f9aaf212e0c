/*
 * Runs the storage tab with its real service on the HR site and checks the size tree it builds,
 * the depth and subsite options, and the CSV and HTML exports. Tree flattens the result nodes in
 * order and prints each one's level, name, total, file stream and version bytes, and file count.
 */
using System.IO;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Services;
using SharepointToolbox.Services.Auth;
using SharepointToolbox.Services.Export;
using SharepointToolbox.ViewModels.Tabs;
using Xunit;

namespace SharepointToolbox.Tests.ViewModels;

/// <summary>
/// The storage tab through the real service, on the HR site of the tenant file: Documents holds
/// 1000 (1500 with versions), Plans/2000 (2600) and Plans/2024/1000 bytes; Archive holds 2024/1000
/// and 300; the HR Team subsite 500.
/// </summary>
public class StorageJobsTests
{
    /// <summary>
    /// The scan is run through TestRunOperationAsync rather than a command, so the results are
    /// ready when it returns.
    /// </summary>
    private static async Task<StorageViewModel> ScanAsync(bool perLibrary, int depth, bool subsites)
    {
        var vm = new StorageViewModel(new StorageService(new SessionManager()), new StorageCsvExportService(), new StorageHtmlExportService())
        {
            SiteUrl = "https://contoso.sharepoint.com/sites/hr", PerLibrary = perLibrary, FolderDepth = depth, IncludeSubsites = subsites
        };
        vm.SetCurrentProfile(StandIn.Profile);
        await vm.TestRunOperationAsync(CancellationToken.None, new Progress<OperationProgress>());
        return vm;
    }

    private static List<string> Tree(StorageViewModel vm) => vm.Results.SelectMany(StorageCsvExportService.Flatten)
        .Select(n => $"{n.IndentLevel} {n.Name}: {n.TotalSizeBytes}/{n.FileStreamSizeBytes}/{n.VersionSizeBytes} in {n.TotalFileCount}").ToList();

    [Fact]
    public async Task Scan_PerLibrary_ToEveryDepth_MatchesTheTenantFile()
    {
        // Documents totals 1500 + 2600 + 1000 = 5100, with 1000 + 2000 + 1000 = 4000 in streams
        // and 500 + 600 = 1100 in versions. Archive holds 1000 + 300 = 1300, and the site holds
        // 5100 + 1300 = 6400 across 5 files.
        Assert.Equal([
            "0 HR: 6400/5300/1100 in 5",
            "1 Documents: 5100/4000/1100 in 3",
            "2 Plans: 3600/3000/600 in 2",
            "3 2024: 1000/1000/0 in 1",
            "1 Archive: 1300/1300/0 in 2",
            "2 2024: 1000/1000/0 in 1"], Tree(await ScanAsync(true, 0, false)));
    }

    [Fact]
    public async Task Scan_ToADepth_WithSubsites_OrSiteTotalsOnly()
    {
        // With depth 1, folders one level under a library are kept, such as Plans and Archive's
        // 2024, while Plans/2024 is dropped. The subsite appears as a second root at level 0.
        Assert.Equal([
            "0 HR: 6400/5300/1100 in 5",
            "1 Documents: 5100/4000/1100 in 3",
            "2 Plans: 3600/3000/600 in 2",
            "1 Archive: 1300/1300/0 in 2",
            "2 2024: 1000/1000/0 in 1",
            "0 HR Team: 500/500/0 in 1",
            "1 Team Docs: 500/500/0 in 1"], Tree(await ScanAsync(true, 1, true)));
        // Without per-library detail, only the site total remains.
        Assert.Equal(["0 HR: 6400/5300/1100 in 5"], Tree(await ScanAsync(false, 0, false)));
    }

    [Fact]
    public async Task Export_CsvAndHtml_HoldTheScan()
    {
        var vm = await ScanAsync(true, 0, false);
        string? report = null;
        vm.ReportReady = path => report = path;

        await vm.ExportCsvCommand.ExecuteAsync(null);
        // The CSV path follows the localized done text and one separator character in the status.
        var csv = File.ReadAllLines(vm.StatusMessage[(vm.Loc["export.csv.done"].Length + 1)..]);
        await vm.ExportHtmlCommand.ExecuteAsync(null);

        // Seven lines: a header plus one line for each of the six nodes.
        Assert.Equal(7, csv.Length);
        Assert.Contains("Documents,HR,HR,Documents,https://contoso.sharepoint.com/sites/hr/Shared Documents,5100,4000,1100,3,1,2024-05-02 09:00", csv);
        // Commas are turned into dots so that decimals match in any culture; 3600 bytes show as
        // 3.5 KB and 3000 as 2.9 KB.
        Assert.Contains(">Plans</td><td>3.5 KB</td><td>2.9 KB</td><td>600 B</td><td>2</td>", File.ReadAllText(report!).Replace(',', '.'));
    }
}
