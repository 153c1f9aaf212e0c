/*
 * Runs the permissions tab with its real services on the HR and Finance sites. It covers a plain
 * scan, inherited permissions, subsites, picked sites, a site on another tenant, folder depth, CSV
 * and HTML export, and the messages for a missing site or profile. ScanAsync calls the view
 * model's operation directly and turns every entry into one line of type, title, users, levels,
 * how they were granted and principal type.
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
/// The permissions tab through the real services, on the HR and Finance sites of the tenant file.
/// </summary>
public class PermissionsJobsTests
{
    private const string Hr = "https://contoso.sharepoint.com/sites/hr";

    /// <summary>
    /// withProfile false leaves the view model with no profile, for the missing-profile case.
    /// </summary>
    private static PermissionsViewModel NewViewModel(bool withProfile = true)
    {
        var sessions = new SessionManager();
        var vm = new PermissionsViewModel(new PermissionsService(sessions), new SiteEnumerationService(sessions),
            new CsvExportService(), new LocalizationService()) { SiteUrl = Hr };
        if (withProfile)
            vm.SetCurrentProfile(StandIn.Profile);
        return vm;
    }

    private static async Task<List<string>> ScanAsync(PermissionsViewModel vm)
    {
        await vm.TestRunOperationAsync(CancellationToken.None, new Progress<OperationProgress>());
        // One line per entry, so a whole scan can be compared as a list.
        return vm.Results.Select(e => $"{e.ObjectType} {e.Title}: {e.Users} {e.PermissionLevels} {e.GrantedThrough} {e.PrincipalType}").ToList();
    }

    [Fact]
    public async Task Scan_MainSite_ThenWithSubsites_ThenPickedSites()
    {
        var vm = NewViewModel();

        // Bob's Limited Access only grant is dropped, Eve's is left out of her levels; the
        // Documents library inherits, so only Payroll is read.
        Assert.Equal([
            "Site HR: HR Owners Full Control Direct Group",
            "Site HR: Alice Full Control Group: HR Owners User",
            "Site HR: Bob Full Control Group: HR Owners User",
            "Site HR: Eve Read Direct EXTUSER",
            "List Payroll: Alice Full Control Direct User"], await ScanAsync(vm));
        // The status reports the entry count through the localized format.
        Assert.Equal(vm.Loc.FormatString("status.completed.results", "5"), vm.StatusMessage);

        // With inherited permissions read, the libraries that inherit say so.
        vm.IncludeInherited = true;
        await ScanAsync(vm);
        // With inherited permissions read, the entries marked inherited and without unique
        // permissions are exactly the lists other than Payroll.
        Assert.All(vm.Results, e => Assert.Equal(e.ObjectType == "List" && e.Title != "Payroll", e.IsInherited && !e.HasUniquePermissions));
        // Turned back off so that the subsite scan below starts with the same five HR entries.
        vm.IncludeInherited = false;

        vm.IncludeSubsites = true;
        // The subsite's entry follows the five HR entries.
        Assert.Equal(["Site HR Team: Bob Read Direct User"], (await ScanAsync(vm)).Skip(5));

        vm.SelectedSites.Add(new SiteInfo("https://contoso.sharepoint.com/sites/finance", "Finance"));
        // Once a site is picked, only picked sites are scanned and the SiteUrl of HR is not.
        Assert.Equal(["Site Finance: Alice Read Direct User"], await ScanAsync(vm));

        vm.SelectedSites.Add(new SiteInfo("https://fabrikam.sharepoint.com", "Fabrikam"));
        Assert.Equal(["Site Finance: Alice Read Direct User"], await ScanAsync(vm));
        // The site on another tenant fails, yet the Finance entries still come back, and the
        // status names the failed site by title, followed by ": ".
        Assert.StartsWith(vm.Loc.FormatString("status.failed", "Fabrikam: "), vm.StatusMessage);
    }

    [Theory]
    [InlineData(1, false)]
    [InlineData(-1, true)]
    public async Task Scan_Folders_ToTheirDepth(int depth, bool nestedFolder)
    {
        var vm = NewViewModel();
        vm.ScanFolders = true;
        vm.FolderDepth = depth;

        var entries = await ScanAsync(vm);

        Assert.Contains("Folder Plans: Bob Read Direct User", entries);
        // With depth 1 only the Plans folder is read; with -1 the nested 2024 folder is read as
        // well.
        Assert.Equal(nestedFolder, entries.Contains("Folder 2024: Alice Read Direct User"));
    }

    [Fact]
    public async Task Export_CsvAndHtml_HoldTheScan()
    {
        var vm = NewViewModel();
        string? report = null;
        vm.ReportReady = path => report = path;
        await ScanAsync(vm);

        await vm.ExportCsvCommand.ExecuteAsync(null);
        // The CSV path is whatever follows the localized done text and one separator character in
        // the status.
        var csv = File.ReadAllLines(vm.StatusMessage[(vm.Loc["export.csv.done"].Length + 1)..]);
        await vm.ExportHtmlCommand.ExecuteAsync(null);

        // The header may start with a byte order mark, which is trimmed before comparing.
        Assert.Equal("Object URL,Type,Title,Login/Name,Group Name,Group Type,Permission Levels,Granted Through", csv[0].TrimStart('\uFEFF'));
        Assert.Contains($"{Hr},Site,HR,i:0#.f|membership|bob@contoso.com,HR Owners,Group,Full Control,Group: HR Owners", csv);
        // The external user's row leaves both group columns empty.
        Assert.Contains("<td>i:0#.f|membership|eve_partner.com#ext#@contoso.onmicrosoft.com</td><td></td><td></td><td>Read</td>", File.ReadAllText(report!));
    }

    [Fact]
    public async Task Scan_WithoutSiteOrProfile_SaysWhichIsMissing()
    {
        var noSite = NewViewModel();
        // A blank site URL counts as no site.
        noSite.SiteUrl = " ";
        var noProfile = NewViewModel(withProfile: false);

        await ScanAsync(noSite);
        await ScanAsync(noProfile);

        Assert.Equal(noSite.Loc["tab.permissions.status.failed.no_site"], noSite.StatusMessage);
        Assert.Equal(noProfile.Loc["tab.permissions.status.failed.no_profile"], noProfile.StatusMessage);
    }

    [Fact]
    public async Task SiteList_GivesTheTenantsSiteCollections()
    {
        var sites = await new SiteListService(new SessionManager()).GetSitesAsync(StandIn.Profile, null, CancellationToken.None);

        Assert.Contains(new SiteInfo(Hr, "HR"), sites);
        Assert.Contains(new SiteInfo("https://contoso.sharepoint.com/sites/finance", "Finance"), sites);
        // Only site collections are listed, so the HR Team subsite is left out.
        Assert.DoesNotContain(sites, s => s.Title == "HR Team");
    }
}
