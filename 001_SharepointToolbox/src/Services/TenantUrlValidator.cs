using SharepointToolbox.Localization;

namespace SharepointToolbox.Services;

public static class TenantUrlValidator
{
    /// <summary>
    /// Null for an https:// address on a .sharepoint.com host; the message to show otherwise.
    /// </summary>
    public static string? Validate(string url) =>
        Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps &&
        uri.Host.EndsWith(".sharepoint.com", StringComparison.OrdinalIgnoreCase)
            ? null
            : TranslationSource.Instance["profile.url.invalid"];
}
