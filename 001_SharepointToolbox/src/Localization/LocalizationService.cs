using System.Globalization;
using SharepointToolbox.Services;

namespace SharepointToolbox.Localization;

/// <summary>
/// Reads TranslationSource. The static members serve the services that have no instance at hand.
/// </summary>
public class LocalizationService : ILocalizationService
{
    /// <summary>
    /// Where a language change is saved: the program's settings folder unless set otherwise.
    /// </summary>
    internal static SettingsService Settings { get; set; } = new();

    public string this[string key] => TranslationSource.Instance[key];

    public string FormatString(string key, params object?[] args) =>
        string.Format(TranslationSource.Instance.CurrentCulture, this[key], args);

    public static string CurrentLanguage => TranslationSource.Instance.CurrentCulture.Name;

    public static string SettingsLanguageChanged => TranslationSource.Instance["settings.language.changed"];

    public static string AuthDeviceCodeNotImplemented => TranslationSource.Instance["auth.devicecode.not_implemented"];

    public static string SearchProgress(int index, int total) => new LocalizationService().FormatString("search.progress", index, total);

    public static string SearchError(string message) => new LocalizationService().FormatString("search.error", message);

    /// <summary>
    /// Saves the language first, so an unsupported code is refused before anything switches.
    /// </summary>
    public static async Task SetLanguageAsync(string cultureCode)
    {
        await Settings.SetLanguageAsync(cultureCode);
        TranslationSource.Instance.CurrentCulture = new CultureInfo(cultureCode);
    }
}
