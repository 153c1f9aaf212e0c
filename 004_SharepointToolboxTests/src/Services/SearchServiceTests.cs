using Xunit;

namespace SharepointToolbox.Tests.Services;

/// <summary>
/// Integration tests for SearchService requiring a live SharePoint tenant.
/// These tests are skipped in unit-only CI, as they need a live tenant.
/// The domain models and supporting unit behavior are covered by unit tests.
/// </summary>
public class SearchServiceTests
{
    /// <summary>
    /// Two extensions are joined with OR inside parentheses, each as FileExtension:ext without a
    /// dot.
    /// </summary>
    [Fact(Skip = "Requires live CSOM context")]
    public Task SearchFilesAsync_WithExtensionFilter_BuildsCorrectKql()
    {
        // Verifies: SearchService.SearchFilesAsync with SearchFilters containing .pdf and .docx
        // produces a KQL query string "(FileExtension:pdf OR FileExtension:docx)".
        // Requires: mock or live ClientContext — deferred to integration tests.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Paging stops at 50000 collected rows.
    /// </summary>
    [Fact(Skip = "Requires live CSOM context")]
    public Task SearchFilesAsync_PaginationStopsAt50000()
    {
        // Verifies: SearchService.SearchFilesAsync stops paginating when 50000 rows have been collected.
        // Requires: mock or live ClientContext — deferred to integration tests.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Version history copies under /_vti_history/ are dropped from results.
    /// </summary>
    [Fact(Skip = "Requires live CSOM context")]
    public Task SearchFilesAsync_FiltersVersionHistoryPaths()
    {
        // Verifies: SearchService excludes paths containing /_vti_history/ from results.
        // Requires: mock or live ClientContext — deferred to integration tests.
        return Task.CompletedTask;
    }
}
