/*
 * Subclasses build LogEntry records through three level helpers and hand them to one private
 * fan-out. Only LogInfo lets the caller choose a significance; warnings and errors always carry
 * None.
 */
using CysaFen.Framework.Modernization.Telemetry;
using System.Collections.Generic;

namespace CysaFen.Framework.Modernization.Transform
{
    /// <summary>
    /// Gives transforms and functions their log: each entry goes to every registered observer, in
    /// registration order.
    /// </summary>
    internal abstract class BaseTransform
    {
        /// <summary>
        /// The list starts empty, so entries logged before the first RegisterObserver call reach no
        /// one. An observer registered twice receives each entry twice.
        /// </summary>
        private readonly List<ILogObserver> observers = new List<ILogObserver>();

        internal void RegisterObserver(ILogObserver observer)
        {
            observers.Add(observer);
        }

        protected void LogInfo(string message, string heading, LogEntrySignificance significance = LogEntrySignificance.None)
        {
            Log(new LogEntry(LogLevel.Information, heading, message, significance));
        }

        protected void LogWarning(string message, string heading)
        {
            Log(new LogEntry(LogLevel.Warning, heading, message, LogEntrySignificance.None));
        }

        protected void LogError(string message, string heading)
        {
            Log(new LogEntry(LogLevel.Error, heading, message, LogEntrySignificance.None));
        }

        private void Log(LogEntry entry)
        {
            // An observer that throws ends the loop, so the observers after it miss that entry,
            // and the exception reaches the caller of the log helper.
            foreach (var observer in observers)
            {
                observer.Log(entry);
            }
        }
    }
}
