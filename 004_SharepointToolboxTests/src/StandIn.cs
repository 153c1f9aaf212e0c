using System.IO;
using System.Runtime.CompilerServices;

namespace SharepointToolbox.Tests;

/// <summary>
/// Points the SharePoint stand-in at the one tenant file every test reads, before any test runs.
/// </summary>
internal static class StandIn
{
    internal static readonly string TenantFile = Path.Combine(AppContext.BaseDirectory, "TestData", "tenant.json");

    [ModuleInitializer]
    internal static void Use() => Environment.SetEnvironmentVariable("SHAREPOINT_TENANT_FILE", TenantFile);
}
