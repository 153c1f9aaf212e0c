using System.Security.Cryptography.X509Certificates;
using Microsoft.Identity.Client;
using TenantProfile = SharepointToolbox.Core.Models.TenantProfile;

namespace SharepointToolbox.Authentication;

public static class ClientCredentialsAuthService
{
    /// <summary>
    /// Signs the app in with the certificate in the user's store whose subject is its client id,
    /// in the tenant of the profile's URL (contoso.sharepoint.com is contoso.onmicrosoft.com).
    /// </summary>
    public static async Task<AuthenticationResult> AcquireAsync(TenantProfile profile)
    {
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        var certificate = store.Certificates.Find(X509FindType.FindBySubjectName, profile.ClientId, validOnly: false).FirstOrDefault()
            ?? throw new InvalidOperationException($"No certificate for the app {profile.ClientId} in the user's certificate store.");
        var app = ConfidentialClientApplicationBuilder.Create(profile.ClientId)
            .WithCertificate(certificate)
            .WithTenantId(new Uri(profile.TenantUrl).Host.Split('.')[0] + ".onmicrosoft.com")
            .Build();
        return await app.AcquireTokenForClient(AppOnlyAuthService.Scopes(profile.TenantUrl)).ExecuteAsync();
    }
}
