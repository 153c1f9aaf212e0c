using SharepointToolbox.Authentication;

namespace SharepointToolbox.Services;

/// <summary>
/// The settings of the running program, and the sign-ins they choose, for the code that reads them
/// without a service at hand.
/// </summary>
public static class AppSettingsService
{
    public static AppSettings Settings { get; set; } = new();

    /// <summary>Signs in when the Windows broker is turned off (DisableWam).</summary>
    public static WamFallbackAuthService WamFallback { get; } = new();

    /// <summary>Signs in at the token URL a profile gives.</summary>
    public static UserProvidedAuthService UserProvidedAuth { get; } = new();
}
