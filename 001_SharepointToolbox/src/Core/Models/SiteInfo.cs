/*
 * A site's URL and title, compared by value as a record.
 */
namespace SharepointToolbox.Core.Models;

public record SiteInfo(string Url, string Title);
