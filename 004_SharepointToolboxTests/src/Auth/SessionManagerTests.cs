using SharepointToolbox.Services.Auth;
using Xunit;

namespace SharepointToolbox.Tests.Auth;

/// <summary>
/// Unit tests — SessionManager context lifecycle and tenant URL normalization.
/// </summary>
[Trait("Category", "Unit")]
public class SessionManagerTests : IDisposable
{
    public void Dispose()
    {
        // No cleanup needed for SessionManager unit tests
    }

    [Fact]
    public void IsAuthenticated_BeforeAnyAuth_ReturnsFalse()
    {
        // SessionManager starts with an empty context cache — no tenant is authenticated
        var sm = new SessionManager();

        // A new SessionManager starts with no cached contexts, so any tenant reports false.
        var result = sm.IsAuthenticated("https://contoso.sharepoint.com");

        Assert.False(result);
    }

    [Fact]
    public void IsAuthenticated_NormalizesTrailingSlash()
    {
        // Calling IsAuthenticated with a trailing slash should produce the same lookup key
        // as calling with the canonical URL (neither is authenticated here, but the lookup
        // must not throw and must produce a consistent result).
        var sm = new SessionManager();

        // Both forms must look up the same key; here both are unauthenticated, so this only checks
        // consistency and no throw.
        var withSlash = sm.IsAuthenticated("https://contoso.sharepoint.com/");
        var without = sm.IsAuthenticated("https://contoso.sharepoint.com");

        Assert.Equal(withSlash, without);
    }

    [Fact]
    public async Task ClearSessionAsync_UnknownTenantUrl_DoesNotThrow()
    {
        // ClearSessionAsync on a URL that was never authenticated should not throw.
        var sm = new SessionManager();

        // Record.ExceptionAsync returns null when the call completes without throwing.
        var exception = await Record.ExceptionAsync(
            () => sm.ClearSessionAsync("https://unknown.sharepoint.com"));

        Assert.Null(exception);
    }

    [Fact]
    public async Task ClearSessionAsync_MultipleCalls_DoNotThrow()
    {
        // Calling ClearSessionAsync multiple times on the same unknown URL is safe
        var sm = new SessionManager();

        var exception = await Record.ExceptionAsync(async () =>
        {
            // Clearing twice must be idempotent for a URL with no session.
            await sm.ClearSessionAsync("https://contoso.sharepoint.com");
            await sm.ClearSessionAsync("https://contoso.sharepoint.com");
        });

        Assert.Null(exception);
    }

    [Fact]
    public async Task GetOrCreateContextAsync_NullTenantUrl_ThrowsArgumentException()
    {
        // GetOrCreateContextAsync throws ArgumentException for null tenantUrl.
        var sm = new SessionManager();

        // Null and empty tenant URLs are both rejected with ArgumentException before any sign-in
        // is attempted.
        await Assert.ThrowsAsync<ArgumentException>(
            () => sm.GetOrCreateContextAsync(null!, "some-client-id"));
    }

    [Fact]
    public async Task GetOrCreateContextAsync_EmptyTenantUrl_ThrowsArgumentException()
    {
        // GetOrCreateContextAsync throws ArgumentException for empty tenantUrl.
        var sm = new SessionManager();

        await Assert.ThrowsAsync<ArgumentException>(
            () => sm.GetOrCreateContextAsync(string.Empty, "some-client-id"));
    }

    [Fact]
    public async Task GetOrCreateContextAsync_NullClientId_ThrowsArgumentException()
    {
        // GetOrCreateContextAsync throws ArgumentException for null clientId.
        var sm = new SessionManager();

        // The client id is validated the same way as the tenant URL: null and empty both throw
        // ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(
            () => sm.GetOrCreateContextAsync("https://contoso.sharepoint.com", null!));
    }

    [Fact]
    public async Task GetOrCreateContextAsync_EmptyClientId_ThrowsArgumentException()
    {
        // GetOrCreateContextAsync throws ArgumentException for empty clientId.
        var sm = new SessionManager();

        await Assert.ThrowsAsync<ArgumentException>(
            () => sm.GetOrCreateContextAsync("https://contoso.sharepoint.com", string.Empty));
    }

    // Stub for integration — requires interactive MSAL sign-in against a real SharePoint tenant
    [Fact(Skip = "Requires interactive MSAL — integration test only")]
    public Task GetOrCreateContextAsync_CreatesContext() => Task.CompletedTask;
}
