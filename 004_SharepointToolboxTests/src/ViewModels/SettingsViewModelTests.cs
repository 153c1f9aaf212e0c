/*
 * Checks that choosing a language on the settings view model switches the shared localized strings
 * and saves the choice, and that an unsupported language is refused, reported and logged without
 * saving. Each test points LocalizationService at its own temporary settings folder, and Dispose
 * flushes the log, puts the shared culture back to en-US and deletes that folder.
 */
using System.Globalization;
using System.IO;
using Serilog;
using SharepointToolbox.Helpers;
using SharepointToolbox.Localization;
using SharepointToolbox.Services;
using SharepointToolbox.ViewModels.Tabs;
using Xunit;

namespace SharepointToolbox.Tests.ViewModels;

public class SettingsViewModelTests : IDisposable
{
    private readonly string _tmp = Path.Combine(Path.GetTempPath(), "stb-settings-vm-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// LocalizationService.Settings is static, so each test sets it to its own folder before any
    /// view model is built.
    /// </summary>
    public SettingsViewModelTests() => LocalizationService.Settings = new SettingsService(_tmp);

    public void Dispose()
    {
        Log.CloseAndFlush();
        // TranslationSource.Instance is shared, so the culture is restored to keep later tests on
        // English strings.
        TranslationSource.Instance.CurrentCulture = new CultureInfo("en-US");
        Directory.Delete(_tmp, recursive: true);
    }

    private static async Task SetLanguageAsync(SettingsViewModel vm, string language)
    {
        var changed = new TaskCompletionSource();
        // TrySetResult ignores repeat events, and the await finishes whether the event is raised
        // inside the setter or later.
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.SelectedLanguage)) changed.TrySetResult(); };
        vm.SelectedLanguage = language;
        await changed.Task;
    }

    [Fact]
    public async Task SelectedLanguage_French_SwitchesTabStringsAndIsSaved()
    {
        var vm = new SettingsViewModel();

        await SetLanguageAsync(vm, "fr-FR");

        Assert.Equal("fr-FR", vm.SelectedLanguage);
        Assert.Equal("Annulé.", vm.Loc["status.cancelled"]);
        // A new SettingsService reads the saved file, which shows the choice was written and not
        // just held in memory.
        Assert.Equal("fr-FR", (await new SettingsService(_tmp).LoadAsync()).Lang);
    }

    [Fact]
    public async Task SelectedLanguage_Unsupported_IsRefusedReportedAndLogged()
    {
        // Logs go to a logs folder under the test folder, which the last assertion reads.
        AppLog.Configure(_tmp);
        var vm = new SettingsViewModel();

        await SetLanguageAsync(vm, "xx-XX");
        // Flushed before reading, so the log file holds the refusal message.
        Log.CloseAndFlush();

        Assert.StartsWith("Error: ", vm.StatusMessage);
        // No settings file means the refused language was never saved.
        Assert.False(File.Exists(Path.Combine(_tmp, "settings.json")));
        Assert.Contains("xx-XX", File.ReadAllText(Directory.GetFiles(Path.Combine(_tmp, "logs")).Single()));
    }
}
