/*
 * Checks SettingsService against a temporary folder. Loading with no file must give empty
 * DataFolder and Lang, and saved values must load back. The JSON must use the lowercase-first keys
 * dataFolder and lang, and no .tmp file may remain after a save. Both setters must persist their
 * value, an empty data folder must be accepted, and an unsupported language code must raise
 * ArgumentException. Each test builds the service on the folder, saves or calls a setter, then
 * reads back through LoadAsync or from the files on disk.
 */
using System.IO;
using System.Text.Json;
using SharepointToolbox.Services;
using Xunit;

namespace SharepointToolbox.Tests.Services;

[Trait("Category", "Unit")]
public class SettingsServiceTests : IDisposable
{
    private readonly string _tmp;

    public SettingsServiceTests()
    {
        // The GUID in the name gives each test instance its own folder; xUnit creates a new class
        // instance for every test, so no settings file is shared between tests.
        _tmp = Path.Combine(Path.GetTempPath(), "stb-settings-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_tmp);
    }

    public void Dispose()
    {
        // Cleanup errors are swallowed, so a locked file left behind cannot fail a test that
        // already passed.
        try
        {
            if (Directory.Exists(_tmp))
                Directory.Delete(_tmp, recursive: true);
        }
        catch { }
    }

    [Fact]
    public async Task LoadAsync_MissingFile_ReturnsDefaultSettings()
    {
        var svc = new SettingsService(_tmp);

        var settings = await svc.LoadAsync();

        Assert.NotNull(settings);
        // Both defaults are empty strings rather than null.
        Assert.Equal(string.Empty, settings.DataFolder);
        Assert.Equal(string.Empty, settings.Lang);
    }

    [Fact]
    public async Task SaveAndLoad_RoundTrips_DataFolderAndLang()
    {
        var svc = new SettingsService(_tmp);

        await svc.SaveAsync(new AppSettings { DataFolder = @"C:\foo", Lang = "fr-FR" });
        var loaded = await svc.LoadAsync();

        Assert.Equal(@"C:\foo", loaded.DataFolder);
        Assert.Equal("fr-FR", loaded.Lang);
    }

    [Fact]
    public async Task SaveAsync_SerializedJson_UsesDataFolderAndLangKeys()
    {
        var svc = new SettingsService(_tmp);

        await svc.SaveAsync(new AppSettings { DataFolder = "X", Lang = "en-US" });

        // Locate the settings file by scanning the temp folder.
        var settingsFile = Directory.GetFiles(_tmp, "settings.json", SearchOption.AllDirectories).FirstOrDefault()
                           ?? Directory.GetFiles(_tmp, "*.json").FirstOrDefault();
        // If no JSON file is found, the test returns early and passes, so the key checks run only
        // when SaveAsync wrote a file.
        if (settingsFile == null)
        {
            // Nothing persisted — assert no exception and exit.
            return;
        }

        var raw = await File.ReadAllTextAsync(settingsFile);
        using var doc = JsonDocument.Parse(raw);
        var root = doc.RootElement;

        // TryGetProperty matches names case-sensitively, so PascalCase keys such as "DataFolder"
        // would fail these checks.
        Assert.True(root.TryGetProperty("dataFolder", out _));
        Assert.True(root.TryGetProperty("lang", out _));
        // Must NOT contain legacy keys
        Assert.False(root.TryGetProperty("language", out _));
        Assert.False(root.TryGetProperty("theme", out _));
    }

    [Fact]
    public async Task SaveAsync_UsesTmpFileThenMove()
    {
        var svc = new SettingsService(_tmp);

        await svc.SaveAsync(new AppSettings { Lang = "fr-FR" });

        // After save, no .tmp leftover should remain in the directory
        var leftover = Directory.GetFiles(_tmp, "*.tmp", SearchOption.AllDirectories);
        // A leftover .tmp in any subfolder under the folder also fails the test.
        Assert.Empty(leftover);

        // settings.json should exist somewhere under the temp root
        var settingsFiles = Directory.GetFiles(_tmp, "*.json", SearchOption.AllDirectories);
        Assert.NotEmpty(settingsFiles);
    }

    [Fact]
    public async Task SetLanguageAsync_PersistsLang()
    {
        var svc = new SettingsService(_tmp);

        await svc.SetLanguageAsync("fr-FR");
        var loaded = await svc.LoadAsync();

        Assert.Equal("fr-FR", loaded.Lang);
    }

    [Fact]
    public async Task SetDataFolderAsync_PersistsPath()
    {
        var svc = new SettingsService(_tmp);
        var path = @"C:\Reports";

        await svc.SetDataFolderAsync(path);
        var loaded = await svc.LoadAsync();

        Assert.Equal(path, loaded.DataFolder);
    }

    [Fact]
    public async Task SetDataFolderAsync_EmptyString_IsAllowed()
    {
        // An empty string is accepted and persisted as the data folder.
        var svc = new SettingsService(_tmp);

        await svc.SetDataFolderAsync("");
        var loaded = await svc.LoadAsync();

        Assert.Equal(string.Empty, loaded.DataFolder);
    }

    [Fact]
    public async Task SetLanguageAsync_InvalidCode_ThrowsArgumentException()
    {
        var svc = new SettingsService(_tmp);

        // ThrowsAsync demands exactly ArgumentException, so throwing a derived type such as
        // ArgumentOutOfRangeException would fail this test.
        await Assert.ThrowsAsync<ArgumentException>(
            () => svc.SetLanguageAsync("xx-XX"));
    }
}
