namespace SharepointToolbox.Core.Models;

/// <summary>
/// Subsites come parent before child, in the order the site lists them.
/// </summary>
public record SiteEnumeration(SiteInfo MainSite, IReadOnlyList<SiteInfo> Subsites);
