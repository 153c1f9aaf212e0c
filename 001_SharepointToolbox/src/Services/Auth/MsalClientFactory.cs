using System.Collections.Concurrent;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Broker;

namespace SharepointToolbox.Services.Auth;

public static class MsalClientFactory
{
    private static readonly ConcurrentDictionary<string, Lazy<IPublicClientApplication>> Clients = new();

    /// <summary>
    /// One client per app for the program's lifetime, so its sign-ins are shared; built once even
    /// when called concurrently. It signs in through the Windows broker (WAM).
    /// </summary>
    public static Task<IPublicClientApplication> GetOrCreateAsync(string clientId) =>
        Task.FromResult(Clients.GetOrAdd(clientId, id => new Lazy<IPublicClientApplication>(() =>
            PublicClientApplicationBuilder.Create(id)
                .WithAuthority(AadAuthorityAudience.AzureAdMultipleOrgs)
                .WithDefaultRedirectUri()
                .WithBroker(new BrokerOptions(BrokerOptions.OperatingSystems.Windows))
                .Build())).Value);

    /// <summary>
    /// Drops the app's client with the sign-ins it holds.
    /// </summary>
    public static void Remove(string clientId) => Clients.TryRemove(clientId, out _);
}
