namespace CysaFen.Framework.Modernization.Telemetry
{
    internal enum LogLevel
    {
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// How much an entry matters to a summary of the transformation; None for routine entries.
    /// </summary>
    internal enum LogEntrySignificance
    {
        None
    }

    internal sealed record LogEntry(LogLevel Level, string Heading, string Message, LogEntrySignificance Significance);

    /// <summary>
    /// Receives every entry that a transform or function it is registered with logs.
    /// </summary>
    internal interface ILogObserver
    {
        void Log(LogEntry entry);
    }

    internal static class LogStrings
    {
        internal const string Heading_ContentTransform = "Content Transform";
    }
}
