using System.Diagnostics;
using System.Windows;
using SharepointToolbox.Helpers;
using SharepointToolbox.ViewModels;

namespace SharepointToolbox;

/// <summary>
/// Shows the main window, logs to the data folder and the window's log panel, and opens each
/// report a tab writes.
/// </summary>
public sealed class App : Application
{
    private readonly MainViewModel _main;

    public App(MainViewModel main)
    {
        _main = main;
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var window = new MainWindow(_main);
        AppLog.Configure(_main.Settings.DataFolder, new LogPanelSink(window.LogPanel, new LogEventFilter()));
        foreach (var tab in _main.Tabs)
            tab.ReportReady = path => Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        window.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        Serilog.Log.CloseAndFlush();
        base.OnExit(e);
    }
}
