using System.Windows;
using SharepointToolbox.ViewModels;
using SharepointToolbox.Views;

namespace SharepointToolbox;

/// <summary>
/// The profile panel, a tab for each operation, and the log panel.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow(MainViewModel main)
    {
        InitializeComponent();
        DataContext = main;
        main.Permissions.OpenSitePickerDialog = () =>
        {
            var picker = new SitePickerWindow(main.SiteList, main.Permissions.CurrentProfile, main.Permissions.SelectedSites) { Owner = this };
            picker.ShowDialog();
            return picker;
        };
    }
}
