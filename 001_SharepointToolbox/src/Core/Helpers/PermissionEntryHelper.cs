/*
 * Classifies principals by substrings of their login names, and removes Limited Access, in any
 * casing, from permission level lists.
 */
namespace SharepointToolbox.Core.Helpers;

public static class PermissionEntryHelper
{
    public static bool IsExternalUser(string loginName) =>
        loginName.Contains("#ext#", StringComparison.OrdinalIgnoreCase);

    public static IReadOnlyList<string> FilterPermissionLevels(IEnumerable<string> levels) =>
        levels.Where(l => !string.Equals(l, "Limited Access", StringComparison.OrdinalIgnoreCase)).ToList();

    /// <summary>
    /// Unlike the external-user test, this match is case-sensitive.
    /// </summary>
    public static bool IsSharingLinksGroup(string loginName) => loginName.Contains("SharingLinks");
}
