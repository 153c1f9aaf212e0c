/*
 * Checks that the session manager caches its sign-in and refuses device-code sign-in. The tests
 * run against a TokenEndpoint that counts requests.
 */
using SharepointToolbox.Authentication;
using SharepointToolbox.Localization;
using SharepointToolbox.Services.Auth;
using SignIn;
using Xunit;

namespace SharepointToolbox.Tests.Auth;

public class SignInTests
{
    [Fact]
    public async Task GetOrCreateContextAsync_SignsInOnceUntilClearedOrExpired()
    {
        using var signIn = new TokenEndpoint();
        var profile = StandIn.Profile with { UserUrl = signIn.Url };
        var sessions = new SessionManager();

        // Request 1. The repeat call below returns the same context with no new request, so the
        // count stays 1.
        var context = await sessions.GetOrCreateContextAsync(profile);
        context.Load(context.Web);
        await context.ExecuteQueryAsync();
        Assert.Equal("Contoso", context.Web.Title);
        Assert.Same(context, await sessions.GetOrCreateContextAsync(profile));
        Assert.Equal(1, signIn.RequestCount);

        // The trailing slash shows that clearing matches the tenant URL without it. With a
        // lifetime of 0, request 2 yields a new context whose token has already expired, so the
        // next call signs in again as request 3.
        await sessions.ClearSessionAsync(profile.TenantUrl + "/");
        Assert.False(sessions.IsAuthenticated(profile.TenantUrl));
        signIn.LifetimeSeconds = 0;
        Assert.NotSame(context, await sessions.GetOrCreateContextAsync(profile));
        await sessions.GetOrCreateContextAsync(profile);
        Assert.Equal(3, signIn.RequestCount);
    }

    [Fact]
    public async Task GetOrCreateContextAsync_DeviceCode_IsNotImplemented()
    {
        var profile = StandIn.Profile with { AuthMethod = AuthMethod.DeviceCode };

        var error = await Assert.ThrowsAsync<NotSupportedException>(() => new SessionManager().GetOrCreateContextAsync(profile));

        Assert.Equal(LocalizationService.AuthDeviceCodeNotImplemented, error.Message);
    }
}
