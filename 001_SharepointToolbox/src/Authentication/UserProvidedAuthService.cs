using System.Net.Http;
using System.Text.Json;
using Microsoft.Identity.Client;
using TenantProfile = SharepointToolbox.Core.Models.TenantProfile;

namespace SharepointToolbox.Authentication;

/// <summary>
/// Asks the token URL the user gives in the profile (UserUrl) for a token, with an OAuth 2.0
/// client-credentials request for the tenant's SharePoint scope.
/// </summary>
public sealed class UserProvidedAuthService
{
    private static readonly HttpClient Http = new();

    public async Task<AuthenticationResult> AcquireAsync(TenantProfile profile)
    {
        var scopes = AppOnlyAuthService.Scopes(profile.TenantUrl);
        using var response = await Http.PostAsync(profile.UserUrl, new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials",
            ["client_id"] = profile.ClientId,
            ["scope"] = scopes[0]
        }));
        response.EnsureSuccessStatusCode();
        using var token = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        var expiresOn = DateTimeOffset.UtcNow.AddSeconds(token.RootElement.GetProperty("expires_in").GetInt32());
        return new AuthenticationResult(token.RootElement.GetProperty("access_token").GetString(), false, null,
            expiresOn, expiresOn, null, null, null, scopes, Guid.NewGuid());
    }
}
