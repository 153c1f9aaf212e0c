using System.IO;
#if WPF
using System.Windows.Controls;
#endif
using Serilog;
using SharepointToolbox.Helpers;
using Xunit;

namespace SharepointToolbox.Tests.Integration;

/// <summary>
/// Integration tests — logging initialization and Serilog file sink size cap.
/// </summary>
[Trait("Category", "Integration")]
public class LoggingIntegrationTests : IDisposable
{
    private readonly string _tempDir;

    public LoggingIntegrationTests()
    {
        _tempDir = Path.Combine(Path.GetTempPath(), "LoggingIntegrationTest_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_tempDir);
    }

    [Fact]
    public async Task Serilog_WritesLogFile_WhenMessageLogged()
    {
        // Create a logger with file sink only (no RichTextBox)
        var logFile = Path.Combine(_tempDir, "test.log");
        // Declared outside try so finally can dispose it if an assertion fails.
        Serilog.Core.Logger logger = null!;

        try
        {
            logger = new Serilog.LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.File(logFile, fileSizeLimitBytes: 5 * 1024 * 1024, rollOnFileSizeLimit: true)
                .CreateLogger();

            logger.Information("Test message");
            logger.Information("Another test message");
            // Disposing flushes and closes the file before reading it back.
            await logger.DisposeAsync();

            Assert.True(File.Exists(logFile), "Log file was not created");
            var content = await File.ReadAllTextAsync(logFile);
            Assert.Contains("Test message", content);
        }
        finally
        {
            if (logger != null)
            {
                // A second dispose after the earlier one is tolerated; errors are ignored.
                try { await logger.DisposeAsync(); } catch { }
            }
        }
    }

#if WPF
    [Fact]
    public void LogPanelSink_CanBeInstantiated_WithRichTextBox()
    {
        // Verify LogPanelSink constructor logic
        var richTextBox = new RichTextBox();
        var filter = new LogEventFilter();
        var sink = new LogPanelSink(richTextBox, filter);

        Assert.NotNull(sink);
    }
#endif

    public void Dispose()
    {
        try
        {
            if (Directory.Exists(_tempDir))
                Directory.Delete(_tempDir, recursive: true);
        }
        catch { }
    }
}
