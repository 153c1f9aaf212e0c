using System.Diagnostics;
using System.Net;
using Microsoft.Identity.Client;
using Microsoft.SharePoint.Client;
using SharepointToolbox.Services.Auth;

namespace SharepointToolbox.Authentication;

public static class AppOnlyAuthService
{
    /// <summary>
    /// Signs the user in silently when MSAL or the Windows broker still holds a sign-in, and
    /// interactively otherwise.
    /// </summary>
    public static async Task<AuthenticationResult> AcquireTokenSilentOrInteractiveAsync(string clientId, string tenantUrl)
    {
        var app = await MsalClientFactory.GetOrCreateAsync(clientId);
        var scopes = Scopes(tenantUrl);
        var account = (await app.GetAccountsAsync()).FirstOrDefault() ?? PublicClientApplication.OperatingSystemAccount;
        try
        {
            return await app.AcquireTokenSilent(scopes, account).ExecuteAsync();
        }
        catch (MsalUiRequiredException)
        {
            return await app.AcquireTokenInteractive(scopes)
                .WithParentActivityOrWindow(Process.GetCurrentProcess().MainWindowHandle)
                .ExecuteAsync();
        }
    }

    /// <summary>
    /// A context for the site whose every request carries the token.
    /// </summary>
    public static ClientContext BuildClientContext(string accessToken, string siteUrl)
    {
        var context = new ClientContext(siteUrl);
        context.ExecutingWebRequest += (_, e) =>
            e.WebRequestExecutor.RequestHeaders[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
        return context;
    }

    /// <summary>
    /// SharePoint's permissions for the tenant, e.g. https://contoso.sharepoint.com/.default.
    /// </summary>
    internal static string[] Scopes(string tenantUrl) => [$"{tenantUrl.TrimEnd('/')}/.default"];
}
