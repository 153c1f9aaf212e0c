namespace SharepointToolbox.Localization;

/// <summary>
/// Localized strings by key, in the current language.
/// </summary>
public interface ILocalizationService
{
    string this[string key] { get; }

    /// <summary>
    /// Fills the key's {0}, {1}... placeholders with args.
    /// </summary>
    string FormatString(string key, params object?[] args);
}
