/*
 * Runs the search tab with its real service over the HR site files and its subsite, with one
 * criterion at a time. It also checks that an invalid regex is refused before any sign-in, that a
 * profile without an app id fails at sign-in, and that CSV and HTML exports hold the results.
 * SearchAsync builds the view model, applies the test's settings and runs the search.
 */
using System.IO;
using SharepointToolbox.Localization;
using SharepointToolbox.Services;
using SharepointToolbox.Services.Auth;
using SharepointToolbox.Services.Export;
using SharepointToolbox.ViewModels.Tabs;
using Xunit;

namespace SharepointToolbox.Tests.ViewModels;

/// <summary>
/// The search tab through the real service, over the files of the HR site and its subsite in the
/// tenant file.
/// </summary>
public class SearchJobsTests
{
    private static async Task<SearchViewModel> SearchAsync(Action<SearchViewModel> set, SessionManager? sessions = null)
    {
        // A caller may pass its own SessionManager so that it can check the sign-in state
        // afterward.
        sessions ??= new SessionManager();
        var vm = new SearchViewModel(new SearchService(sessions), new SiteEnumerationService(sessions), new CsvExportService(), new LocalizationService())
        {
            SiteUrl = "https://contoso.sharepoint.com/sites/hr"
        };
        vm.SetCurrentProfile(StandIn.Profile);
        set(vm);
        await vm.RunCommand.ExecuteAsync(null);
        return vm;
    }

    /// <summary>
    /// The extensions list is split on commas, and a leading dot or upper case still matches; the
    /// malformed b@d entry does not stop the search. The regex matches report files despite its
    /// upper-case pattern, and the ModifiedBy value holds two names separated by a bar.
    /// </summary>
    [Theory]
    [InlineData(nameof(SearchViewModel.Extensions), "docx, .PDF, b@d", "Shared Documents/report.docx|Shared Documents/Plans/2024/report.docx|Archive/2024/report.docx|team/Team Docs/plan.pdf")]
    [InlineData(nameof(SearchViewModel.CreatedAfter), "2024-03-01", "Shared Documents/Plans/budget.xlsx|Shared Documents/Plans/2024/report.docx|team/Team Docs/plan.pdf")]
    [InlineData(nameof(SearchViewModel.ModifiedBefore), "2024-02-01", "Shared Documents/report.docx|Archive/2024/report.docx")]
    [InlineData(nameof(SearchViewModel.CreatedBy), "Bob", "Shared Documents/Plans/budget.xlsx|Archive/2024/report.docx")]
    [InlineData(nameof(SearchViewModel.ModifiedBy), "Bob | Carol", "Shared Documents/report.docx|Shared Documents/Plans/budget.xlsx|Archive/2024/report.docx")]
    [InlineData(nameof(SearchViewModel.Library), "Archive", "Archive/2024/report.docx|Archive/notes.txt")]
    [InlineData(nameof(SearchViewModel.Regex), "^REP", "Shared Documents/report.docx|Shared Documents/Plans/2024/report.docx|Archive/2024/report.docx")]
    public async Task Search_ByEachCriterion(string property, string value, string expected)
    {
        var vm = await SearchAsync(vm =>
        {
            // A date criterion needs both its Use flag and a value; the other criteria are plain
            // string properties set by reflection.
            if (property == nameof(vm.CreatedAfter))
                (vm.UseCreatedAfter, vm.CreatedAfter) = (true, DateTime.Parse(value));
            else if (property == nameof(vm.ModifiedBefore))
                (vm.UseModifiedBefore, vm.ModifiedBefore) = (true, DateTime.Parse(value));
            else
                typeof(SearchViewModel).GetProperty(property)!.SetValue(vm, value);
        });

        // Results are compared as paths relative to /sites/hr/, in the order given.
        Assert.Equal(expected.Split('|'), vm.Results.Select(r => r.ServerRelativeUrl!["/sites/hr/".Length..]));
    }

    [Fact]
    public async Task Search_InvalidRegex_StopsBeforeAnyRequest_AndAFailedSearchSaysSo()
    {
        var sessions = new SessionManager();

        var vm = await SearchAsync(vm => vm.Regex = "(", sessions);

        Assert.StartsWith("Invalid regex:", vm.StatusMessage);
        // No session exists for the tenant, so the pattern was rejected before any sign-in.
        Assert.False(sessions.IsAuthenticated(StandIn.Profile.TenantUrl));

        // A profile with no app id is refused at sign-in.
        Assert.StartsWith("Failed:", (await SearchAsync(vm => vm.SetCurrentProfile(StandIn.Profile with { ClientId = "" }))).StatusMessage);
    }

    [Fact]
    public async Task Export_CsvAndHtml_HoldTheResults()
    {
        var vm = await SearchAsync(vm => vm.Library = "Archive");
        string? report = null;
        vm.ReportReady = path => report = path;

        await vm.ExportCsvCommand.ExecuteAsync(null);
        // The CSV path follows a fixed English prefix in the status.
        var csv = File.ReadAllLines(vm.StatusMessage["Results exported to: ".Length..]);
        await vm.ExportHtmlCommand.ExecuteAsync(null);

        // The Name column drops the extension, and dates are written as year-month-day.
        Assert.Equal([
            "URL,Name,Size (bytes),Created,Modified",
            "https://contoso.sharepoint.com/sites/hr/Archive/2024/report.docx,report,1000,2023-06-01,2023-06-02",
            "https://contoso.sharepoint.com/sites/hr/Archive/notes.txt,notes,300,2024-02-15,2024-02-15"], csv);
        Assert.Contains("<td>notes</td><td>https://contoso.sharepoint.com/sites/hr/Archive/notes.txt</td><td>txt</td><td>Archive</td><td>300 B</td>",
            File.ReadAllText(report!));
    }
}
