/*
 * Scans one site for duplicate files or duplicate folders and shows each duplicate group as flat
 * grid rows. RunOperationAsync, an override of FeatureViewModelBase, reads the bound options. It
 * calls a DuplicatesService built from the injected file and folder services, and expands every
 * returned group into DuplicateRow items, one per instance. A profile must first arrive through
 * OnTenantSwitched or SetCurrentProfile, or the run stops with a status message. ExportHtmlAsync
 * turns the rows in Results into an HTML report in the temp folder and raises ReportReady with its
 * path.
 */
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

/// <summary>Flat data row for the duplicates DataGrid.</summary>
public class DuplicateRow
{
    /// <summary>
    /// The group's name, repeated on every row of that group so the grid can group or sort by it.
    /// </summary>
    public string GroupName    { get; set; } = string.Empty;
    public string Name         { get; set; } = string.Empty;
    public string Path         { get; set; } = string.Empty;
    public string Library      { get; set; } = string.Empty;
    /// <summary>Raw byte count; <c>null</c> for folder rows.</summary>
    public long?    SizeBytes  { get; set; }
    /// <summary>
    /// Created and Modified are null when the scan reported DateTime.MinValue.
    /// </summary>
    public DateTime? Created   { get; set; }
    public DateTime? Modified  { get; set; }
    /// <summary>
    /// Copied from SubFolderCount and DirectFileCount; ExportHtmlAsync uses FolderCount.HasValue to
    /// tell folder rows from file rows.
    /// </summary>
    public int?     FolderCount { get; set; }
    public int?     FileCount  { get; set; }
    /// <summary>
    /// The number of instances in the group, so it is the same on every row of one group.
    /// </summary>
    public int      GroupSize  { get; set; }
}

/// <summary>
/// ViewModel for the Duplicates tab.
/// Handles both file-duplicate and folder-duplicate scan modes with optional criteria.
/// </summary>
public partial class DuplicatesViewModel : FeatureViewModelBase
{
    private readonly IDuplicatesService    _service;
    private readonly IExportService        _export;
    private readonly ILocalizationService  _loc;

    /// <summary>
    /// SiteUrl is the single site passed to the scan; an empty or blank value stops the run.
    /// </summary>
    [ObservableProperty] private string _siteUrl    = string.Empty;
    [ObservableProperty] private bool   _modeFiles;
    /// <summary>
    /// The scan mode is chosen from ModeFolders alone; when it is false, a file scan runs.
    /// </summary>
    [ObservableProperty] private bool   _modeFolders;
    [ObservableProperty] private bool   _matchSize;
    [ObservableProperty] private bool   _matchCreated;
    [ObservableProperty] private bool   _matchModified;
    [ObservableProperty] private bool   _matchSubfolders;
    [ObservableProperty] private bool   _matchFileCount;
    [ObservableProperty] private bool   _includeSubsites;
    /// <summary>
    /// Starts as the localized "all libraries" label, which RunOperationAsync maps to "All".
    /// </summary>
    [ObservableProperty] private string _library = string.Empty;

    public ObservableCollection<DuplicateRow> Results { get; } = [];
    public IAsyncRelayCommand ExportHtmlCommand { get; }
    /// <summary>Current tenant profile. Internal — used for reporting only.</summary>
    public TenantProfile? CurrentProfile { get; private set; }

    public DuplicatesViewModel(
        IFileDuplicatesService   fileService,
        IFolderDuplicatesService folderService,
        IExportService           export,
        ILocalizationService     loc)
        : base(ModuleId.Duplicates, loc)
    {
        // The combined service is built here from the two injected services, not injected itself.
        _service        = new DuplicatesService(fileService, folderService);
        _export         = export;
        _loc            = loc;
        ModeFiles       = true;
        // The default must be the same localized text RunOperationAsync compares against.
        Library         = loc["duplicates.library.all"];
        ExportHtmlCommand = new AsyncRelayCommand(ExportHtmlAsync);
    }

    protected override async Task RunOperationAsync(CancellationToken ct, IProgress<OperationProgress> progress)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(SiteUrl))
            {
                StatusMessage = _loc["tab.duplicates.status.failed.no_site"];
                return;
            }
            if (CurrentProfile == null)
            {
                StatusMessage = _loc["tab.duplicates.status.failed.no_profile"];
                return;
            }

            // Because only ModeFolders is read, a run with both mode flags off still does a file
            // scan.
            var scanMode  = ModeFolders
                ? DuplicatesScanMode.FolderDuplicates
                : DuplicatesScanMode.FileDuplicates;
            // The localized "all" label or blank text is sent as "All"; any other text is sent as
            // typed. A library whose name matches the label therefore also means all.
            var libParam  = Library == _loc["duplicates.library.all"] || string.IsNullOrWhiteSpace(Library)
                ? "All" : Library;

            var result = await _service.ScanAsync(
                CurrentProfile, SiteUrl, scanMode,
                MatchSize, MatchCreated, MatchModified, MatchSubfolders, MatchFileCount,
                libParam, IncludeSubsites, ct, progress);

            // A cancelled scan discards whatever came back and keeps the previous Results.
            if (ct.IsCancellationRequested) { StatusMessage = _loc["status.cancelled"]; return; }
            if (result.IsFailure) { StatusMessage = $"Failed: {result.Error}"; return; }

            // Results is cleared before the hint check below, so the hint case leaves the grid
            // empty.
            Results.Clear();
            // Flattening example: two groups of 3 and 2 instances give 5 rows, with GroupSize
            // 3,3,3,2,2. A size of 0 becomes null, so zero-byte files show no size.
            var flatRows = result.Value!
                .SelectMany(g => g.Instances.Select(item => new DuplicateRow
                {
                    GroupName   = g.Name,
                    Name        = item.FileName,
                    Path        = item.FileUrl,
                    Library     = item.LibraryName,
                    SizeBytes   = item.FileSizeBytes == 0 ? null : item.FileSizeBytes,
                    Created     = item.Created  == DateTime.MinValue ? null : item.Created,
                    Modified    = item.Modified == DateTime.MinValue ? null : item.Modified,
                    FolderCount = item.SubFolderCount,
                    FileCount   = item.DirectFileCount,
                    GroupSize   = g.Instances.Count,
                }))
                .ToList();

            // If folder comparisons produced zero groups AND every match-criteria checkbox is off,
            // surface a hint so the user doesn't conclude "tool is broken".
            if (ModeFolders && flatRows.Count == 0 &&
                !MatchSize && !MatchCreated && !MatchModified && !MatchSubfolders && !MatchFileCount)
            {
                // Only shown for an empty folder scan with every criterion off; Results is already
                // empty at this point.
                StatusMessage = _loc["tab.duplicates.status.warning.folders_no_criteria"];
                return;
            }

            foreach (var r in flatRows) Results.Add(r);
            // The count is of groups, not rows.
            StatusMessage = $"{result.Value!.Count} {_loc["tab.duplicates.col.group"]} group(s)";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any other exception than cancellation, which the base reports, ends up only in the
            // status text.
            StatusMessage = $"Failed: {ex.Message}";
        }
    }

    protected override void OnTenantSwitched(TenantProfile profile)
    {
        // The previous tenant's rows are dropped so they are never shown under the new profile.
        CurrentProfile = profile;
        // The site URL is typed by the user, so switching profiles keeps it.
        Results.Clear();
    }

    /// <summary>
    /// Unlike OnTenantSwitched, this sets the profile without clearing Results.
    /// </summary>
    internal void SetCurrentProfile(TenantProfile profile) => CurrentProfile = profile;

    // ------------------------------------------------------------------ //
    //  Report export
    // ------------------------------------------------------------------ //

    private async Task ExportHtmlAsync()
    {
        // With no rows, the method returns before building a report.
        if (Results.Count == 0) { StatusMessage = _loc["tab.quarantine.export.empty"]; return; }

        var dupRows = Results.Select(r =>
        {
            // Folder rows give text such as "3 folder(s) · 12 file(s)"; file rows give the
            // formatted SizeBytes, which may be null.
            var extra = r.FolderCount.HasValue
                ? $"{r.FolderCount} folder(s) · {r.FileCount} file(s)"
                : ReportBuilder.FormatSize(r.SizeBytes);
            return (r.GroupName, r.Name, r.Path, extra);
        }).ToList();

        // Missing profile values fall back to empty strings, so export works even without a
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
            Operation: ReportOperation.DuplicatesScan,
            ScannedUrl: SiteUrl);

        var html = ReportBuilder.BuildDuplicatesHtml(options, dupRows);
        // The name has second resolution, so two exports within the same second write to the same
        // file, and the second overwrites the first.
        var path = Path.Combine(Path.GetTempPath(), $"dup-report-{DateTime.Now:yyyyMMdd-HHmmss}.html");
        // No try here, so build or write errors are not turned into a status message by this
        // method.
        await File.WriteAllTextAsync(path, html);
        StatusMessage = $"Report saved: {path}";
        // Raised only after the file has been written.
        ReportReady?.Invoke(path);
    }
}
