/*
 * Exercises ProfileService on top of a ProfileRepository bound to a real JSON file. xUnit builds a
 * new instance for each test, so the constructor gives each test its own GUID-named temporary
 * directory and Dispose deletes it afterwards. The tests cover save and load round trips, a
 * missing file, corrupt JSON, concurrent saves through one shared repository, the add, rename and
 * delete wrappers, and the JSON layout written to disk.
 */
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Infrastructure.Persistence;
using SharepointToolbox.Services;

namespace SharepointToolbox.Tests.Services;

[Trait("Category", "Unit")]
public class ProfileServiceTests : IDisposable
{
    /// <summary>
    /// The "N" format writes the GUID as 32 hex digits without hyphens, so each test instance gets
    /// a directory name that no other run shares.
    /// </summary>
    private readonly string _tempDir = Path.Combine(
        Path.GetTempPath(),
        "SharepointToolbox_Tests_" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Only a path: nothing creates the file here, which the missing-file test relies on.
    /// </summary>
    private string TempFile => Path.Combine(_tempDir, "profiles.json");

    public ProfileServiceTests()
    {
        // The directory must exist before anything is written into it; the corrupt-JSON test
        // writes straight to TempFile with File.WriteAllTextAsync, which fails if the folder is
        // absent.
        Directory.CreateDirectory(_tempDir);
    }

    public void Dispose()
    {
        // The existence check keeps Dispose from throwing if the directory is already gone, and
        // the recursive delete also removes profiles.json.
        if (Directory.Exists(_tempDir))
            Directory.Delete(_tempDir, recursive: true);
    }

    [Fact]
    public async Task SaveAndLoad_RoundTrips_Profiles()
    {
        var repo = new ProfileRepository(TempFile);
        var service = new ProfileService(repo);
        var profile = new TenantProfile("TestTenant", "https://tenant.sharepoint.com", "contoso");

        await service.SaveAsync([profile]);
        var loaded = await service.LoadAsync();

        Assert.Single(loaded);
        Assert.Equal("TestTenant", loaded[0].Name);
        Assert.Equal("https://tenant.sharepoint.com", loaded[0].TenantUrl);
        // The third constructor argument is read back as LastSiteUrl, so the argument order of
        // TenantProfile is part of what this round trip checks.
        Assert.Equal("contoso", loaded[0].LastSiteUrl);
    }

    [Fact]
    public async Task LoadAsync_MissingFile_ReturnsEmptyList()
    {
        // No file has been written, and LoadAsync is expected to yield an empty list rather than
        // throw.
        var repo = new ProfileRepository(TempFile); // file does not exist
        var service = new ProfileService(repo);

        var loaded = await service.LoadAsync();

        Assert.Empty(loaded);
    }

    [Fact]
    public async Task LoadAsync_CorruptJson_ThrowsInvalidDataException()
    {
        // Writes malformed text directly, bypassing the repository; loading it must surface as
        // InvalidDataException rather than a raw JSON parse exception.
        await File.WriteAllTextAsync(TempFile, "not valid json {{{{");
        var repo = new ProfileRepository(TempFile);
        var service = new ProfileService(repo);

        await Assert.ThrowsAsync<InvalidDataException>(() => service.LoadAsync());
    }

    [Fact]
    public async Task SaveAsync_ConcurrentCalls_DoNotCorruptFile()
    {
        // All twenty tasks share this one repository but each builds its own ProfileService, so
        // the concurrent writes all meet at the repository and its file.
        var repo = new ProfileRepository(TempFile);

        // Fire 20 concurrent saves of different single-item lists
        var tasks = Enumerable.Range(0, 20).Select(idx =>
            Task.Run(async () =>
            {
                // Which of the twenty saves finishes last is not fixed, so the checks below only
                // require that the file still parses and holds at least one profile.
                await new ProfileService(repo).SaveAsync(
                    [new TenantProfile($"T{idx}", "https://t.sharepoint.com", "client")]);
            }));

        // None should throw
        await Task.WhenAll(tasks);

        // File should be valid JSON and loadable
        var service = new ProfileService(repo);
        var loaded = await service.LoadAsync();
        Assert.True(loaded.Count > 0);
    }

    // -----------------------------------------------------------------------
    // CRUD wrapper tests — AddProfileAsync, RenameProfileAsync, DeleteProfileAsync
    // -----------------------------------------------------------------------

    [Fact]
    public async Task AddProfileAsync_PersistsNewProfile()
    {
        var repo = new ProfileRepository(TempFile);
        var service = new ProfileService(repo);

        // Starting from no file, a single add must produce a one-item list carrying all three
        // values.
        await service.AddProfileAsync("New", "https://new.sharepoint.com", "siteUrl");

        var loaded = await service.LoadAsync();
        Assert.Single(loaded);
        Assert.Equal("New", loaded[0].Name);
        Assert.Equal("https://new.sharepoint.com", loaded[0].TenantUrl);
        Assert.Equal("siteUrl", loaded[0].LastSiteUrl);
    }

    [Fact]
    public async Task RenameProfileAsync_ChangesName_AndPersists()
    {
        var repo = new ProfileRepository(TempFile);
        var service = new ProfileService(repo);
        await service.SaveAsync([new TenantProfile("Old", "https://t.sharepoint.com", "siteUrl")]);

        // The profile is found by its name together with its tenant URL, and only the name is
        // changed.
        await service.RenameProfileAsync("Old", "https://t.sharepoint.com", "Renamed");

        var loaded = await service.LoadAsync();
        Assert.Single(loaded);
        Assert.Equal("Renamed", loaded[0].Name);
    }

    [Fact]
    public async Task RenameProfileAsync_ProfileNotFound_ThrowsKeyNotFoundException()
    {
        var repo = new ProfileRepository(TempFile);
        var service = new ProfileService(repo);
        await service.SaveAsync([new TenantProfile("Exists", "https://t.sharepoint.com", "site")]);

        // Neither the name nor the URL matches the single stored profile, so the lookup fails with
        // KeyNotFoundException instead of silently doing nothing.
        await Assert.ThrowsAsync<KeyNotFoundException>(
            () => service.RenameProfileAsync("NotExists", "https://other.sharepoint.com", "NewName"));
    }

    [Fact]
    public async Task DeleteProfileAsync_RemovesProfile()
    {
        var repo = new ProfileRepository(TempFile);
        var service = new ProfileService(repo);
        var p1 = new TenantProfile("Keep", "https://keep.sharepoint.com", "keepSite");
        var p2 = new TenantProfile("Remove", "https://remove.sharepoint.com", "removeSite");
        await service.SaveAsync([p1, p2]);

        // Only the profile matching both name and URL is removed; the other one must survive the
        // rewrite.
        await service.DeleteProfileAsync("Remove", "https://remove.sharepoint.com");

        var loaded = await service.LoadAsync();
        Assert.Single(loaded);
        Assert.Equal("Keep", loaded[0].Name);
    }

    [Fact]
    public async Task DeleteProfileAsync_ProfileNotFound_ThrowsKeyNotFoundException()
    {
        var repo = new ProfileRepository(TempFile);
        var service = new ProfileService(repo);
        await service.SaveAsync([new TenantProfile("Exists", "https://t.sharepoint.com", "site")]);

        await Assert.ThrowsAsync<KeyNotFoundException>(
            () => service.DeleteProfileAsync("NotExists", "https://other.sharepoint.com"));
    }

    [Fact]
    public async Task SaveAsync_JsonOutput_UsesProfilesRootKey()
    {
        var repo = new ProfileRepository(TempFile);
        var service = new ProfileService(repo);
        var profile = new TenantProfile("TestTenant", "https://tenant.sharepoint.com", "contoso");

        await service.SaveAsync([profile]);

        var json = await File.ReadAllTextAsync(TempFile);
        using var doc = JsonDocument.Parse(json);
        // The failure message embeds the raw JSON, so a wrong root key shows the actual file
        // content in the test output.
        Assert.True(doc.RootElement.TryGetProperty("Profiles", out var profilesEl),
            $"Expected 'Profiles' key at JSON root. Actual JSON: {json}");

        // Verify the value is an array
        Assert.Equal(JsonValueKind.Array, profilesEl.ValueKind);
        var array = profilesEl.EnumerateArray().ToList();
        Assert.Single(array);

        var profileEl = array[0];
        // The model exposes the name as Name, but the file must carry it under "TenantName", so
        // the serialized property names are checked separately from the C# ones.
        Assert.True(profileEl.TryGetProperty("TenantName", out _));
        Assert.True(profileEl.TryGetProperty("TenantUrl", out _));
        Assert.True(profileEl.TryGetProperty("LastSiteUrl", out _));
    }
}
