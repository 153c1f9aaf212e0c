using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Localization;
using SharepointToolbox.Services;
using SharepointToolbox.Services.Export;

namespace SharepointToolbox.ViewModels.Tabs;

public partial class StorageViewModel : FeatureViewModelBase
{
    private readonly IStorageService _storageService;
    private readonly ICsvExportService _csvExportService;
    private readonly IHtmlExportService _htmlExportService;
    /// <summary>
    /// Set through OnTenantSwitched or SetCurrentProfile; it must be non-null before a scan runs.
    /// </summary>
    private TenantProfile? _currentProfile;
    private bool _isMaxDepth;

    // ---- Observable properties ----
    [ObservableProperty] private string _siteUrl = string.Empty;
    [ObservableProperty] private bool _perLibrary;
    [ObservableProperty] private bool _includeSubsites;
    [ObservableProperty] private int _folderDepth;

    /// <summary>
    /// Raises change notification through SetProperty.
    /// </summary>
    public bool IsMaxDepth
    {
        get => _isMaxDepth;
        set => SetProperty(ref _isMaxDepth, value);
    }

    public ObservableCollection<StorageNode> Results { get; } = [];

    // ---- Public commands (not Observable) ----
    public IAsyncRelayCommand ExportCsvCommand { get; }
    public IAsyncRelayCommand ExportHtmlCommand { get; }

    // ---- Profile propagation ----
    public TenantProfile? CurrentProfile => _currentProfile;

    public StorageViewModel(
        IStorageService storageService,
        ICsvExportService csvExportService,
        IHtmlExportService htmlExportService)
    {
        _storageService   = storageService;
        _csvExportService = csvExportService;
        _htmlExportService = htmlExportService;

        ExportCsvCommand  = new AsyncRelayCommand(ExportCsvAsync);
        ExportHtmlCommand = new AsyncRelayCommand(ExportHtmlAsync);
    }

    // ---- RunOperationAsync override ----
    protected override async Task RunOperationAsync(CancellationToken ct, IProgress<OperationProgress> progress)
    {
        // Inputs are captured before the await, so edits made during a scan do not affect this
        // run.
        var site = SiteUrl;
        var profile = CurrentProfile!;
        var perLibrary = PerLibrary;
        var subsites = IncludeSubsites;
        // The storage service reads a depth of 0 as unlimited.
        var depth = IsMaxDepth ? 0 : FolderDepth;

        var root = await _storageService.ScanStorageAsync(
            profile, site,
            perLibrary, subsites, depth, progress, ct);

        // Results is cleared only after the scan returns, so a failed or cancelled scan keeps the
        // previous results. Only the root's children are shown.
        Results.Clear();
        foreach (var child in root.Children)
            Results.Add(child);
    }

    protected override void OnTenantSwitched(TenantProfile? profile)
    {
        _currentProfile = profile;
    }

    internal void SetCurrentProfile(TenantProfile profile)
    {
        _currentProfile = profile;
    }

    /// <summary>
    /// Lets tests call the protected operation directly.
    /// </summary>
    internal Task TestRunOperationAsync(CancellationToken ct, IProgress<OperationProgress> progress)
        => RunOperationAsync(ct, progress);

    private async Task ExportCsvAsync()
    {
        if (Results.Count == 0) { StatusMessage = Loc["tab.quarantine.export.empty"]; return; }

        var path = Path.Combine(Path.GetTempPath(), $"storage-{DateTime.Now:yyyyMMdd-HHmmss}.csv");
        try
        {
            await _csvExportService.ExportAsync(Results, path);
            StatusMessage = $"{Loc["export.csv.done"]} {path}";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = $"{Loc["export.csv.failed"]} {ex.Message}";
        }
    }

    /// <summary>
    /// The report covers the sites shown, under the scanned site's URL.
    /// </summary>
    private Task ExportHtmlAsync()
    {
        if (Results.Count == 0) { StatusMessage = Loc["tab.quarantine.export.empty"]; return Task.CompletedTask; }

        var path = Path.Combine(Path.GetTempPath(), $"storage-report-{DateTime.Now:yyyyMMdd-HHmmss}.html");
        try
        {
            _htmlExportService.ExportAsync(new StorageNode { Name = SiteUrl, Children = [.. Results] }, path);
            StatusMessage = $"{Loc["export.report.done"]} {path}";
            ReportReady?.Invoke(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = $"{Loc["export.report.failed"]} {ex.Message}";
        }
        return Task.CompletedTask;
    }
}
