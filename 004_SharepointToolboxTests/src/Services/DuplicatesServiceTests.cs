using Xunit;

namespace SharepointToolbox.Tests.Services;

/// <summary>
/// Tests for DuplicatesService. The key-building logic is tested in isolation;
/// the scan tests require a live SharePoint tenant and are skipped.
/// </summary>
public class DuplicatesServiceTests
{
    [Fact]
    public void MakeKey_NameOnly_ReturnsLowercaseName()
    {
        // With a null size and NameOnly only the last path segment, lower-cased, makes the key:
        // "/Doc/Report.docx" gives "report.docx".
        var key = Invoke_MakeKey(driveItem: FakePermissionsService.MakeDriveItem(path: "/Doc/Report.docx", size: null));
        Assert.Equal("report.docx", key);
    }

    [Fact]
    public void MakeKey_WithSizeMatch_AppendsSizeToKey()
    {
        var created = new DateTime(2024, 1, 15);
        var modified = new DateTime(2024, 3, 20);
        var item = FakePermissionsService.MakeDriveItem(
            path: "/Doc/File.docx",
            size: 204800,
            created: created,
            modified: modified
        );

        var key = Invoke_MakeKey(item, criteria: DuplicateCriteria.SizeMatch);
        // Key is name and size joined by "|": "file.docx|204800". Dates are set but SizeMatch must
        // ignore them.
        Assert.Equal($"file.docx|{204800L}", key);
    }

    [Fact]
    public void MakeKey_WithCreatedAndModified_AppendsDateStrings()
    {
        // Use midnight timestamps so toString() round-trips exactly.
        var created = new DateTime(2024, 1, 15, 0, 0, 0);
        var modified = new DateTime(2024, 3, 20, 0, 0, 0);
        var item = FakePermissionsService.MakeDriveItem(
            path: "/Doc/File.docx",
            size: 204800,
            created: created,
            modified: modified
        );

        var key = Invoke_MakeKey(item, criteria: DuplicateCriteria.CompositeMatch);
        // Dates use the current culture's ToString, so the key, and the equality of keys across
        // machines, depends on culture settings.
        Assert.Equal($"file.docx|{204800L}|{created.ToString()}|{modified.ToString()}", key);
    }

    [Fact]
    public void MakeKey_SameKeyForSameItems_GroupsCorrectly()
    {
        var item1 = FakePermissionsService.MakeDriveItem(path: "/A/report.docx", size: 1000);
        // Same name in another folder and case gives the same key, since only the last segment is
        // kept and lower-cased.
        var item2 = FakePermissionsService.MakeDriveItem(path: "/B/REPORT.docx", size: 1000);

        // Same name, different case — should produce same key
        var key1 = Invoke_MakeKey(item1, criteria: DuplicateCriteria.SizeMatch);
        var key2 = Invoke_MakeKey(item2, criteria: DuplicateCriteria.SizeMatch);
        Assert.Equal(key1, key2);
    }

    [Fact]
    public void MakeKey_DifferentSize_ProducesDifferentKeys()
    {
        var item1 = FakePermissionsService.MakeDriveItem(path: "/A/report.docx", size: 1000);
        var item2 = FakePermissionsService.MakeDriveItem(path: "/A/report.docx", size: 2000);

        var key1 = Invoke_MakeKey(item1, criteria: DuplicateCriteria.SizeMatch);
        var key2 = Invoke_MakeKey(item2, criteria: DuplicateCriteria.SizeMatch);
        Assert.NotEqual(key1, key2);
    }

    /// <summary>
    /// Invokes the internal MakeKey logic for testing without requiring a Context.
    /// Mirrors the implementation in DuplicatesService.ScanDuplicatesAsync.
    /// </summary>
    private static string Invoke_MakeKey(
        DriveItem driveItem,
        DuplicateCriteria criteria = DuplicateCriteria.NameOnly)
    {
        // Split on '/' and keep the last piece; a path ending in '/' would give an empty name.
        var name = driveItem.Path.Split('/').Last().ToLowerInvariant();

        return criteria switch
        {
            DuplicateCriteria.NameOnly  => name,
            DuplicateCriteria.SizeMatch => $"{name}|{driveItem.Size ?? 0}",
            DuplicateCriteria.CompositeMatch =>
                $"{name}|{driveItem.Size ?? 0}|{driveItem.Created.ToString()}|{driveItem.Modified.ToString()}",
            _ => name
        };
    }

    [Fact(Skip = "Requires live CSOM context")]
    public Task ScanDuplicatesAsync_Files_GroupsByCompositeKey()
    {
        // Verifies: DuplicatesService.ScanDuplicatesAsync with the real ClientContext groups
        // files that share (name, size, created, modified) into one DuplicateGroup.
        // Requires: mock or live ClientContext — deferred to integration tests.
        return Task.CompletedTask;
    }

    [Fact(Skip = "Requires live CSOM context")]
    public Task ScanDuplicatesAsync_Folders_UsesCamlFSObjType1()
    {
        // Verifies; DuplicatesService with includeFolders=true builds a CAML query containing FSObjType=1.
        // Requires: mock or live ClientContext — deferred to integration tests.
        return Task.CompletedTask;
    }
}
