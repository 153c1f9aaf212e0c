/*
 * Runs the duplicates tab and its file service against the HR site data, both as files and as
 * folders, and by name, size, creation day, library, hash and search. ScanAsync builds a fresh
 * view model and session for each scan and applies the test's options before the run command, and
 * Rows flattens the results into comparable text.
 */
using System.IO;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Localization;
using SharepointToolbox.Services;
using SharepointToolbox.Services.Auth;
using SharepointToolbox.Services.Export;
using SharepointToolbox.ViewModels.Tabs;
using Xunit;

namespace SharepointToolbox.Tests.ViewModels;

/// <summary>
/// The duplicates tab through the real services, on the HR site of the tenant file: report.docx
/// (1000 bytes) lies in Documents, Documents/Plans/2024 and Archive/2024, the first two with the
/// same content.
/// </summary>
public class DuplicatesJobsTests
{
    private const string Hr = "https://contoso.sharepoint.com/sites/hr";

    /// <summary>
    /// A new SessionManager for each scan means no sign-in carries over between scans.
    /// </summary>
    private static async Task<DuplicatesViewModel> ScanAsync(Action<DuplicatesViewModel> set)
    {
        var sessions = new SessionManager();
        var vm = new DuplicatesViewModel(new FileDuplicatesService(sessions), new FolderDuplicatesService(sessions),
            new CsvExportService(), new LocalizationService()) { SiteUrl = Hr };
        vm.SetCurrentProfile(StandIn.Profile);
        set(vm);
        await vm.RunCommand.ExecuteAsync(null);
        return vm;
    }

    /// <summary>
    /// For file rows the two counts print as empty text, which leaves the two trailing spaces in
    /// the expected file rows.
    /// </summary>
    private static List<string> Rows(DuplicatesViewModel vm) =>
        vm.Results.Select(r => $"{r.GroupName}: {r.Path[Hr.Length..]} {r.SizeBytes} {r.FolderCount} {r.FileCount}").ToList();

    [Fact]
    public async Task Files_ByName_AndSize_ButNotCreatedTheSameDay_NorWithinOneLibrary()
    {
        string[] reports = ["report.docx: /Shared Documents/report.docx 1000  ", "report.docx: /Shared Documents/Plans/2024/report.docx 1000  ",
                            "report.docx: /Archive/2024/report.docx 1000  "];

        Assert.Equal(reports, Rows(await ScanAsync(_ => { })));
        Assert.Equal(reports, Rows(await ScanAsync(vm => vm.MatchSize = true)));
        // The copies were not created on the same day, and only one of them lies in Archive, so
        // these filters leave no group.
        Assert.Empty(Rows(await ScanAsync(vm => vm.MatchCreated = true)));
        Assert.Empty(Rows(await ScanAsync(vm => vm.Library = "Archive")));
    }

    [Theory]
    [InlineData(nameof(DuplicatesViewModel.MatchSize))]
    [InlineData(nameof(DuplicatesViewModel.MatchSubfolders))]
    [InlineData(nameof(DuplicatesViewModel.MatchFileCount))]
    public async Task Folders_ByEachCriterion(string criterion)
    {
        // The criterion is set to the value of the assignment vm.ModeFolders = true, which is
        // true, so this one line both switches to folder mode and turns the criterion on.
        var vm = await ScanAsync(vm => typeof(DuplicatesViewModel).GetProperty(criterion)!.SetValue(vm, vm.ModeFolders = true));

        // Both 2024 folders hold one 1000-byte file and no subfolders, so each criterion alone
        // pairs them.
        Assert.Equal(["2024: /Shared Documents/Plans/2024 1000 0 1", "2024: /Archive/2024 1000 0 1"], Rows(vm));
        Assert.Equal($"1 {vm.Loc["tab.duplicates.col.group"]} group(s)", vm.StatusMessage);
    }

    [Fact]
    public async Task Folders_WithNoCriterion_GiveTheHint()
    {
        var vm = await ScanAsync(vm => vm.ModeFolders = true);

        Assert.Equal(vm.Loc["tab.duplicates.status.warning.folders_no_criteria"], vm.StatusMessage);
    }

    [Fact]
    public async Task Files_ByHash_AndAcrossLibrariesThroughSearch()
    {
        var files = new FileDuplicatesService(new SessionManager());

        // The first option set groups only the two same-content copies and leaves the Archive copy
        // out.
        var byHash = await files.ScanFilesAsync(StandIn.Profile, Hr, new DuplicateScanOptions(true, true, true, false, false),
            CancellationToken.None, new Progress<OperationProgress>());
        var fromSubsite = await files.ScanFilesAsync(StandIn.Profile, Hr + "/team", new DuplicateScanOptions(true, false, false, false, true),
            CancellationToken.None, new Progress<OperationProgress>());

        Assert.Equal(["/sites/hr/Shared Documents/report.docx", "/sites/hr/Shared Documents/Plans/2024/report.docx"],
            Assert.Single(byHash.Value!).Instances.Select(i => i.FileRef));
        // Scanned from the subsite with the last option on, all three copies come back through
        // search with Search as their library name.
        Assert.Contains(fromSubsite.Value!, g => g.Name == "report.docx" && g.InstanceCount == 3 && g.Instances.All(i => i.LibraryName == "Search"));
        Assert.DoesNotContain(fromSubsite.Value!, g => g.Name == "plan.pdf");
    }

    [Fact]
    public async Task ExportHtml_HoldsTheGroups()
    {
        var vm = await ScanAsync(vm => vm.MatchSize = true);
        string? report = null;
        // The export hands its report path to this callback, which the test reads afterward.
        vm.ReportReady = path => report = path;

        await vm.ExportHtmlCommand.ExecuteAsync(null);

        var html = File.ReadAllText(report!);
        Assert.Contains("<div class=\"dup-group\"><h2>report.docx</h2><p>3 copies</p>", html);
        // Sizes are shown with a B unit in the HTML rows.
        Assert.Contains($"<td>{Hr}/Archive/2024/report.docx</td><td>1000 B</td>", html);
    }
}
