namespace SharepointToolbox.Services;

/// <summary>
/// The settings of the running program, for the code that reads them without a service at hand.
/// </summary>
public static class AppSettingsService
{
    public static AppSettings Settings { get; set; } = new();
}
