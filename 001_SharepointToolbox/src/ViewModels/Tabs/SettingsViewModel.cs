using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Localization;
using SharepointToolbox.Services;

namespace SharepointToolbox.ViewModels.Tabs;

public class SettingsViewModel : FeatureViewModelBase
{
    /// <summary>
    /// The getter reads LocalizationService, so it reflects the active language, not a stored
    /// field. The setter queues the change through TrackLocal with a localized message.
    /// </summary>
    public string SelectedLanguage
    {
        get => LocalizationService.CurrentLanguage;
        set => TrackLocal(async () =>
        {
            await LocalizationService.SetLanguageAsync(value);
        }, string.Format(LocalizationService.SettingsLanguageChanged, value));
    }

    public string DataFolder { get; set; } = "";

    public RelayCommand BrowseFolderCommand { get; }

    public SettingsViewModel()
    {
        BrowseFolderCommand = new RelayCommand(BrowseFolder);
    }

    /// <summary>
    /// The chosen folder is shown at once and saved through TrackLocal.
    /// </summary>
    private void BrowseFolder()
    {
        var dialog = new OpenFolderDialog { InitialDirectory = DataFolder };
        if (dialog.ShowDialog() != true)
            return;
        DataFolder = dialog.FolderName;
        TrackLocal(() => new SettingsService().SetDataFolderAsync(DataFolder),
            Loc.FormatString("settings.datafolder.changed", DataFolder), nameof(DataFolder));
    }

    public async Task LoadAsync()
    {
        var settingsService = new SettingsService();
        var settings = await settingsService.GetSettingsAsync();
        // An unset data folder is shown as the folder it resolves to.
        DataFolder = DataFolderResolver.Resolve(settings.DataFolder);
    }

    /// <summary>
    /// Settings have no scan, so this completes at once.
    /// </summary>
    protected override Task RunOperationAsync(CancellationToken ct, IProgress<OperationProgress> progress)
    {
        // No background operation needed for settings
        return Task.CompletedTask;
    }
}
