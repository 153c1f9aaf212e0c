using System.IO;
using System.Runtime.CompilerServices;
using SharepointToolbox.Core.Models;
using SignIn;

namespace SharepointToolbox.Tests;

/// <summary>
/// Points the SharePoint stand-in at the one tenant file every test reads, before any test runs,
/// and gives the tenant's profile, which signs in at the sign-in stand-in.
/// </summary>
internal static class StandIn
{
    internal static readonly string TenantFile = Path.Combine(AppContext.BaseDirectory, "TestData", "tenant.json");

    internal static readonly TokenEndpoint SignIn = new();

    internal static TenantProfile Profile => new()
    {
        Name = "Contoso",
        TenantUrl = "https://contoso.sharepoint.com",
        ClientId = "toolbox-tests",
        UserUrl = SignIn.Url
    };

    [ModuleInitializer]
    internal static void Use() => Environment.SetEnvironmentVariable("SHAREPOINT_TENANT_FILE", TenantFile);
}
