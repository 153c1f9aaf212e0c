using SharepointToolbox.Authentication;
using SharepointToolbox.Core.Models;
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
        var profile = new TenantProfile { TenantUrl = "https://contoso.sharepoint.com", ClientId = "toolbox-tests", UserUrl = signIn.Url };
        var sessions = new SessionManager();

        var context = await sessions.GetOrCreateContextAsync(profile);
        context.Load(context.Web);
        await context.ExecuteQueryAsync();
        Assert.Equal("Contoso", context.Web.Title);
        Assert.Same(context, await sessions.GetOrCreateContextAsync(profile));
        Assert.Equal(1, signIn.RequestCount);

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
        var profile = new TenantProfile { TenantUrl = "https://contoso.sharepoint.com", ClientId = "toolbox-tests", AuthMethod = AuthMethod.DeviceCode };

        var error = await Assert.ThrowsAsync<NotSupportedException>(() => new SessionManager().GetOrCreateContextAsync(profile));

        Assert.Equal(LocalizationService.AuthDeviceCodeNotImplemented, error.Message);
    }
}
