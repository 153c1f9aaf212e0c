using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace SharepointToolbox.Localization;

/// <summary>
/// The strings of the current language, from the English and French resources. Views bind to the
/// indexer, so a language change raises PropertyChanged with an empty name.
/// </summary>
public sealed class TranslationSource : INotifyPropertyChanged
{
    private static readonly ResourceManager Resources =
        new("SharepointToolbox.src.Localization.Strings", typeof(TranslationSource).Assembly);

    public static TranslationSource Instance { get; } = new();

    private TranslationSource()
    {
    }

    /// <summary>
    /// A key with no string comes back as "[key]", so a missing entry shows instead of failing.
    /// </summary>
    public string this[string key] => Resources.GetString(key, CurrentCulture) ?? $"[{key}]";

    /// <summary>
    /// The UI culture. Setting it sets the culture of the current flow and the default of every
    /// thread, so the whole program switches; setting an equal culture raises nothing.
    /// </summary>
    public CultureInfo CurrentCulture
    {
        get => CultureInfo.CurrentUICulture;
        set
        {
            if (Equals(value, CultureInfo.CurrentUICulture))
                return;
            CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture = value;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
