/*
 * Tests the page modernization helpers by their results. The areas covered are inline images
 * turned into CK5 image blocks, external images imported into the site, media web parts mapped or
 * refused, enterprise wiki preparation and field schemas, ratings copied between items, and the
 * wiki sidebar. The class is itself the ILogObserver handed to the image transformator, so
 * transform warnings land in its log list. The importer's request delegate counts its calls in
 * requests. xUnit builds a new instance for every test, so both start empty each time.
 */
using System.IO;
using CysaFen.Core;
using CysaFen.Core.Model.SharePoint;
using CysaFen.Framework.Modernization;
using CysaFen.Framework.Modernization.Functions;
using CysaFen.Framework.Modernization.Publishing;
using CysaFen.Framework.Modernization.Telemetry;
using CysaFen.Framework.Modernization.Transform;
using Microsoft.SharePoint.Client;
using SharepointToolbox.Authentication;
using Xunit;

namespace SharepointToolbox.Tests.Modernization;

public class ModernizationTests : ILogObserver
{
    /// <summary>
    /// Site is the base of every URL built here; Tax is the field type that the schema tests treat
    /// as the matching type.
    /// </summary>
    private const string Site = "https://contoso.sharepoint.com/sites/wiki", Tax = "TaxonomyFieldTypeMulti";
    private readonly List<LogEntry> log = [];
    /// <summary>
    /// Counts calls to the importer's request delegate; ExternalImage_IsImportedOnce reads it after
    /// two imports.
    /// </summary>
    private int requests;
    void ILogObserver.Log(LogEntry entry) => log.Add(entry);

    /// <summary>
    /// The URL mapper keeps only the last path segment under /a/, so /i/logo.png becomes
    /// /a/logo.png. External import always fails with a 503 ServiceException, and the size lookup
    /// always answers (0, 0), which the warning cases below depend on.
    /// </summary>
    private InlineImageTransformator Images(EditorType editor = EditorType.CK5) =>
        new(new Page(editor), new Uri(Site + "/Pages/Home.aspx"), u => "/a/" + u.Segments[^1], u => u, [this],
            importExternalImage: _ => throw new ServiceException(new ServiceError(503, "Busy")), systemImageSizeLookup: _ => (0, 0));

    [Fact]
    public void InlineImage_BecomesCk5Block()
    {
        // The image splits its paragraph. The text before it keeps the paragraph's id, the block
        // carries width 40 and height 20 from the style, float:right becomes Right and alt becomes
        // alttext, and the text after it opens a new plain paragraph.
        Assert.Equal("<p id=\"x\">a</p><div class=\"imagePlugin\" data-imageurl=\"/a/logo.png\" data-uploading=\"0\" data-alignment=\"Right\" data-width=\"40\" data-height=\"20\" data-alttext=\"L\" data-linkurl=\"\"></div><p>b</p>",
            Images().Transform("<p id=\"x\">a<img src=\"/i/logo.png\" style=\"width:40px;height:20px;float:right\" alt=\"L\">b</p>"));
        // Only CK5 pages take the image block; an Rte page refuses the transform outright.
        Assert.Throws<NotSupportedException>(() => Images(EditorType.Rte).Transform("<img src=\"a.png\">"));
    }

    /// <summary>
    /// The cases are: a blank src is dropped, leaving "&lt;p&gt;ab&lt;/p&gt;"; an http image with
    /// external import on is left as it was; a _layouts image whose size lookup gives (0, 0) is
    /// left as it was; and an https image whose import fails with 503 still gets a block that
    /// points at the external URL. The last argument is text the logged warning must contain.
    /// </summary>
    [Theory]
    [InlineData("<p>a<img src=\" \">b</p>", false, "<p>ab</p>", "whitespace-only")]
    [InlineData("<img src=\"http://img.test/a.png\">", true, null, "HTTPS")]
    [InlineData("<img src=\"/_layouts/15/images/icon.png\">", false, null, "dimensions")]
    [InlineData("<img src=\"https://img.test/a.png\">", true, "data-imageurl=\"https://img.test/a.png\"", "HTTP 503")]
    public void InlineImage_Unmigratable_IsDroppedKeptOrLinked(string html, bool external, string? expected, string warning)
    {
        // A null expectation means the input markup must come back unchanged.
        Assert.Contains(expected ?? html, Images().Transform(html, external));
        Assert.Contains(log, e => e.Level == LogLevel.Warning && e.Message.Contains(warning));
    }

    private static readonly Uri Img = new("https://img.test/a.png");

    /// <summary>
    /// The delegate answers by matching text in the request: "AssetFolder" gets a JSON value
    /// holding folder, "/Files?" gets listing, and anything else gets added. KEY is replaced with
    /// the image's key so that the answers name the file the importer expects.
    /// </summary>
    private ExternalImageImporter Importer(string folder, string listing, string added) =>
        new(new Uri(Site), 3, "Home.aspx", (_, request) =>
        {
            requests++;
            return (request.Contains("AssetFolder") ? $"{{\"value\":\"{folder}\"}}" : request.Contains("/Files?") ? listing : added).Replace("KEY", ExternalImageImporter.GetImageKey(Img));
        });

    [Fact]
    public void ExternalImage_IsImportedOnce()
    {
        var importer = Importer("", "", "{\"ServerRelativeUrl\":\"/p/KEY.png\"}");
        Assert.Equal($"/p/{ExternalImageImporter.GetImageKey(Img)}.png", importer.Import(Img));
        importer.Import(Img);
        // The second Import of the same URI sends no request, so the count stays at the two
        // requests made by the first import.
        Assert.Equal(2, requests);
    }

    /// <summary>
    /// The first case finds two entries in the folder listing; the second gets the upload back
    /// under a name other than the key. Both are refused with InvalidDataException.
    /// </summary>
    [Theory]
    [InlineData("/p", "{\"value\":[{},{}]}", "")]
    [InlineData("", "", "{\"ServerRelativeUrl\":\"/p/other.png\"}")]
    public void ExternalImage_AmbiguousOrRenamed_IsRefused(string folder, string listing, string added) =>
        Assert.Throws<InvalidDataException>(() => Importer(folder, listing, added).Import(Img));

    [Fact]
    public void VideoSet_MapsToFileWebPart()
    {
        using var context = AppOnlyAuthService.BuildClientContext("test-token", Site);
        var mapping = new MediaWebPartMapping(context, null, null, null);
        // A video set URL resolves to a file source, whose JSON points webAbsoluteUrl at the web
        // that holds the set (Site/media) rather than at the set itself.
        var source = mapping.ResolveConfiguration(null, null, Site + "/media/Videos/Intro", false)["ResolvedMediaSource"];
        var json = mapping.ToFileProperties(source, source);
        Assert.Contains($"\"webAbsoluteUrl\":\"{Site}/media\"", json);
        Assert.Contains("\"uniqueId\":\"5b1c0d1e-0000-4000-8000-000000000003\"", json);
    }

    /// <summary>
    /// The refused sources are an https iframe with an onload handler, an http iframe, a direct
    /// media file on another host, a path to a file inside the Intro set, and a path to a Gone set.
    /// Each throws NotAvailableAtTargetException.
    /// </summary>
    [Theory]
    [InlineData(null, "<iframe src=\"https://v.test/e\" onload=\"x()\"></iframe>", null)]
    [InlineData(null, "<iframe src=\"http://v.test/e\"></iframe>", null)]
    [InlineData("https://v.test/a.mp4", null, null)]
    [InlineData(null, null, Site + "/media/Videos/Intro/intro.mp4")]
    [InlineData(null, null, Site + "/media/Videos/Gone")]
    public void Media_Unsafe_IsSkipped(string? media, string? embed, string? videoSet)
    {
        using var context = AppOnlyAuthService.BuildClientContext("test-token", Site);
        Assert.Throws<NotAvailableAtTargetException>(() => new MediaWebPartMapping(context, null, null, null).ResolveConfiguration(media, embed, videoSet, false));
    }

    [Fact]
    public void Preparation_RunsOncePerWikiWeb()
    {
        var prep = new EnterpriseWikiPagePreparation();
        var runs = 0;
        Action count = () => runs++;
        // Only the web template, the page flag and the prepare action vary; the first two
        // arguments stay default and the fifth stays true.
        void Ensure(string web, bool page, Action prepare) => prep.EnsureReady(default, default, web, page, true, prepare);
        Ensure("STS", false, count);
        // The failing prepare shows that ENTERWIKI invokes it and that its IOException reaches the
        // caller. Of the three calls given count, exactly one runs it, so runs ends at 1.
        Assert.Throws<IOException>(() => Ensure("ENTERWIKI", false, () => throw new IOException()));
        Ensure("ENTERWIKI", false, count);
        Ensure("STS", true, count);
        Assert.Equal(1, runs);
        // Two identical multi-value taxonomy schemas pass the check.
        EnterpriseWikiPagePreparation.ValidateFieldSchema(Field(Tax), Field(Tax));
    }

    /// <summary>
    /// Builds a field schema with one Property element per binding name, all holding the same
    /// value.
    /// </summary>
    private static string Field(string type, string bindings = "SspId TermSetId TextField") =>
        $"<Field ID='{Guid.Empty}' Name='C' Type='{type}' Mult='TRUE'>" + string.Concat(bindings.Split(' ').Select(p =>
            $"<Property><Name>{p}</Name><Value>5b1c0d1e-0000-4000-8000-000000000009</Value></Property>")) + "</Field>";

    /// <summary>
    /// The first case is a Note field against the taxonomy field; the second has the taxonomy type
    /// but lacks the TermSetId binding.
    /// </summary>
    [Theory]
    [InlineData("Note", "SspId TermSetId TextField")]
    [InlineData(Tax, "SspId TextField")]
    public void FieldSchema_Conflicting_IsRefused(string type, string bindings) =>
        Assert.Throws<InvalidOperationException>(() => EnterpriseWikiPagePreparation.ValidateFieldSchema(Field(Tax), Field(type, bindings)));

    [Fact]
    public void Ratings_AreReadMappedAndCopied()
    {
        using var context = AppOnlyAuthService.BuildClientContext("test-token", Site);
        var item = context.Web.GetListItem("/sites/wiki/Pages/Home.aspx");
        // Each voter's lookup id is raised by 100; the assertion expects 107 and 109, so the
        // voters read from the item are 7 and 9.
        var ratings = EnterpriseWikiRatings.Read(item).MapVoters(v => new() { LookupId = v.LookupId + 100 });
        ratings.CopyTo(item);
        Assert.Equal([107, 109], ((FieldUserValue[])item["RatedBy"]!).Select(v => v.LookupId));
        // Mapping both voters to lookup id 1 is refused.
        Assert.Throws<InvalidOperationException>(() => ratings.MapVoters(_ => new() { LookupId = 1 }));
    }

    /// <summary>
    /// RatingCount always equals the number of comma-separated scores. The cases are two voters
    /// with one score, one voter listed twice, an average of 3 for a lone score of 4, and a lone
    /// score of 6 that agrees with its average.
    /// </summary>
    [Theory]
    [InlineData(new[] { 7, 9 }, "4", 4.0)]
    [InlineData(new[] { 7, 7 }, "4,5", 4.5)]
    [InlineData(new[] { 7 }, "4", 3.0)]
    [InlineData(new[] { 7 }, "6", 6.0)]
    public void Ratings_VotersScoresDisagreeing_AreRefused(int[] voters, string scores, double average) =>
        Assert.Throws<InvalidOperationException>(() => EnterpriseWikiRatings.Read(new Dictionary<string, object>
        {
            ["RatedBy"] = voters.Select(id => new FieldUserValue { LookupId = id }).ToArray(),
            ["Ratings"] = scores, ["RatingCount"] = scores.Split(',').Length, ["AverageRating"] = average
        }));

    [Fact]
    public void Sidebar_TakesFirstSectionsPlaceOnce()
    {
        var page = new Page(EditorType.CK5);
        // The section order numbers are 1 and 2; the web part sits in the second section's second
        // column at order 3.
        page.AddSection(CanvasSectionTemplate.OneColumnFullWidth, 1);
        page.AddSection(CanvasSectionTemplate.TwoColumn, 2);
        var part = page.NewWebPart(new());
        page.AddControl(part, page.Sections[1].Columns[1], 3);
        EnterpriseWikiSidebar.Ensure(page);
        EnterpriseWikiSidebar.Ensure(page);
        var section = page.Sections[1];
        // After Ensure runs twice, the section at index 1 is TwoColumnVerticalSection with order
        // 2, and the existing web part is still in its second column at order 3.
        Assert.Equal((CanvasSectionTemplate.TwoColumnVerticalSection, 2, section.Columns[1], 3), (section.Type, section.Order, part.Column, part.Order));
        var sidebar = (IPageWebPart)section.VerticalSectionColumn!.Controls.Single();
        // Adds a second web part with the sidebar's id and properties in another column; Ensure
        // then refuses the page rather than settling on one of the two.
        page.AddControl(page.NewWebPart(new() { Id = sidebar.WebPartId, Manifest = $$"""{"preconfiguredEntries":[{"properties":{{sidebar.Properties}}}]}""" }), part.Column!, 1);
        Assert.Throws<InvalidOperationException>(() => EnterpriseWikiSidebar.Ensure(page));
    }
}
