using System.IO;
using System.Text.Json;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Infrastructure.Persistence;

/// <summary>
/// The profile store: one JSON file holding a Profiles array.
/// </summary>
public class ProfileRepository
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string _filePath;
    private readonly SemaphoreSlim _saveLock = new(1, 1);

    public ProfileRepository(string filePath)
    {
        _filePath = filePath;
    }

    /// <summary>
    /// A missing file holds no profiles; one that cannot be read as profiles is
    /// InvalidDataException, so it is never taken for an empty store and overwritten.
    /// </summary>
    public async Task<List<TenantProfile>> LoadAsync()
    {
        if (!File.Exists(_filePath))
            return [];
        try
        {
            return JsonSerializer.Deserialize<ProfilesFile>(await File.ReadAllTextAsync(_filePath))?.Profiles ?? [];
        }
        catch (JsonException ex)
        {
            throw new InvalidDataException($"The profile file '{_filePath}' is corrupt.", ex);
        }
    }

    /// <summary>
    /// Saves one at a time, each written to a temporary file and moved over the store, so a reader
    /// never sees half a file.
    /// </summary>
    public async Task SaveAsync(IEnumerable<TenantProfile> profiles)
    {
        await _saveLock.WaitAsync();
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_filePath))!);
            var tmp = _filePath + ".tmp";
            await File.WriteAllTextAsync(tmp, JsonSerializer.Serialize(new ProfilesFile { Profiles = profiles.ToList() }, JsonOptions));
            File.Move(tmp, _filePath, overwrite: true);
        }
        finally
        {
            _saveLock.Release();
        }
    }

    private sealed class ProfilesFile
    {
        public List<TenantProfile> Profiles { get; set; } = [];
    }
}
