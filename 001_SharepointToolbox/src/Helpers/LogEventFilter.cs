using Serilog.Events;

namespace SharepointToolbox.Helpers;

/// <summary>
/// Which log events the log panel shows: Information and above.
/// </summary>
public sealed class LogEventFilter
{
    public LogEventLevel MinimumLevel { get; init; } = LogEventLevel.Information;

    public bool IsVisible(LogEvent logEvent) => logEvent.Level >= MinimumLevel;
}
