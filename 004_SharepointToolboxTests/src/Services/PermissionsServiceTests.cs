using Xunit;
using SharepointToolbox.Services;

namespace SharepointToolbox.Tests.Services;

/// <summary>
/// Unit tests for PermissionsService.
/// Note: ScanSiteAsync requires a real ClientContext (heavily tied to Web.*),
/// so full integration tests require a live SharePoint connection.
/// </summary>
public class PermissionsServiceTests
{
    /// <summary>
    /// Skipped: the scan needs a connected client context, so only its intended behaviour is
    /// recorded here.
    /// </summary>
    [Fact(Skip = "Requires live CSOM context")]
    public async Task ScanSiteAsync_ReturnsPermissionEntries_ForMockedSite()
    {
        // Verifies (via mocked ClientContext): ScanSiteAsync returns flat PermissionEntry items
        // for role assignments, group-sourced, and item-level permissions.
        // Requires: mock ClientContext, Web, Group, Role, RoleDefinition objects.
        // This test structure is defined but requires a real SharePoint context or
        // a complete CSOM mock — deferred to integration verification.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Records the rule that, with inherited permissions off, only items with unique role
    /// assignments are reported.
    /// </summary>
    [Fact(Skip = "Requires live CSOM context")]
    public async Task ScanSiteAsync_WithIncludeInheritedFalse_SkipsItemsWithoutUniquePermissions()
    {
        // Verifies: when includeInherited = false, items with HasUniqueRoleAssignments = false are skipped.
        await Task.CompletedTask;
    }
}
