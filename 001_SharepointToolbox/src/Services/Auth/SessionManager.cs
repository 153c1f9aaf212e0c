using System.Security.Cryptography.X509Certificates;
using Serilog.Events;
using SharepointToolbox.Authentication;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Localization;

namespace SharepointToolbox.Services.Auth;

public class SessionManager : ISessionManager
{
    /// <summary>
    /// Sessions are keyed by tenant URL, compared without regard to case.
    /// </summary>
    private readonly Dictionary<string, TenantEntry> _sessions = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Signs in to the tenant interactively with the given app; both are required.
    /// </summary>
    public Task<Microsoft.SharePoint.Client.ClientContext> GetOrCreateContextAsync(string tenantUrl, string clientId, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(tenantUrl))
            throw new ArgumentException("A tenant URL is required.", nameof(tenantUrl));
        if (string.IsNullOrEmpty(clientId))
            throw new ArgumentException("A client id is required.", nameof(clientId));
        return GetOrCreateContextAsync(new TenantProfile { TenantUrl = tenantUrl.TrimEnd('/'), ClientId = clientId }, ct);
    }

    public async Task<Microsoft.SharePoint.Client.ClientContext> GetOrCreateContextAsync(
        TenantProfile profile,
        CancellationToken ct = default)
    {
        // The cached context is reused until it expires. An expired entry is removed and replaced
        // by a fresh sign-in.
        if (_sessions.TryGetValue(profile.TenantUrl, out var existing))
        {
            if (!existing.IsExpired())
                return existing.Context;

            // Token expired — re-authenticate
            _sessions.Remove(profile.TenantUrl);
        }

        // Acquire a fresh token
        var tokenResult = profile.AuthMethod switch
        {
            AuthMethod.DeviceCode =>
                throw new NotSupportedException(LocalizationService.AuthDeviceCodeNotImplemented)
                    { Data = { ["TenantUrl"] = profile.TenantUrl } },
            AuthMethod.ClientCredentials =>
                await ClientCredentialsAuthService.AcquireAsync(profile),
            _ when AppSettingsService.Settings.DisableWam =>
                await AppSettingsService.WamFallback.AcquireAsync(profile),
            _ when profile.UserUrl is not null =>
                await AppSettingsService.UserProvidedAuth.AcquireAsync(profile),
            _ =>
                await AppOnlyAuthService.AcquireTokenSilentOrInteractiveAsync(profile.ClientId, profile.TenantUrl)
        };

        var context = AppOnlyAuthService.BuildClientContext(tokenResult.AccessToken, profile.TenantUrl);

        var entry = new TenantEntry
        {
            TenantUrl = profile.TenantUrl,
            ClientId = profile.ClientId,
            TenantId = tokenResult.TenantId,
            Context = context,
            Token = tokenResult.AccessToken,
            ExpiresOn = tokenResult.ExpiresOn,
            IsNativeClient = profile.AuthMethod == AuthMethod.Interactive
                             && !AppSettingsService.Settings.DisableWam
                             && profile.UserUrl is null
        };

        // This replaces any earlier entry for the same tenant URL.
        _sessions[profile.TenantUrl] = entry;
        return context;
    }

    public async Task<Microsoft.SharePoint.Client.ClientContext> GetOrCreateSiteContextAsync(
        TenantProfile profile,
        string siteUrl,
        CancellationToken ct = default)
    {
        await GetOrCreateContextAsync(profile, ct);
        return AppOnlyAuthService.BuildClientContext(_sessions[profile.TenantUrl].Token, siteUrl);
    }

    public bool IsAuthenticated(string tenantUrl)
    {
        return _sessions.TryGetValue(tenantUrl.TrimEnd('/'), out var entry) && !entry.IsExpired();
    }

    public async Task ClearSessionAsync(string tenantUrl)
    {
        lock (_sessions)
        {
            _sessions.Remove(tenantUrl.TrimEnd('/'));
        }
    }
}

internal sealed class TenantEntry
{
    public required string TenantUrl { get; init; }
    public required string ClientId { get; init; }
    public required string? TenantId { get; init; }
    public required Microsoft.SharePoint.Client.ClientContext Context { get; init; }
    public required string Token { get; init; }
    public required DateTimeOffset ExpiresOn { get; init; }
    public required bool IsNativeClient { get; init; }

    /// <summary>
    /// An entry counts as expired from the instant of ExpiresOn onward, compared in UTC.
    /// </summary>
    public bool IsExpired() => DateTimeOffset.UtcNow >= ExpiresOn;
}
