/*
 * Sets up a fresh data folder holding settings and one saved profile, then composes the main
 * window model through SPBackup.Program.ComposeAsync. It checks that choosing the profile gives it
 * to the Permissions, Storage, Search and Duplicates tabs, clears a site picked earlier, and
 * leaves the search able to run against the tenant data.
 */
using System.IO;
using SharepointToolbox.Infrastructure.Persistence;
using SharepointToolbox.Services;
using Xunit;

namespace SharepointToolbox.Tests;

/// <summary>
/// Alone, since choosing a profile switches every tab that is alive.
/// </summary>
[CollectionDefinition(nameof(StartTests), DisableParallelization = true)]
[Collection(nameof(StartTests))]
public class StartTests
{
    [Fact]
    public async Task Compose_ChoosingAProfile_SwitchesEveryTab_WhoseServicesThenWork()
    {
        var folder = Path.Combine(Path.GetTempPath(), "stb-start-" + Guid.NewGuid().ToString("N"));
        var settings = new SettingsService(folder);
        // The data folder is the same folder that holds profiles.json, so the composed app loads
        // the saved profile.
        await settings.SetDataFolderAsync(folder);
        await new ProfileRepository(Path.Combine(folder, "profiles.json")).SaveAsync([StandIn.Profile]);

        var main = await SPBackup.Program.ComposeAsync(settings);
        // This site is picked before the profile is chosen; the switch is expected to clear it.
        main.Permissions.SelectedSites.Add(new("https://fabrikam.sharepoint.com", "Fabrikam"));
        main.Profiles.SelectedProfile = Assert.Single(main.Profiles.Profiles);
        main.Search.SiteUrl = "https://contoso.sharepoint.com/sites/hr";
        await main.Search.RunCommand.ExecuteAsync(null);

        Assert.All([main.Permissions.CurrentProfile, main.Storage.CurrentProfile, main.Search.CurrentProfile, main.Duplicates.CurrentProfile],
            profile => Assert.Equal(StandIn.Profile, profile));
        // The search expects 6 results, so it ran with the chosen profile after the switch.
        Assert.Equal(6, main.Search.Results.Count);
        Assert.Empty(main.Permissions.SelectedSites);
        Directory.Delete(folder, recursive: true);
    }
}
