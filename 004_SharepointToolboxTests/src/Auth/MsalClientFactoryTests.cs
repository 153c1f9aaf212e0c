using SharepointToolbox.Services;
using SharepointToolbox.Services.Auth;
using Xunit;

namespace SharepointToolbox.Tests.Auth;

/// <summary>
/// Unit tests — MSAL client factory caching and dictionary isolation.
/// </summary>
[Trait("Category", "Unit")]
public class MsalClientFactoryTests : IDisposable
{
    public void Dispose()
    {
        // No cleanup needed for pure static Dictionary tests
    }

    [Fact]
    public async Task GetOrCreateAsync_SameClientId_ReturnsSameInstance()
    {
        // Two calls with same clientId return the exact same instance
        var client1 = await MsalClientFactory.GetOrCreateAsync("test-client-id-1");
        var client2 = await MsalClientFactory.GetOrCreateAsync("test-client-id-1");

        Assert.Same(client1, client2);
    }

    [Fact]
    public async Task GetOrCreateAsync_DifferentClientIds_ReturnDifferentInstances()
    {
        // Two calls with different clientIds return two different instances
        var client1 = await MsalClientFactory.GetOrCreateAsync("test-client-id-factory-1");
        var client2 = await MsalClientFactory.GetOrCreateAsync("test-client-id-factory-2");

        Assert.NotSame(client1, client2);
    }

    [Fact]
    public async Task GetOrCreateAsync_ConcurrentCalls_DoNotCreateDuplicateInstances()
    {
        // Concurrent calls with same clientId should return the same instance
        var tasks = Enumerable
            .Repeat("concurrent-test-client-id", 5)
            .Select(id => MsalClientFactory.GetOrCreateAsync(id))
            .ToArray();

        // Five simultaneous calls must all get one instance, so creation is guarded against races.
        var results = await Task.WhenAll(tasks);

        // All results should be the same instance (no duplicates created)
        var first = results[0];
        Assert.All(results, r => Assert.Same(first, r));
    }

    [Fact]
    public void CacheDirectory_ResolvesToAppData_Not_Hardcoded()
    {
        // The default data folder resolves to a real path, not an unexpanded %APPDATA% placeholder.
        var cacheDir = DataFolderResolver.Resolve(string.Empty);
        Assert.Contains("sharepoint-toolbox", cacheDir);
        Assert.DoesNotContain("%APPDATA%", cacheDir);
    }
}
