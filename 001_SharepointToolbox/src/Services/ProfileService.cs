using System.Text.Json;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

/// <summary>
/// Each profile is one JSON file named after its Name, under Profiles in DataFolder, or under the
/// app base directory when DataFolder is unset.
/// </summary>
public class ProfileService
{
    /// <summary>
    /// A missing folder yields an empty list. Files that deserialize to null are skipped.
    /// </summary>
    public async Task<IReadOnlyList<TenantProfile>> GetProfilesAsync()
    {
        var settings = await new SettingsService().GetSettingsAsync();
        var dataDir = settings.DataFolder ?? AppContext.BaseDirectory;
        var profileDir = Path.Combine(dataDir, "Profiles");

        if (!Directory.Exists(profileDir))
            return Array.Empty<TenantProfile>();

        var files = Directory.GetFiles(profileDir, "*.json");
        var profiles = new List<TenantProfile>();

        foreach (var file in files)
        {
            var json = await File.ReadAllTextAsync(file);
            var profile = JsonSerializer.Deserialize<TenantProfile>(json);
            if (profile != null)
                profiles.Add(profile);
        }

        return profiles.AsReadOnly();
    }

    public async Task AddProfileAsync(TenantProfile profile)
    {
        var settings = await new SettingsService().GetSettingsAsync();
        var dataDir = settings.DataFolder ?? AppContext.BaseDirectory;
        var profileDir = Path.Combine(dataDir, "Profiles");

        if (!Directory.Exists(profileDir))
            Directory.CreateDirectory(profileDir);

        // Saving overwrites any existing file with the same name.
        var filePath = Path.Combine(profileDir, $"{profile.Name}.json");
        var json = JsonSerializer.Serialize(profile, new JsonSerializerOptions { WriteIndented = true });
        await File.WriteAllTextAsync(filePath, json);
    }

    public async Task RenameProfileAsync(string existingName, string newName)
    {
        var profiles = await GetProfilesAsync();
        var profile = profiles.FirstOrDefault(p => p.Name == existingName);

        if (profile != null)
        {
            // The new file is written before the old one is deleted, so a failed write leaves the
            // old profile in place. When the names differ only in case, the write already replaced
            // the same file, so the delete is skipped to keep it.
            profile.Name = newName;
            await AddProfileAsync(profile);
            if (!string.Equals(existingName, newName, StringComparison.OrdinalIgnoreCase))
                await DeleteProfileAsync(existingName);
        }
    }

    public async Task DeleteProfileAsync(string name)
    {
        var settings = await new SettingsService().GetSettingsAsync();
        var dataDir = settings.DataFolder ?? AppContext.BaseDirectory;
        var filePath = Path.Combine(dataDir, "Profiles", $"{name}.json");

        if (File.Exists(filePath))
            File.Delete(filePath);
    }
}
