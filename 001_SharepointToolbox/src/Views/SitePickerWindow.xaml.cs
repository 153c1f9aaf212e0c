/*
 * A dialog over a collection the caller owns. On load it fetches the profile's sites, shows them
 * and ticks those already in the collection. OK replaces the collection's contents with the ticked
 * sites, and closing any other way leaves the collection as it was.
 */
using System.Windows;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Localization;
using SharepointToolbox.Services;

namespace SharepointToolbox.Views;

/// <summary>
/// Lists the tenant's sites; OK makes the ones ticked the selection.
/// </summary>
public partial class SitePickerWindow : Window
{
    private readonly ICollection<SiteInfo> _selected;

    public SitePickerWindow(ISiteListService sites, TenantProfile? profile, ICollection<SiteInfo> selected)
    {
        InitializeComponent();
        _selected = selected;
        Loaded += async (_, _) =>
        {
            // Without a profile, nothing is fetched and the list stays empty.
            if (profile == null)
            {
                Status.Text = TranslationSource.Instance["tab.permissions.status.failed.no_profile"];
                return;
            }
            try
            {
                var all = await sites.GetSitesAsync(profile, null, CancellationToken.None);
                SiteList.ItemsSource = all;
                // Pre-ticking compares the fetched SiteInfo instances through the collection's
                // Contains.
                foreach (var site in all.Where(selected.Contains))
                    SiteList.SelectedItems.Add(site);
            }
            catch (Exception ex)
            {
                Status.Text = ex.Message;
            }
        };
    }

    private void OnOk(object sender, RoutedEventArgs e)
    {
        // The collection is cleared first so that sites which were unticked drop out. Setting
        // DialogResult then closes the window with true.
        _selected.Clear();
        foreach (SiteInfo site in SiteList.SelectedItems)
            _selected.Add(site);
        DialogResult = true;
    }
}
