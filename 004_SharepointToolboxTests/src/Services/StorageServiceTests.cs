/*
 * Holds two skipped placeholder tests for CollectStorageAsync, which needs a live CSOM context,
 * and two runnable checks on StorageNode.VersionSizeBytes.
 */
using SharepointToolbox.Core.Models;
using SharepointToolbox.Services;
using Xunit;

namespace SharepointToolbox.Tests.Services;

public class StorageServiceTests
{
    // Integration test stubs for CollectStorageAsync — require live CSOM context.
    [Fact(Skip = "Requires live CSOM context")]
    public Task CollectStorageAsync_ReturnsLibraryNodes_ForDocumentLibraries() => Task.CompletedTask;

    [Fact(Skip = "Requires live CSOM context")]
    public Task CollectStorageAsync_WithFolderDepth1_ReturnsSubfolderNodes() => Task.CompletedTask;

    [Fact]
    public void StorageNode_VersionSizeBytes_IsNonNegative()
    {
        var node = new StorageNode { Name = "Library A", TotalSizeBytes = 0 };
        Assert.True(node.VersionSizeBytes >= 0);
    }

    [Fact]
    public void StorageNode_VersionSizeBytes_IsCorrectWhenPositive()
    {
        // With only TotalSizeBytes set, VersionSizeBytes is expected to equal it: 1024 gives 1024
        // here, and 0 gives a non-negative value above.
        var node = new StorageNode { Name = "Library B", TotalSizeBytes = 1024 };
        Assert.Equal(1024L, node.VersionSizeBytes);
    }
}
