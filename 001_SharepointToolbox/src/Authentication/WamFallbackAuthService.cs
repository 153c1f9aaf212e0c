using Microsoft.Identity.Client;
using TenantProfile = SharepointToolbox.Core.Models.TenantProfile;

namespace SharepointToolbox.Authentication;

/// <summary>
/// Interactive sign-in in the system browser, for when the Windows broker (WAM) is turned off.
/// </summary>
public sealed class WamFallbackAuthService
{
    public async Task<AuthenticationResult> AcquireAsync(TenantProfile profile)
    {
        var app = PublicClientApplicationBuilder.Create(profile.ClientId)
            .WithAuthority(AadAuthorityAudience.AzureAdMultipleOrgs)
            .WithRedirectUri("http://localhost")
            .Build();
        return await app.AcquireTokenInteractive(AppOnlyAuthService.Scopes(profile.TenantUrl))
            .WithUseEmbeddedWebView(false)
            .ExecuteAsync();
    }
}
