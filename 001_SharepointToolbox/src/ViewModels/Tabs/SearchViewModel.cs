/*
 * Runs a file search on one site. It turns the tab's filter fields into KQL fragments through
 * SearchKqlBuilder, adds an optional case-insensitive regex, and sends everything as one
 * SearchCriteria to ISearchService. Results is replaced only when the search succeeds and was not
 * cancelled. In every other case the previous rows stay and the status explains why. The two
 * export commands write the current Results to timestamped CSV or HTML files in the temp folder;
 * the HTML path also raises ReportReady. A profile must be set through OnTenantSwitched or
 * SetCurrentProfile before a run.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Core.Events;
using SharepointToolbox.Localization;
using SharepointToolbox.Services;
using SharepointToolbox.ViewModels.Tabs;

namespace SharepointToolbox.ViewModels.Tabs;

/// <summary>
/// ViewModel for the File Search tab.
/// Bound to SearchView. Constructs AND-joined KQL from user inputs and dispatches to ISearchService.
/// </summary>
public partial class SearchViewModel : FeatureViewModelBase
{
    private readonly ISearchService _searchService;
    private readonly ISiteEnumerationService _enumerationService;
    private readonly IExportService _export;

    [ObservableProperty] private string _siteUrl = string.Empty;
    /// <summary>
    /// A comma-separated list of extensions, cleaned and deduplicated in RunOperationAsync.
    /// </summary>
    [ObservableProperty] private string _extensions = string.Empty;
    /// <summary>
    /// A pattern compiled case-insensitively before the search; blank means no regex.
    /// </summary>
    [ObservableProperty] private string _regex = string.Empty;
    [ObservableProperty] private bool _useCreatedAfter;
    /// <summary>
    /// The date defaults are taken from UTC at construction and used only while their Use* flag is
    /// true.
    /// </summary>
    [ObservableProperty] private DateTime _createdAfter = DateTime.UtcNow.AddDays(-30);
    [ObservableProperty] private bool _useCreatedBefore;
    [ObservableProperty] private DateTime _createdBefore = DateTime.UtcNow;
    [ObservableProperty] private bool _useModifiedAfter;
    [ObservableProperty] private DateTime _modifiedAfter = DateTime.UtcNow.AddDays(-7);
    [ObservableProperty] private bool _useModifiedBefore;
    [ObservableProperty] private DateTime _modifiedBefore = DateTime.UtcNow;
    /// <summary>
    /// CreatedBy and ModifiedBy may hold several names separated by pipes, split by
    /// SplitPipeSeparated.
    /// </summary>
    [ObservableProperty] private string _createdBy = string.Empty;
    [ObservableProperty] private string _modifiedBy = string.Empty;
    [ObservableProperty] private string _library = string.Empty;
    /// <summary>
    /// Passed unchanged into SearchCriteria.MaxResults.
    /// </summary>
    [ObservableProperty] private int _maxResults = 5000;

    public ObservableCollection<SearchResult> Results { get; } = [];

    /// <summary>Export current results to CSV.</summary>
    public IAsyncRelayCommand ExportCsvCommand { get; }
    /// <summary>Export current results to HTML report.</summary>
    public IAsyncRelayCommand ExportHtmlCommand { get; }

    /// <summary>Current tenant profile. Internal — used for reporting only.</summary>
    public TenantProfile? CurrentProfile { get; private set; }

    public SearchViewModel(
        ISearchService searchService,
        ISiteEnumerationService enumerationService,
        IExportService export,
        ILocalizationService loc)
        : base(ModuleId.Search, loc)
    {
        _searchService = searchService;
        _enumerationService = enumerationService;
        _export = export;
        ExportCsvCommand  = new AsyncRelayCommand(ExportCsvAsync);
        ExportHtmlCommand = new AsyncRelayCommand(ExportHtmlAsync);
    }

    protected override async Task RunOperationAsync(CancellationToken ct, IProgress<OperationProgress> progress)
    {
        if (string.IsNullOrWhiteSpace(SiteUrl))
        {
            StatusMessage = Loc["tab.search.status.failed.no_site"];
            return;
        }
        if (CurrentProfile == null)
        {
            StatusMessage = Loc["tab.search.status.failed.no_profile"];
            return;
        }

        // 1. Build KQL clauses (type / dates / authors)
        var extList = (Extensions ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(SearchKqlBuilder.NormalizeExtension)
            .Where(SearchKqlBuilder.IsAllowedExtension)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // extList comes from the comma list above. Entries are trimmed, empty ones dropped, each
        // normalized, kept only if allowed, and values equal when case is ignored are kept once.
        var typeKql       = SearchKqlBuilder.BuildTypeKql(extList);

        // Each date goes into both the KQL and the criteria only when its checkbox is on;
        // otherwise it is null.
        var createdBefore  = UseCreatedBefore  ? CreatedBefore  : (DateTime?)null;
        var createdAfter   = UseCreatedAfter   ? CreatedAfter   : (DateTime?)null;
        var modifiedAfter  = UseModifiedAfter  ? ModifiedAfter  : (DateTime?)null;
        var modifiedBefore = UseModifiedBefore ? ModifiedBefore : (DateTime?)null;
        var datesKql = SearchKqlBuilder.BuildDateOnlyKql(createdBefore, createdAfter, modifiedAfter, modifiedBefore);

        // Blank author fields become null before splitting, so they add no author clause.
        var createdBy  = string.IsNullOrWhiteSpace(CreatedBy)  ? null : CreatedBy.Trim();
        var modifiedBy = string.IsNullOrWhiteSpace(ModifiedBy) ? null : ModifiedBy.Trim();
        var authorsKql = SearchKqlBuilder.BuildAuthorsKql(SearchKqlBuilder.SplitPipeSeparated(createdBy), SearchKqlBuilder.SplitPipeSeparated(modifiedBy));

        // 2. Pre-compile user regex
        Regex? compiledRegex = null;
        // The regex is compiled before the try, so an invalid pattern ends the run before any
        // search starts.
        if (!string.IsNullOrWhiteSpace(Regex))
        {
            // The Regex constructor throws ArgumentException for a malformed pattern, which the
            // catch turns into a status message.
            try { compiledRegex = new Regex(Regex, RegexOptions.IgnoreCase); }
            catch (ArgumentException ex)
            {
                StatusMessage = $"Invalid regex: {ex.Message}";
                return;
            }
        }

        try
        {
            // Results are gathered into a local list, so the bound collection is untouched until
            // the search is known to have succeeded.
            var allResults = new List<SearchResult>();

            // ExtensionsKql is null; the extension filter travels as TypeKql and as the
            // FilterExtensions list.
            var criteria = new SearchCriteria(
                ExtensionsKql: null,
                TypeKql: typeKql,
                DatesKql: datesKql,
                AuthorsKql: authorsKql,
                FilterExtensions: extList,
                Library: Library,
                CreatedAfter: createdAfter,
                CreatedBefore: createdBefore,
                ModifiedAfter: modifiedAfter,
                ModifiedBefore: modifiedBefore,
                CreatedBy: createdBy,
                ModifiedBy: modifiedBy,
                MaxResults: MaxResults);

            var searchResult = await _searchService.SearchAsync(
                CurrentProfile, SiteUrl, criteria, compiledRegex, ct, progress);

            // Values are taken only from a successful result.
            if (searchResult.IsSuccess)
                allResults.AddRange(searchResult.Value!);

            // Cancellation is checked before failure, so a cancelled run shows the cancelled
            // message even if the result also failed.
            if (ct.IsCancellationRequested)
            {
                StatusMessage = "Search cancelled.";
                return;
            }

            // A failed search keeps the earlier results and shows its error.
            if (searchResult.IsFailure) { StatusMessage = $"Failed: {searchResult.Error}"; return; }

            // Replaces the previous rows entirely rather than adding to them.
            Results.Clear();
            foreach (var r in allResults)
                Results.Add(r);

            StatusMessage = $"Search completed. {Results.Count} result(s).";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            StatusMessage = $"Failed: {ex.Message}";
        }
    }

    // ------------------------------------------------------------------ //
    //  Tenant switching
    // ------------------------------------------------------------------ //

    /// <summary>Reacts to tenant switch via the base class event mechanism. Resets session-only state.</summary>
    protected override void OnTenantSwitched(TenantProfile profile)
    {
        // Rows found for the previous tenant are dropped on a switch.
        CurrentProfile = profile;
        // The site URL is typed by the user, so switching profiles keeps it.
        Results.Clear();
    }

    // ------------------------------------------------------------------ //
    //  Helpers
    // ------------------------------------------------------------------ //

    /// <summary>Sets the current profile directly. Internal — used for tenant switch and tests.</summary>
    internal void SetCurrentProfile(TenantProfile profile) => CurrentProfile = profile;

    // ------------------------------------------------------------------ //
    //  Export
    // ------------------------------------------------------------------ //

    private async Task ExportCsvAsync()
    {
        if (Results.Count == 0) { StatusMessage = "No results to export."; return; }

        var path = Path.Combine(
            Path.GetTempPath(),
            $"search-results-{DateTime.Now:yyyyMMdd-HHmmss}.csv");

        // Each row's column order must match the header array passed below. The dates are cut to
        // yyyy-MM-dd, so times are dropped.
        var data = Results.Select(r => new[]
        {
            r.Path,
            r.Title,
            r.SizeBytes.ToString(),
            r.Created.ToString("yyyy-MM-dd"),
            r.LastModified.ToString("yyyy-MM-dd")
        });

        // Wrap export in its own try to surface write/lock failures distinctly from scan failures.
        try
        {
            // These five headers line up with the five values of each row above.
            var result = await _export.ExportCsvAsync(data, path,
                ["URL", "Name", "Size (bytes)", "Created", "Modified"]);
            StatusMessage = result.IsSuccess
                ? $"Results exported to: {path}"
                : $"Export failed: {result.Error}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Export failed: {ex.Message}";
        }
    }

    private async Task ExportHtmlAsync()
    {
        if (Results.Count == 0) { StatusMessage = "No results to export."; return; }

        // Dates equal to DateTime.MinValue become null for the report.
        var searchRows = Results.Select(r => new SearchRow(
            Name: r.Title,
            Url: r.Path,
            Type: r.FileExtension,
            Library: r.LibraryName,
            SizeBytes: r.SizeBytes,
            Created: r.Created == DateTime.MinValue ? null : r.Created,
            Modified: r.LastModified == DateTime.MinValue ? null : r.LastModified)).ToList();

        // Missing profile values fall back to empty strings, so a report can be built without a
        // profile.
        var options = new ReportOptions(
            OutputPath: string.Empty,
            TenantUrl: CurrentProfile?.TenantUrl ?? string.Empty,
            ProfileName: CurrentProfile?.Name ?? string.Empty,
            AdminEmail: CurrentProfile?.Username ?? string.Empty,
            OperatorName: Environment.UserName,
            EntraAppName: string.Empty,
            EntraAppId: CurrentProfile?.ClientId ?? string.Empty,
            AuthMethod: string.Empty,
            CertificateThumbprint: string.Empty,
            CertificateExpiry: null,
            ExecutedAt: DateTimeOffset.Now,
            Operation: ReportOperation.SearchFiles,
            ScannedUrl: SiteUrl);

        // The HTML is built outside the try, so only the write and the event are covered by the
        // catch below.
        var html = ReportBuilder.BuildSearchHtml(options, searchRows);
        var path = Path.Combine(
            Path.GetTempPath(),
            $"search-report-{DateTime.Now:yyyyMMdd-HHmmss}.html");

        // File IO + report-ready event; surface failure as a distinct message.
        try
        {
            await File.WriteAllTextAsync(path, html);
            StatusMessage = $"Report saved: {path}";
            // Raised only after the file write succeeds.
            ReportReady?.Invoke(path);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Report write failed: {ex.Message}";
        }
    }
}
