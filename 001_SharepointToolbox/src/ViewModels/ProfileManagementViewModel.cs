/*
 * Manages the saved tenant profiles shown in the sidebar and keeps them in step with
 * ITenantProfileService. LoadAsync fills Profiles from the service. After that, each command calls
 * the service and, only if the call succeeds, applies the same change to Profiles. Add reads the
 * three New* input fields and reports problems through ValidationMessage. Rename and delete act on
 * SelectedProfile and simply return if the precondition fails or the service call fails.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Services;

namespace SharepointToolbox.ViewModels;

/// <summary>
/// ViewModel for the profile management panel (left sidebar).
/// Provides add/rename/delete commands backed by TenantProfileService.
/// Validates tenant URL pattern: must start with https:// and contain .sharepoint.com.
/// </summary>
public class ProfileManagementViewModel : ObservableObject
{
    private readonly ITenantProfileService _profileService;

    /// <summary>
    /// Filled by LoadAsync and then changed in place by the commands; it is not re-read from the
    /// service after each change.
    /// </summary>
    public ObservableCollection<TenantProfile> Profiles { get; } = [];

    private TenantProfile? _selectedProfile;
    /// <summary>
    /// The profile that rename and delete act on; both return at once while it is null.
    /// </summary>
    public TenantProfile? SelectedProfile
    {
        get => _selectedProfile;
        set => SetProperty(ref _selectedProfile, value);
    }

    private string _newName = string.Empty;
    /// <summary>
    /// Serves both as the name of a new profile and as the new name for a rename.
    /// </summary>
    public string NewName
    {
        get => _newName;
        set => SetProperty(ref _newName, value);
    }

    private string _newTenantUrl = string.Empty;
    public string NewTenantUrl
    {
        get => _newTenantUrl;
        set => SetProperty(ref _newTenantUrl, value);
    }

    private string _newClientId = string.Empty;
    public string NewClientId
    {
        get => _newClientId;
        set => SetProperty(ref _newClientId, value);
    }

    private string _validationMessage = string.Empty;
    /// <summary>
    /// Set only by AddProfileAsync, which clears it after a successful save.
    /// </summary>
    public string ValidationMessage
    {
        get => _validationMessage;
        set => SetProperty(ref _validationMessage, value);
    }

    public IAsyncRelayCommand AddCommand { get; }
    public IAsyncRelayCommand RenameCommand { get; }
    public IAsyncRelayCommand DeleteCommand { get; }

    public ProfileManagementViewModel(ITenantProfileService profileService)
    {
        _profileService    = profileService;
        AddCommand         = new AsyncRelayCommand(AddProfileAsync);
        RenameCommand      = new AsyncRelayCommand(RenameProfileAsync);
        DeleteCommand      = new AsyncRelayCommand(DeleteProfileAsync);
    }

    /// <summary>Load profiles from disk and populate the collection.</summary>
    public async Task LoadAsync()
    {
        var all = await _profileService.GetAllAsync();
        // Clearing first means a second LoadAsync replaces the list instead of appending
        // duplicates.
        Profiles.Clear();
        foreach (var p in all)
            Profiles.Add(p);
    }

    private async Task AddProfileAsync()
    {
        // Only the URL is checked here, and the check sees the untrimmed text.
        var error = TenantUrlValidator.Validate(NewTenantUrl);
        if (error != null) { ValidationMessage = error; return; }

        var profile = new TenantProfile
        {
            Name      = NewName.Trim(),
            TenantUrl = NewTenantUrl.Trim().TrimEnd('/'),
            ClientId  = NewClientId.Trim(),
        };

        var result = await _profileService.SaveAsync(profile);
        if (result.IsSuccess)
        {
            // Adds the profile the service returned, not the local object, so the list holds
            // whatever the save produced.
            Profiles.Add(result.Value!);
            // A chained assignment that clears all three input fields.
            NewName = NewTenantUrl = NewClientId = string.Empty;
            ValidationMessage = string.Empty;
        }
        else
        {
            // On failure the inputs are kept so the user can correct them and retry.
            ValidationMessage = $"Save failed: {result.Error}";
        }
    }

    private async Task RenameProfileAsync()
    {
        if (SelectedProfile == null || string.IsNullOrWhiteSpace(NewName)) return;

        // A `with` copy, so SelectedProfile stays unchanged until the save succeeds.
        var updated = SelectedProfile with { Name = NewName.Trim() };
        var result  = await _profileService.SaveAsync(updated);
        if (result.IsSuccess)
        {
            // Looks up the old instance before SelectedProfile is replaced. If it is no longer in
            // Profiles, the list is left as it is, but the selection still moves to the saved
            // copy.
            var idx = Profiles.IndexOf(SelectedProfile);
            if (idx >= 0) Profiles[idx] = result.Value!;
            SelectedProfile = result.Value;
        }
    }

    private async Task DeleteProfileAsync()
    {
        if (SelectedProfile == null) return;
        // Force-evict cached MSAL token cache so the deleted profile's slot is
        // released before the user can re-add a profile pointing at the same tenant.
        _profileService.ClearCredentialResolver(SelectedProfile);
        // The credential clearing above has already run, so a failed delete leaves the profile
        // listed but with its resolver cleared.
        var result = await _profileService.DeleteAsync(SelectedProfile.Id);
        if (result.IsSuccess)
        {
            // Removes before clearing the selection, because Remove needs the selected instance.
            Profiles.Remove(SelectedProfile);
            SelectedProfile = null;
        }
    }
}
