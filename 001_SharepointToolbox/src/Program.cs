using System.Globalization;
using System.IO;
using SharepointToolbox;
using SharepointToolbox.Infrastructure.Persistence;
using SharepointToolbox.Localization;
using SharepointToolbox.Services;
using SharepointToolbox.Services.Auth;
using SharepointToolbox.Services.Export;
using SharepointToolbox.ViewModels;
using SharepointToolbox.ViewModels.Tabs;

namespace SPBackup;

public static class Program
{
    /// <summary>
    /// The program's start: it builds the view models over the real services, then runs the
    /// window on an STA thread, as WPF requires, and returns the window's exit code.
    /// </summary>
    public static int Main(string[] args)
    {
        var exitCode = 0;
        var ui = new Thread(() =>
        {
            var main = ComposeAsync(new SettingsService()).GetAwaiter().GetResult();
            exitCode = new App(main).Run();
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        ui.Join();
        return exitCode;
    }

    /// <summary>
    /// Applies the saved settings (language, sign-in choice) and keeps the profiles in the data
    /// folder; every tab shares one session per tenant.
    /// </summary>
    internal static async Task<MainViewModel> ComposeAsync(SettingsService settingsService)
    {
        var settings = await settingsService.LoadAsync();
        AppSettingsService.Settings = settings;
        LocalizationService.Settings = settingsService;
        if (settings.Lang.Length > 0)
            TranslationSource.Instance.CurrentCulture = new CultureInfo(settings.Lang);

        var sessions = new SessionManager();
        var loc = new LocalizationService();
        var export = new CsvExportService();
        var enumeration = new SiteEnumerationService(sessions);
        var profiles = new ProfileService(new ProfileRepository(Path.Combine(DataFolderResolver.Resolve(settings.DataFolder), "profiles.json")), sessions);
        var main = new MainViewModel(
            new ProfileManagementViewModel(profiles),
            new PermissionsViewModel(new PermissionsService(sessions), enumeration, export, loc),
            new StorageViewModel(new StorageService(sessions), new StorageCsvExportService(), new StorageHtmlExportService()),
            new SearchViewModel(new SearchService(sessions), enumeration, export, loc),
            new DuplicatesViewModel(new FileDuplicatesService(sessions), new FolderDuplicatesService(sessions), export, loc),
            new SettingsViewModel(),
            new SiteListService(sessions));
        await main.Profiles.LoadAsync();
        await main.Settings.LoadAsync();
        return main;
    }
}
