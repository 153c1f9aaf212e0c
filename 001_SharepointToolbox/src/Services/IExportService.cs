using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

/// <summary>
/// Writes a tab's rows to a CSV file under the given headers.
/// </summary>
public interface IExportService
{
    Task<Result> ExportCsvAsync(IEnumerable<string[]> rows, string path, string[] headers);
}
