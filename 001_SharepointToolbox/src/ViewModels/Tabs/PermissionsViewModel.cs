using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Core.Events;
using SharepointToolbox.Localization;
using SharepointToolbox.Services;
using SharepointToolbox.ViewModels.Tabs;

namespace SharepointToolbox.ViewModels.Tabs;

/// <summary>
/// ViewModel for the Permissions tab.
/// Bound to PermissionsView. Converts Result&lt;T&gt; from the service to ObservableCollection for the DataGrid.
/// </summary>
public partial class PermissionsViewModel : FeatureViewModelBase
{
    private readonly IPermissionsService _permissionsService;
    private readonly ISiteEnumerationService _enumerationService;
    private readonly IExportService _export;

    internal TenantProfile? _currentProfile;

    [ObservableProperty] private string _siteUrl = string.Empty;
    [ObservableProperty] private bool _includeInherited;
    [ObservableProperty] private bool _scanFolders;
    [ObservableProperty] private bool _includeSubsites;
    [ObservableProperty] private int _folderDepth;
    /// <summary>
    /// This is a settable property, but the code here only ever clears and refills the same
    /// collection instance.
    /// </summary>
    [ObservableProperty] private ObservableCollection<PermissionEntry> _results = [];

    public bool IsMaxDepth
    {
        // -1 stands for unlimited folder depth. Turning IsMaxDepth off resets the depth to 0, not
        // to the value it had before.
        get => FolderDepth == -1;
        // FolderDepth raises its own change event, but IsMaxDepth is computed, so it has to be
        // raised here by hand.
        set { FolderDepth = value ? -1 : 0; OnPropertyChanged(); }
    }

    /// <summary>Export current results to CSV (8-column schema incl. Group Name / Group Type).</summary>
    public IAsyncRelayCommand ExportCsvCommand { get; }
    /// <summary>Export current results to HTML report (8-section format).</summary>
    public IAsyncRelayCommand ExportHtmlCommand { get; }

    /// <summary>Sites the user has multi-selected from the picker.</summary>
    public ObservableCollection<SiteInfo> SelectedSites { get; } = [];

    /// <summary>Command that opens the site picker dialog (only available in subsite mode).</summary>
    public RelayCommand OpenSitePickerCommand { get; }

    /// <summary>Code-behind injects a Func that constructs + shows the SitePickerWindow.</summary>
    public Func<System.Windows.Window>? OpenSitePickerDialog { get; set; }

    /// <summary>Current tenant profile. Internal -- used for export/report building only.</summary>
    public TenantProfile? CurrentProfile => _currentProfile;

    /// <summary>
    /// Empty when nothing is picked, so the label takes no space in the view.
    /// </summary>
    public string SitesSelectedLabel => SelectedSites.Count == 0
        ? ""
        : Loc.FormatString("permissions.sites_selected", SelectedSites.Count.ToString());

    public PermissionsViewModel(
        IPermissionsService permissionsService,
        ISiteEnumerationService enumerationService,
        IExportService export,
        ILocalizationService loc)
        : base(ModuleId.Permissions, loc)
    {
        _permissionsService = permissionsService;
        _enumerationService = enumerationService;
        _export = export;
        ExportCsvCommand  = new AsyncRelayCommand(ExportCsvAsync);
        ExportHtmlCommand = new AsyncRelayCommand(ExportHtmlAsync);
        // The picker is only available while IncludeSubsites is true.
        OpenSitePickerCommand = new RelayCommand(
            () => OpenSitePickerDialog?.Invoke(),
            () => IncludeSubsites);
        // The label depends on the collection's count, so every collection change has to raise it
        // again.
        SelectedSites.CollectionChanged += (_, _) => OnPropertyChanged(nameof(SitesSelectedLabel));
    }

    partial void OnIncludeSubsitesChanged(bool value) => OpenSitePickerCommand.NotifyCanExecuteChanged();

    protected override async Task RunOperationAsync(CancellationToken ct, IProgress<OperationProgress> progress)
    {
        // Both checks run before the try, so they set the status without reaching the exception
        // handler.
        if (string.IsNullOrWhiteSpace(SiteUrl))
        {
            StatusMessage = Loc["tab.permissions.status.failed.no_site"];
            return;
        }

        if (CurrentProfile == null)
        {
            StatusMessage = Loc["tab.permissions.status.failed.no_profile"];
            return;
        }

        try
        {
            // 1. Determine which sites to scan
            List<SiteInfo> sitesToScan;
            // Picked sites are used only when subsite mode is on. If the mode is off, a leftover
            // selection is ignored and the site is enumerated again.
            if (IncludeSubsites && SelectedSites.Count > 0)
            {
                // User pre-selected sites via the picker -- no re-enumerate.
                sitesToScan = SelectedSites.ToList();
            }
            else
            {
                // Main-site-only OR no pre-selection: enumerate on scan (legacy fallback).
                progress.Report(new OperationProgress(0, 0, Loc["status.enumerating_sites"]));
                // Enumeration runs even in main-site-only mode, because that is where the MainSite
                // SiteInfo comes from.
                var enumResult = await _enumerationService.GetSubsitesAsync(CurrentProfile, SiteUrl, ct);
                if (enumResult.IsFailure)
                {
                    StatusMessage = Loc.FormatString("status.failed", enumResult.Error);
                    return;
                }
                // The main site always comes first, followed by its subsites in the order they
                // were returned. For example, 3 subsites give 4 scans.
                sitesToScan = IncludeSubsites
                    ? [enumResult.Value!.MainSite, .. enumResult.Value.Subsites]
                    : [enumResult.Value!.MainSite];
            }

            var siteCount = sitesToScan.Count;
            var allEntries = new List<PermissionEntry>();
            var failures = new List<string>();

            // 2. Scan each site
            for (int idx = 0; idx < siteCount; idx++)
            {
                // Returns without setting a status; the check after the loop only runs when
                // cancellation comes after the last site.
                if (ct.IsCancellationRequested) return;

                var siteInfo = sitesToScan[idx];
                // Wraps progress so each message gets a site prefix, e.g. "[2/4] Team A -- ...".
                // The site number is copied, since the lambda may run after idx has moved on.
                var siteNumber = idx + 1;
                var siteProgress = new Progress<OperationProgress>(p =>
                    progress.Report(p with { Message =
                        $"[{siteNumber}/{siteCount}] {siteInfo.Title} -- {(p.Message ?? Loc["status.processing"])}" }));

                Result<IReadOnlyList<PermissionEntry>> scanResult;
                if (ScanFolders)
                    scanResult = await _permissionsService.ScanFolderPermissionsAsync(
                        CurrentProfile, siteInfo.Url, FolderDepth, IncludeInherited, ct, siteProgress);
                else
                    scanResult = await _permissionsService.ScanSitePermissionsAsync(
                        CurrentProfile, siteInfo.Url, IncludeInherited, ct, siteProgress);

                // A failed site scan is skipped; the entries of the other sites are shown, and the
                // status names the sites that failed.
                if (scanResult.IsSuccess)
                    allEntries.AddRange(scanResult.Value!);
                else
                    failures.Add($"{siteInfo.Title}: {scanResult.Error}");
            }

            if (ct.IsCancellationRequested)
            {
                StatusMessage = Loc["status.cancelled"];
                return;
            }

            // 3. Populate the observable collection
            Results.Clear();
            foreach (var entry in allEntries)
                Results.Add(entry);

            StatusMessage = failures.Count == 0
                ? Loc.FormatString("status.completed.results", Results.Count.ToString())
                : Loc.FormatString("status.failed", string.Join("; ", failures));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            StatusMessage = Loc.FormatString("status.failed", ex.Message);
        }
    }

    // ------------------------------------------------------------------ //
    //  Tenant switching
    // ------------------------------------------------------------------ //

    /// <summary>Reacts to tenant switch via the base class event mechanism. Resets session-only state.</summary>
    protected override void OnTenantSwitched(TenantProfile profile)
    {
        _currentProfile = profile;

        // SiteUrl is a text box with no resolver — preserved across profile switches.
        Results.Clear();
        SelectedSites.Clear();
    }

    // ------------------------------------------------------------------ //
    //  Helpers
    // ------------------------------------------------------------------ //

    /// <summary>Sets the current profile directly. Internal — used for tenant switch and tests.</summary>
    internal void SetCurrentProfile(TenantProfile profile) => _currentProfile = profile;

    internal Task TestRunOperationAsync(CancellationToken ct, IProgress<OperationProgress> progress)
        => RunOperationAsync(ct, progress);

    // ------------------------------------------------------------------ //
    //  Export
    // ------------------------------------------------------------------ //

    private async Task ExportCsvAsync()
    {
        if (Results.Count == 0) { StatusMessage = Loc["tab.quarantine.export.empty"]; return; }

        var path = Path.Combine(
            Path.GetTempPath(),
            $"permissions-{DateTime.Now:yyyyMMdd-HHmmss}.csv");

        // Eight values per row, matching the eight headers below in order; null group fields
        // become empty cells.
        var data = Results.Select(e => new[]
        {
            e.Url,
            e.ObjectType,
            e.Title,
            e.UserLogins,
            e.GroupName ?? "",
            e.GroupType ?? "",
            e.PermissionLevels,
            e.GrantedThrough
        });

        // Wrap export in its own try to surface write/lock failures distinctly from scan failures.
        try
        {
            var result = await _export.ExportCsvAsync(data, path,
                ["Object URL", "Type", "Title", "Login/Name",
                 "Group Name","Group Type","Permission Levels","Granted Through"]);
            StatusMessage = result.IsSuccess
                ? $"{Loc["export.csv.done"]} {path}"
                : $"{Loc["export.csv.failed"]} {result.Error}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"{Loc["export.csv.failed"]} {ex.Message}";
        }
    }

    private async Task ExportHtmlAsync()
    {
        if (Results.Count == 0) { StatusMessage = Loc["tab.quarantine.export.empty"]; return; }
        // Unlike the other tabs, a missing profile blocks the HTML report, because the report
        // reads profile fields directly.
        if (CurrentProfile == null) { StatusMessage = Loc["tab.permissions.status.failed.no_profile"]; return; }

        var options = new ReportOptions(
            OutputPath: string.Empty, // not used by BuildPermissionsHtml
            TenantUrl: CurrentProfile.TenantUrl,
            ProfileName: CurrentProfile.Name,
            AdminEmail: CurrentProfile.Username,
            OperatorName: Environment.UserName,
            EntraAppName: string.Empty,
            EntraAppId: CurrentProfile.ClientId,
            AuthMethod: string.Empty,
            CertificateThumbprint: string.Empty,
            CertificateExpiry: null,
            ExecutedAt: DateTimeOffset.Now,
            Operation: ReportOperation.PermissionsScan,
            ScannedUrl: SiteUrl);

        // Entries are wrapped in one scan result, because BuildPermissionsHtml takes a list of
        // scans.
        var scanResult = new PermissionsScanResult
        {
            Entries = Results.Select(e => new ReportEntry(
                e.Url,
                e.ObjectType,
                e.Title,
                e.UserLogins,
                e.GroupName,
                e.GroupType,
                e.PermissionLevels ?? string.Empty,
                e.GrantedThrough ?? string.Empty)).ToList()
        };

        // Builder or write/report-event may fail; surface message distinct from scan failures.
        try
        {
            var html = ReportBuilder.BuildPermissionsHtml(options, [scanResult]);
            var path = Path.Combine(
                Path.GetTempPath(),
                $"permissions-report-{DateTime.Now:yyyyMMdd-HHmmss}.html");

            await File.WriteAllTextAsync(path, html);
            StatusMessage = $"{Loc["export.report.done"]} {path}";
            ReportReady?.Invoke(path);
        }
        catch (Exception ex)
        {
            StatusMessage = $"{Loc["export.report.failed"]} {ex.Message}";
        }
    }
}
