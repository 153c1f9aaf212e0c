/*
 * Decides whether a web or page counts as Enterprise Wiki content, runs a caller-supplied
 * preparation step at most once per site and web pair, and checks field schema XML against an
 * expected definition. EnsureReady combines the web-template test and a page flag (which callers
 * can get from IsEnterpriseWikiPage), and only then calls the prepare delegate. The instance keeps
 * a set of prepared site and web pairs, so reusing one instance across pages is what avoids
 * repeated preparation. ValidateFieldSchema and HasExpectedFormVisibility parse field SchemaXml
 * strings with LINQ to XML and throw or return false when they disagree with the expected shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CysaFen.Core.Services;
using Microsoft.SharePoint.Client;

namespace CysaFen.Framework.Modernization.Publishing;

internal sealed class EnterpriseWikiPagePreparation
{
    internal const string CategoryFieldName = "Wiki_x0020_Page_x0020_Categories";
    internal static readonly Guid SitePagesFeatureId = new("b6917cb1-93a0-4b97-a84d-7cf49975d4ec");
    private static readonly (Guid Id, string Name, string Type)[] RatingFields = {
        (new Guid("4d64b067-08c3-43dc-a87b-8b8e01673313"), "RatedBy", "UserMulti"),
        (new Guid("434f51fb-ffd2-4a0e-a03b-ca3131ac67ba"), "Ratings", "Note"),
        (new Guid("b1996002-9167-45e5-a4df-b2c41c6723c7"), "RatingCount", "RatingCount"),
        (new Guid("5a14d1ab-1513-48c7-97b3-657a5ba6c742"), "AverageRating", "AverageRating") };
    private readonly HashSet<(Guid SiteId, Guid WebId)> preparedWebs = new();

    /// <summary>
    /// Exact, case-insensitive match against either template name; a null template yields false
    /// because string.Equals with one null argument returns false.
    /// </summary>
    internal static bool IsEnterpriseWikiWeb(string webTemplate) =>
        string.Equals(webTemplate, "ENTERWIKI", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(webTemplate, "ESWIKI", StringComparison.OrdinalIgnoreCase);

    internal static bool IsEnterpriseWikiPage(string contentTypeId, string pageLayoutUrl)
    {
        // A null content type ID makes the null-conditional yield null, which is not equal to
        // true, so the check falls through to the layout file name.
        if (contentTypeId?.StartsWith("0x010100C568DB52D9D0A14D9B2FDCC96666E9F2007948130EC3DB064584E219954237AF39004C1F8B46085B4D22B1CDC3DE08CFFB9C", StringComparison.OrdinalIgnoreCase) == true)
        {
            return true;
        }

        // Drops any query or fragment, e.g. "/x/EnterpriseWiki.aspx?v=1#top" becomes
        // "/x/EnterpriseWiki.aspx"; a null URL becomes empty, and splitting an empty string still
        // gives one element, so [0] is in range.
        var pageLayoutFile = (pageLayoutUrl ?? string.Empty).Split(['?', '#'])[0];
        // With no slash LastIndexOf returns -1, so the slice starts at 0 and the whole string is
        // the file name.
        var fileName = pageLayoutFile[(pageLayoutFile.LastIndexOf('/') + 1)..];
        return string.Equals(fileName, "EnterpriseWiki.aspx", StringComparison.OrdinalIgnoreCase);
    }

    internal void EnsureReady(Guid siteId, Guid webId, string webTemplate, bool isEnterpriseWikiPage, bool enableEnterpriseWikiCapabilities, Action prepare)
    {
        // Nothing is prepared when the capability is switched off or when neither the web template
        // nor the page qualifies.
        if (!enableEnterpriseWikiCapabilities ||
            (!IsEnterpriseWikiWeb(webTemplate) && !isEnterpriseWikiPage))
        {
            return;
        }

        var key = (siteId, webId);
        if (preparedWebs.Contains(key))
        {
            return;
        }

        // The pair is recorded only after prepare returns, so if prepare throws the web stays
        // unmarked and the next call runs prepare again.
        prepare();
        preparedWebs.Add(key);
    }

    private static ContentType GetSitePageContentType(List library) =>
        library.ContentTypes.FirstOrDefault(c => string.Equals(c.Id.StringValue, "0x0101009D1CB255DA76424F860D91F20E6C4118", StringComparison.OrdinalIgnoreCase) ||
                                                string.Equals(c.Parent.Id.StringValue, "0x0101009D1CB255DA76424F860D91F20E6C4118", StringComparison.OrdinalIgnoreCase)) ??
        throw new InvalidOperationException("SitePages must contain the native modern Site Page content type.");

    private static void ValidateExistingFields(List library, IEnumerable<Field> requiredFields)
    {
        foreach (var source in requiredFields)
        {
            foreach (var existing in library.Fields.Where(f => f.Id == source.Id ||
                                                               string.Equals(f.InternalName, source.InternalName, StringComparison.OrdinalIgnoreCase)))
            {
                ValidateFieldSchema(source.SchemaXmlWithResourceTokens, existing.SchemaXmlWithResourceTokens);
            }
        }
    }

    /// <summary>
    /// IDs are compared as parsed GUIDs, so differences in letter case or brace formatting do not
    /// count; names are compared case-insensitively and types ordinally. A missing ID attribute
    /// makes Guid.Parse throw instead of producing the conflict message.
    /// </summary>
    internal static void ValidateFieldSchema(string expectedSchema, string actualSchema)
    {
        var expected = System.Xml.Linq.XElement.Parse(expectedSchema);
        var actual = System.Xml.Linq.XElement.Parse(actualSchema);
        if (Guid.Parse((string)expected.Attribute("ID")!) != Guid.Parse((string)actual.Attribute("ID")!) ||
            !string.Equals((string)expected.Attribute("Name")!, (string)actual.Attribute("Name")!, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals((string)expected.Attribute("Type")!, (string)actual.Attribute("Type")!, StringComparison.Ordinal))
        {
            throw new InvalidOperationException($"Conflicting SitePages column '{(string)expected.Attribute("Name")}': field ID, internal name and native type must match the site column.");
        }

        // For multi-value taxonomy columns, SspId, TermSetId and TextField must each be a
        // non-empty GUID on both sides and must match.
        if ((string)expected.Attribute("Type") == "TaxonomyFieldTypeMulti")
        {
            foreach (var property in new[] { "SspId", "TermSetId", "TextField" })
            {
                if (RequireTaxonomyGuid(expected, property) != RequireTaxonomyGuid(actual, property))
                {
                    throw new InvalidOperationException($"Conflicting SitePages category binding '{property}'.");
                }
            }
            // AnchorId is optional: an absent or unparsable value becomes Guid.Empty, so two
            // absent anchors match, but an absent anchor and a set anchor conflict.
            Guid.TryParse(GetTaxonomyProperty(expected, "AnchorId"), out var expectedAnchor);
            Guid.TryParse(GetTaxonomyProperty(actual, "AnchorId"), out var actualAnchor);
            if (expectedAnchor != actualAnchor)
            {
                throw new InvalidOperationException("Conflicting SitePages category binding 'AnchorId'.");
            }
            // Only the actual schema's Mult attribute is checked; an absent attribute reads as
            // null and fails.
            if (!string.Equals((string)actual.Attribute("Mult"), "TRUE", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("The SitePages category column must support multiple values.");
            }
        }
    }

    /// <summary>
    /// The category column must be shown on both the new and edit forms, and any other column must
    /// be hidden on both; a missing attribute reads as null and fails either way.
    /// </summary>
    internal static bool HasExpectedFormVisibility(string fieldSchema, bool isCategory)
    {
        var schema = System.Xml.Linq.XElement.Parse(fieldSchema);
        var expected = isCategory ? "TRUE" : "FALSE";
        return string.Equals((string)schema.Attribute("ShowInEditForm"), expected, StringComparison.OrdinalIgnoreCase) &&
               string.Equals((string)schema.Attribute("ShowInNewForm"), expected, StringComparison.OrdinalIgnoreCase);
    }

    private static Guid RequireTaxonomyGuid(System.Xml.Linq.XElement schema, string propertyName)
    {
        if (!Guid.TryParse(GetTaxonomyProperty(schema, propertyName), out var value) || value == Guid.Empty)
        {
            throw new InvalidOperationException($"The category column requires a valid '{propertyName}' binding.");
        }
        return value;
    }

    /// <summary>
    /// Takes the first Property descendant whose Name child equals propertyName and returns its
    /// Value text, or null when either element is absent.
    /// </summary>
    private static string GetTaxonomyProperty(System.Xml.Linq.XElement schema, string propertyName) =>
        (string)schema.Descendants("Property").FirstOrDefault(p => (string)p.Element("Name") == propertyName)?.Element("Value");
}
