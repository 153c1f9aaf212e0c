/*
 * Drives the profile manager view model over a temporary profiles file to check that adding,
 * renaming and deleting profiles are saved there and read back. An http tenant URL is refused
 * before anything is saved. Dispose deletes the file after the test.
 */
using System.IO;
using SharepointToolbox.Infrastructure.Persistence;
using SharepointToolbox.Services;
using SharepointToolbox.ViewModels;
using Xunit;

namespace SharepointToolbox.Tests.ViewModels;

public class ProfileManagementViewModelTests : IDisposable
{
    private readonly string _file = Path.Combine(Path.GetTempPath(), "stb-profiles-" + Guid.NewGuid().ToString("N") + ".json");

    public void Dispose() => File.Delete(_file);

    [Fact]
    public async Task AddRenameDelete_ArePersisted_AndAnInvalidUrlIsRefused()
    {
        var service = new ProfileService(new ProfileRepository(_file));
        var vm = new ProfileManagementViewModel(service) { NewName = "Contoso", NewTenantUrl = "http://contoso.sharepoint.com" };

        await vm.AddCommand.ExecuteAsync(null);
        // The message shown is the validator's own verdict on the http URL, and nothing is saved.
        Assert.Equal(TenantUrlValidator.Validate(vm.NewTenantUrl), vm.ValidationMessage);
        Assert.Empty(await service.GetAllAsync());

        vm.NewTenantUrl = "https://contoso.sharepoint.com/";
        await vm.AddCommand.ExecuteAsync(null);
        // A second view model over the same service shows what was written to the file.
        var reloaded = new ProfileManagementViewModel(service);
        await reloaded.LoadAsync();
        var added = Assert.Single(reloaded.Profiles);
        // The trailing slash of the entered URL is gone from the saved profile.
        Assert.Equal(("Contoso", "https://contoso.sharepoint.com"), (added.Name, added.TenantUrl));

        reloaded.SelectedProfile = added;
        reloaded.NewName = "Fabrikam";
        await reloaded.RenameCommand.ExecuteAsync(null);
        Assert.Equal("Fabrikam", Assert.Single(await service.GetAllAsync()).Name);

        // Delete acts on the selected profile and empties both the file and the list.
        await reloaded.DeleteCommand.ExecuteAsync(null);
        Assert.Empty(await service.GetAllAsync());
        Assert.Empty(reloaded.Profiles);
    }
}
