/*
 * Holds the main window's tab view models and the site-list service, all passed in, and relays
 * profile choices to the tabs. The constructor subscribes to the profile panel's PropertyChanged.
 * When SelectedProfile becomes a non-null profile, a TenantSwitchedMessage goes out on the default
 * WeakReferenceMessenger, and each FeatureViewModelBase that registered for it in its constructor
 * answers through OnTenantSwitched.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using SharepointToolbox.Core.Events;
using SharepointToolbox.Services;
using SharepointToolbox.ViewModels.Tabs;

namespace SharepointToolbox.ViewModels;

/// <summary>
/// The main window's view models. Choosing a profile in the profile panel switches every tab to
/// its tenant.
/// </summary>
public class MainViewModel
{
    public MainViewModel(ProfileManagementViewModel profiles, PermissionsViewModel permissions, StorageViewModel storage,
        SearchViewModel search, DuplicatesViewModel duplicates, SettingsViewModel settings, ISiteListService siteList)
    {
        Profiles = profiles;
        Permissions = permissions;
        Storage = storage;
        Search = search;
        Duplicates = duplicates;
        Settings = settings;
        SiteList = siteList;
        Profiles.PropertyChanged += OnProfilesChanged;
    }

    public ProfileManagementViewModel Profiles { get; }
    public PermissionsViewModel Permissions { get; }
    public StorageViewModel Storage { get; }
    public SearchViewModel Search { get; }
    public DuplicatesViewModel Duplicates { get; }
    public SettingsViewModel Settings { get; }
    /// <summary>The tenant's sites, for the site picker.</summary>
    public ISiteListService SiteList { get; }

    /// <summary>
    /// Profiles is left out because it is not a FeatureViewModelBase. The sequence is built anew on
    /// each read, in this tab order.
    /// </summary>
    public IEnumerable<FeatureViewModelBase> Tabs => [Permissions, Storage, Search, Duplicates, Settings];

    private void OnProfilesChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Clearing the selection to null sends nothing, so the tabs keep their last tenant.
        if (e.PropertyName == nameof(ProfileManagementViewModel.SelectedProfile) && Profiles.SelectedProfile is { } profile)
            WeakReferenceMessenger.Default.Send(new TenantSwitchedMessage(profile));
    }
}
