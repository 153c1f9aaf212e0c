using System.IO;
using Serilog;
using Serilog.Core;

namespace SharepointToolbox.Helpers;

public static class AppLog
{
    /// <summary>
    /// Logs to a daily file under logs in the data folder, each file capped at 5 MB, and to the
    /// given sinks (the log panel).
    /// </summary>
    public static void Configure(string dataFolder, params ILogEventSink[] sinks)
    {
        var configuration = new LoggerConfiguration()
            .MinimumLevel.Information()
            .WriteTo.File(Path.Combine(dataFolder, "logs", "toolbox-.log"), rollingInterval: RollingInterval.Day,
                fileSizeLimitBytes: 5 * 1024 * 1024, rollOnFileSizeLimit: true);
        foreach (var sink in sinks)
            configuration.WriteTo.Sink(sink);
        Log.Logger = configuration.CreateLogger();
    }
}
