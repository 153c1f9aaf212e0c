using System.Windows.Controls;
using Serilog.Core;
using Serilog.Events;

namespace SharepointToolbox.Helpers;

/// <summary>
/// Writes the log events the filter lets through to the window's log panel, on its UI thread.
/// </summary>
public sealed class LogPanelSink : ILogEventSink
{
    private readonly RichTextBox _panel;
    private readonly LogEventFilter _filter;

    public LogPanelSink(RichTextBox panel, LogEventFilter filter)
    {
        _panel = panel;
        _filter = filter;
    }

    public void Emit(LogEvent logEvent)
    {
        if (!_filter.IsVisible(logEvent))
            return;
        var line = $"{logEvent.Timestamp:HH:mm:ss} [{logEvent.Level}] {logEvent.RenderMessage()}{Environment.NewLine}";
        _panel.Dispatcher.BeginInvoke(() =>
        {
            _panel.AppendText(line);
            _panel.ScrollToEnd();
        });
    }
}
