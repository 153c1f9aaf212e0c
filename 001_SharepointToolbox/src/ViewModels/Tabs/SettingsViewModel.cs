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

    public async Task LoadAsync()
    {
        var settings = new SettingsService();
        var s = await settings.GetSettingsAsync();
        // An unset data folder is shown as the app base directory, the same fallback
        // ProfileService uses.
        DataFolder = s.DataFolder ?? AppContext.BaseDirectory;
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
