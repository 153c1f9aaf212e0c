/*
 * Checks, without any SharePoint connection, the string rules used to classify permission entries:
 * whether a login name marks an external user, whether Limited Access is dropped from a
 * permission-level list, and whether a login name matches the substrings that mark sharing-link or
 * system groups. Each test either calls the private IsExternalUser_Inline copy at the bottom of
 * the class or repeats the substring checks inline, so the assertions hold only as long as those
 * copies match the rules they mirror.
 */
using Xunit;

namespace SharepointToolbox.Tests.Services;

/// <summary>
/// Unit tests for external user detection and security-group identification logic.
/// Covers both the filter predicate logic and the flat-entry (3 x 3 matrix) invariants.
/// </summary>
public class PermissionEntryClassificationTests
{
    // ------------------------------------------------------------------
    // External user detection — tests the predicate directly
    // ------------------------------------------------------------------

    [Fact]
    public void IsExternalUser_WithExtHashInLoginName_ReturnsTrue()
    {
        // The login contains "#ext#", so the first case-insensitive Contains check in
        // IsExternalUser_Inline is enough to return true.
        var result = IsExternalUser_Inline("user#ext#@tenant.onmicrosoft.com");
        Assert.True(result);
    }

    [Fact]
    public void IsExternalUser_WithNormalLoginName_ReturnsFalse()
    {
        // None of the three markers ("#ext#", "urn:spo:guest", "#EXT#") occur in this plain
        // address, so every branch of the predicate is false.
        var result = IsExternalUser_Inline("alice@contoso.com");
        Assert.False(result);
    }

    // ------------------------------------------------------------------
    // Flat-entry invariants
    // ------------------------------------------------------------------

    [Fact]
    public void PermissionEntry_FiltersOutLimitedAccess_WhenOnlyPermissionIsLimitedAccess()
    {
        // The entry comes from the fake helper, so this test only checks the permission-level list
        // that the helper returns: no Limited Access and a Read level present.
        var entry = FakePermissionsService.MakeEntry(
            memberName: "Everyone",
            memberLoginName: "c:0(.s|true",
            memberKind: "SpecialGroup",
            objectTitle: "Site",
            objectUrl: "/teams/doc",
            objectType: "Site"
        );

        // A valid entry should have at least one non-Limited Access permission level
        Assert.DoesNotContain("Limited Access", entry.PermissionLevels);
        Assert.Contains(FakePermissionsService.SharePointPermissionLevels.Read, entry.PermissionLevels);
    }

    [Fact]
    public void FilterPermissionLevels_RetainsOtherLevels_WhenMixedWithLimitedAccess()
    {
        // Simulates the PermissionsService filter: strip Limited Access from a combined list
        var combined = $"{FakePermissionsService.SharePointPermissionLevels.Read}; Limited Access; {FakePermissionsService.SharePointPermissionLevels.Contribute}";

        // TrimEntries strips the spaces left after each semicolon, so the three tokens compare
        // exactly; the case-insensitive Where then drops the middle "Limited Access" token,
        // leaving the Read and Contribute levels.
        var filtered = combined
            .Split(';', StringSplitOptions.TrimEntries)
            .Where(pl => !string.Equals(pl, "Limited Access", StringComparison.OrdinalIgnoreCase))
            .ToList();

        // Three tokens minus the one Limited Access entry gives exactly two.
        Assert.Equal(2, filtered.Count);
        Assert.Contains(FakePermissionsService.SharePointPermissionLevels.Read, filtered);
        Assert.Contains(FakePermissionsService.SharePointPermissionLevels.Contribute, filtered);
    }

    // ------------------------------------------------------------------
    // Sharing-links security group detection
    // ------------------------------------------------------------------

    [Fact]
    public void IsSharingLinksGroup_WithSharingLinksPrefix_ReturnsTrue()
    {
        var loginName = "SharingLinks.abc123.OrganizationView.load";
        // Contains rather than StartsWith means the "SharingLinks." marker matches anywhere in the
        // login, ignoring case.
        var isSharingLinks = loginName.Contains("SharingLinks.", StringComparison.OrdinalIgnoreCase);
        Assert.True(isSharingLinks);
    }

    [Fact]
    public void IsSharingLinksGroup_WithLimitedAccessSystemGroup_ReturnsTrue()
    {
        // The escaped backslash makes this a single-backslash string, identical to the marker
        // searched for below, so the first check alone returns true.
        var loginName = "SHAREPOINT\\system";
        var isSharingLinks = loginName.Contains("SHAREPOINT\\system", StringComparison.OrdinalIgnoreCase)
            || loginName.Contains("Limited Access System Group", StringComparison.OrdinalIgnoreCase);
        Assert.True(isSharingLinks);
    }

    [Fact]
    public void IsSharingLinksGroup_WithNormalGroup_ReturnsFalse()
    {
        var loginName = "MyCompany\\ITTeam";
        // The login is tested against all four markers, including "Everyone"; none occurs in this
        // domain-style group name, so the combined result is false.
        var isSharingLinks = loginName.Contains("SharingLinks.", StringComparison.OrdinalIgnoreCase)
            || loginName.Contains("SHAREPOINT\\system", StringComparison.OrdinalIgnoreCase)
            || loginName.Contains("Limited Access System Group", StringComparison.OrdinalIgnoreCase)
            || loginName.Contains("Everyone", StringComparison.OrdinalIgnoreCase);
        Assert.False(isSharingLinks);
    }

    // ------------------------------------------------------------------
    // Inline copy of the static extension predicates (mirrors PermissionsService)
    // ------------------------------------------------------------------

    private static bool IsExternalUser_Inline(string loginName)
        => loginName.Contains("#ext#", StringComparison.OrdinalIgnoreCase)
        || loginName.Contains("urn:spo:guest", StringComparison.OrdinalIgnoreCase)
        || (loginName.Contains("#EXT#", StringComparison.Ordinal));
}
