using System.IO;
using System.Text.Json;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Infrastructure.Persistence;
using SharepointToolbox.Services.Auth;

namespace SharepointToolbox.Services;

/// <summary>
/// Every profile lives in the one store, the ProfileRepository; each change loads the store,
/// applies itself and saves the whole list.
/// </summary>
public class ProfileService : ITenantProfileService
{
    private readonly ProfileRepository _repository;
    private readonly ISessionManager? _sessions;

    public ProfileService(ProfileRepository repository, ISessionManager? sessions = null)
    {
        _repository = repository;
        _sessions = sessions;
    }

    /// <summary>
    /// A missing store yields an empty list.
    /// </summary>
    public async Task<IReadOnlyList<TenantProfile>> GetProfilesAsync()
    {
        var profiles = await _repository.LoadAsync();
        return profiles.AsReadOnly();
    }

    public Task<IReadOnlyList<TenantProfile>> LoadAsync() => GetProfilesAsync();

    public Task<IReadOnlyList<TenantProfile>> GetAllAsync() => GetProfilesAsync();

    public Task SaveAsync(IReadOnlyList<TenantProfile> profiles) => _repository.SaveAsync(profiles);

    public Task AddProfileAsync(string name, string tenantUrl, string lastSiteUrl) =>
        SaveAsync(new TenantProfile(name, tenantUrl, lastSiteUrl));

    /// <summary>
    /// The profile is found by name and tenant URL together; none found is KeyNotFoundException.
    /// </summary>
    public async Task RenameProfileAsync(string existingName, string tenantUrl, string newName)
    {
        if (!await UpdateAsync(profiles => Replace(profiles, p => p.Name == existingName && p.TenantUrl == tenantUrl, p => p with { Name = newName })))
            throw new KeyNotFoundException($"No profile '{existingName}' for {tenantUrl}.");
    }

    public async Task DeleteProfileAsync(string name, string tenantUrl)
    {
        if (!await UpdateAsync(profiles => profiles.RemoveAll(p => p.Name == name && p.TenantUrl == tenantUrl) > 0))
            throw new KeyNotFoundException($"No profile '{name}' for {tenantUrl}.");
    }

    /// <summary>
    /// A new profile gets its Id here; one with an Id replaces the stored one.
    /// </summary>
    public async Task<Result<TenantProfile>> SaveAsync(TenantProfile profile)
    {
        var saved = profile.Id.Length > 0 ? profile : profile with { Id = Guid.NewGuid().ToString("N") };
        try
        {
            await UpdateAsync(profiles => Replace(profiles, p => p.Id == saved.Id, _ => saved) || Add(profiles, saved));
            return Result<TenantProfile>.Ok(saved);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            return Result<TenantProfile>.Fail(ex.Message);
        }
    }

    public async Task<Result> DeleteAsync(string id)
    {
        try
        {
            return await UpdateAsync(profiles => profiles.RemoveAll(p => p.Id == id) > 0)
                ? Result.Ok()
                : Result.Fail($"No profile with the id '{id}'.");
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            return Result.Fail(ex.Message);
        }
    }

    public void ClearCredentialResolver(TenantProfile profile)
    {
        _sessions?.ClearSessionAsync(profile.TenantUrl);
        MsalClientFactory.Remove(profile.ClientId);
    }

    /// <summary>
    /// Saves only when the change reports that it changed something.
    /// </summary>
    private async Task<bool> UpdateAsync(Func<List<TenantProfile>, bool> change)
    {
        var profiles = await _repository.LoadAsync();
        if (!change(profiles))
            return false;
        await _repository.SaveAsync(profiles);
        return true;
    }

    private static bool Replace(List<TenantProfile> profiles, Predicate<TenantProfile> match, Func<TenantProfile, TenantProfile> replace)
    {
        var index = profiles.FindIndex(match);
        if (index >= 0)
            profiles[index] = replace(profiles[index]);
        return index >= 0;
    }

    private static bool Add(List<TenantProfile> profiles, TenantProfile profile)
    {
        profiles.Add(profile);
        return true;
    }
}
