namespace SharepointToolbox.Services;

/// <summary>
/// The program's settings, saved as settings.json with camelCase keys. An empty DataFolder
/// resolves through DataFolderResolver; an empty Lang keeps the system language.
/// </summary>
public class AppSettings
{
    public string DataFolder { get; set; } = string.Empty;
    public string Lang { get; set; } = string.Empty;
    public bool DisableWam { get; set; }
}
