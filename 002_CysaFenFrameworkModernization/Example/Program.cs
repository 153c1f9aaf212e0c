/*
 * Writes the tenant JSON to a temporary file and points SHAREPOINT_TENANT_FILE at it before any
 * ClientContext is made. It then runs six printed sections in order: external image import, inline
 * image transformation, media web part mapping, enterprise wiki preparation checks, ratings and
 * sidebar. Every transform logs to one ConsoleObserver. The importer built in the first section is
 * handed to the inline transformation, so the external banner there goes through the same importer
 * and its AssetService. Both ClientContext sections sign their requests through SignedIn.
 */
using CysaFen.Core;
using CysaFen.Core.Model.SharePoint;
using CysaFen.Framework.Modernization.Functions;
using CysaFen.Framework.Modernization.Publishing;
using CysaFen.Framework.Modernization.Telemetry;
using CysaFen.Framework.Modernization.Transform;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace CysaFen.Framework.Modernization.Example
{
    /// <summary>
    /// Runs each job of the library on input made here, through the stubs, and prints what came
    /// back. The SharePoint stand-in reads the tenant written below.
    /// </summary>
    internal static class Program
    {
        private const string Site = "https://contoso.sharepoint.com/sites/wiki";

        /// <summary>
        /// One site with a Pages list of two items: the first has ratings fields, and the second
        /// has only a FileRef. One subweb holds a Videos list with a folder item (FSObjType 1) that
        /// names its default encoding file, followed by that file's item.
        /// </summary>
        private const string Tenant = """
            { "sites": [{ "id": "11111111-0000-0000-0000-000000000001", "url": "https://contoso.sharepoint.com/sites/wiki", "title": "Wiki", "webTemplate": "ENTERWIKI",
              "lists": [{ "id": "11111111-0000-0000-0000-000000000002", "title": "Pages", "url": "/sites/wiki/Pages", "items": [
                { "fields": { "FileRef": "/sites/wiki/Pages/Home.aspx", "Ratings": "4,5,", "RatingCount": 2, "AverageRating": 4.5,
                              "RatedBy": [{ "lookupId": 7, "lookupValue": "Alice" }, { "lookupId": 9, "lookupValue": "Bob" }] } },
                { "fields": { "FileRef": "/sites/wiki/Pages/Home-modern.aspx" } }] }],
              "webs": [{ "id": "11111111-0000-0000-0000-000000000003", "url": "https://contoso.sharepoint.com/sites/wiki/media", "title": "Media",
                "lists": [{ "id": "11111111-0000-0000-0000-000000000004", "title": "Videos", "url": "/sites/wiki/media/Videos", "items": [
                  { "fields": { "FileRef": "/sites/wiki/media/Videos/Intro", "FSObjType": 1, "ContentTypeId": "0x0120D520A80800AB",
                                "VideoSetDefaultEncoding": "/sites/wiki/media/Videos/Intro/intro.mp4" } },
                  { "fields": { "FileRef": "/sites/wiki/media/Videos/Intro/intro.mp4", "UniqueId": "11111111-0000-0000-0000-000000000005",
                                "Author": { "lookupId": 7, "lookupValue": "Alice" } } }] }] }] }] }
            """;

        /// <summary>
        /// The SharePoint stand-in answers only requests that carry a bearer token.
        /// </summary>
        private static ClientContext SignedIn(string url)
        {
            var context = new ClientContext(url);
            // The header is set on each request just before it is sent. Contexts made from this
            // one with ClientContextExtensions.Clone raise these same handlers, so they carry the
            // header too.
            context.ExecutingWebRequest += (sender, args) => args.WebRequestExecutor.RequestHeaders["Authorization"] = "Bearer example-token";
            return context;
        }

        private static void Main()
        {
            // The file has a fixed name in the temp folder and is overwritten on every run.
            var tenantFile = Path.Combine(Path.GetTempPath(), "modernization-example-tenant.json");
            System.IO.File.WriteAllText(tenantFile, Tenant);
            Environment.SetEnvironmentVariable("SHAREPOINT_TENANT_FILE", tenantFile);
            var log = new List<ILogObserver> { new ConsoleObserver() };

            Console.WriteLine("== External image import");
            // AssetService.Execute is passed as the request function, so every request the
            // importer makes is echoed and answered by that one instance.
            var importer = new ExternalImageImporter(new Uri(Site), 1, "Home.aspx", new AssetService().Execute, log);
            var banner = new Uri("https://images.example.com/banner.png");
            Console.WriteLine($"first import:  {importer.Import(banner)}");
            // The same URL is imported twice with one importer; any requests made by either call
            // are printed above that call's result.
            Console.WriteLine($"second import: {importer.Import(banner)} (from the importer's cache)");

            Console.WriteLine("== Inline image transformation");
            var page = new Page(EditorType.CK5);
            // Internal images map to SitePages/Images plus their last path segment, slash
            // included: /sites/wiki/PublishingImages/logo.png becomes
            // /sites/wiki/SitePages/Images/logo.png. The second mapping returns the URL unchanged.
            var transformator = new InlineImageTransformator(page, new Uri(Site + "/Pages/Home.aspx"),
                url => "/sites/wiki/SitePages/Images" + url.AbsolutePath.Substring(url.AbsolutePath.LastIndexOf('/')), url => url, log,
                importExternalImage: importer.Import);
            // The first paragraph has an internal image with width, height and float style between
            // two pieces of text. The second has an external image inside a link to the same URL.
            var html = "<p>Welcome<img src=\"/sites/wiki/PublishingImages/logo.png\" width=\"120\" height=\"60\" style=\"float:right\">to the wiki</p>" +
                       "<p><a href=\"https://images.example.com/banner.png\"><img src=\"https://images.example.com/banner.png\" alt=\"Banner\"></a></p>";
            // Two passes: the first pass's output is fed back in with externalImagesOnly, and only
            // the second pass's result is printed.
            var internalDone = transformator.Transform(html);
            Console.WriteLine(transformator.Transform(internalDone, externalImagesOnly: true));

            Console.WriteLine("== Media web part mapping");
            using (var context = SignedIn(Site))
            {
                var mapping = new MediaWebPartMapping(context, null, null, log);
                // Resolves a path in the subweb's Videos list. The result is indexed by string
                // keys and printed as key=value pairs.
                var file = mapping.ResolveConfiguration(null, null, Site + "/media/Videos/Intro", false);
                Console.WriteLine(string.Join(", ", file.Select(p => $"{p.Key}={p.Value}")));
                Console.WriteLine(mapping.ToFileProperties(file["ResolvedMediaSource"], file["ResolvedMediaSource"]));
                // This call passes iframe HTML instead of a path, and only its MediaEmbedJson
                // entry is printed.
                var embed = mapping.ResolveConfiguration(null, "<iframe src=\"https://videos.example.com/embed/42\" width=\"640\" height=\"100%\" allowfullscreen></iframe>", null, false);
                Console.WriteLine(embed["MediaEmbedJson"]);
            }

            Console.WriteLine("== Enterprise wiki page preparation checks");
            var preparation = new EnterpriseWikiPagePreparation();
            var prepared = 0;
            // EnsureReady runs twice with identical arguments and a counting callback. The printed
            // count shows how many of the two calls invoked it.
            for (var i = 0; i < 2; i++)
            {
                preparation.EnsureReady(Guid.Empty, Guid.Empty, "ENTERWIKI", false, true, () => prepared++);
            }
            Console.WriteLine($"web prepared {prepared} time(s) for two pages");
            // The layout URL carries a query string, so the check is shown on a URL that does not
            // end in .aspx.
            Console.WriteLine($"EnterpriseWiki.aspx?x=1 is an enterprise wiki layout: {EnterpriseWikiPagePreparation.IsEnterpriseWikiPage(null, "/_catalogs/masterpage/EnterpriseWiki.aspx?x=1")}");
            try
            {
                // Both schemas share a field ID and name but differ in type, UserMulti against
                // Note. Only InvalidOperationException is caught and printed; any other exception
                // ends the program.
                EnterpriseWikiPagePreparation.ValidateFieldSchema("<Field ID='{4d64b067-08c3-43dc-a87b-8b8e01673313}' Name='RatedBy' Type='UserMulti'/>",
                    "<Field ID='{4d64b067-08c3-43dc-a87b-8b8e01673313}' Name='RatedBy' Type='Note'/>");
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine($"conflicting column: {ex.Message}");
            }

            Console.WriteLine("== Enterprise wiki ratings");
            using (var context = SignedIn(Site))
            {
                // In the tenant above, the root web's only list is Pages, so one query of up to 10
                // items returns its two items.
                var items = context.Web.Lists.First().GetItems(CamlQuery.CreateAllItemsQuery(10));
                context.Load(items);
                context.ExecuteQuery();
                // The first item has voter lookup IDs 7 and 9 and Ratings "4,5,", whose two scores
                // average 4.5, matching its AverageRating.
                var ratings = EnterpriseWikiRatings.Read(items.First());
                Console.WriteLine($"read: voters {string.Join(",", ratings.Voters.Select(v => v.LookupId))}, scores {string.Join(",", ratings.Scores)}, average {ratings.Average}");
                // Each voter's lookup ID is shifted by 100, so 7 and 9 become 107 and 109 in the
                // mapped copy.
                var mapped = ratings.MapVoters(v => new FieldUserValue { LookupId = v.LookupId + 100, LookupValue = v.LookupValue });
                var target = items.Last();
                // The last item, the page without ratings, receives the mapped values. The print
                // then casts RatedBy back to FieldUserValue[].
                mapped.CopyTo(target);
                Console.WriteLine($"copied: RatedBy {string.Join(",", ((FieldUserValue[])target["RatedBy"]).Select(v => v.LookupId))}, Ratings {target["Ratings"]}, RatingCount {target["RatingCount"]}, AverageRating {target["AverageRating"]}");
            }

            Console.WriteLine("== Enterprise wiki sidebar");
            var wiki = new Page(EditorType.CK5);
            // One two-column section, with one text web part added to each of its columns below.
            wiki.AddSection(CanvasSectionTemplate.TwoColumn, 1);
            foreach (var column in wiki.Sections[0].Columns)
            {
                wiki.AddControl(wiki.NewWebPart(new PageComponent { Id = "text" }), column, 1);
            }
            // Called twice in a row. The print below lists every section, column and control, so
            // any extra sidebar from the second call would show there.
            EnterpriseWikiSidebar.Ensure(wiki);
            EnterpriseWikiSidebar.Ensure(wiki);
            foreach (var section in wiki.Sections)
            {
                // Vertical section columns are marked, and each control prints as sidebar or as
                // its WebPartId. Cast throws if a control is not an IPageWebPart.
                Console.WriteLine($"section {section.Order} {section.Type}: " + string.Join(" | ", section.Columns.Select(c =>
                    (c.IsVerticalSectionColumn ? "vertical: " : "") + string.Join(", ", c.Controls.Cast<IPageWebPart>().Select(p => EnterpriseWikiSidebar.IsSidebar(p) ? "sidebar" : p.WebPartId)))));
            }
        }

        private sealed class ConsoleObserver : ILogObserver
        {
            /// <summary>
            /// Prints only level and message; Heading and Significance are not shown.
            /// </summary>
            public void Log(LogEntry entry) => Console.WriteLine($"  [{entry.Level}] {entry.Message}");
        }

        /// <summary>
        /// Answers like the page-asset service: one asset folder for the page, created by the first
        /// import.
        /// </summary>
        private sealed class AssetService
        {
            private const string Folder = "/sites/wiki/SiteAssets/SitePages/Home";
            /// <summary>
            /// File names added so far, in order. They last as long as this instance, which the
            /// importer keeps for the whole of Main.
            /// </summary>
            private readonly List<string> files = new List<string>();

            internal string Execute(HttpMethod method, string url)
            {
                Console.WriteLine($"  {method} {url.Substring(0, Math.Min(url.Length, 110))}...");
                if (url.Contains("/GetOrCreateAssetFolder"))
                {
                    // The value is empty until the first file is added and is the folder path
                    // afterwards.
                    return $"{{\"value\":\"{(files.Count == 0 ? "" : Folder)}\"}}";
                }
                if (url.Contains("/AddImageFromExternalUrl"))
                {
                    // imageFileName is taken from the URL and .png appended, so
                    // imageFileName='banner' is stored as banner.png and returned under Folder.
                    files.Add(Regex.Match(url, "imageFileName='([^']+)'").Groups[1].Value + ".png");
                    return $"{{\"ServerRelativeUrl\":\"{Folder}/{files[^1]}\"}}";
                }
                // Any other request counts as a name lookup. The quoted Name value in the filter
                // is the key, and files named the key plus a dot come back as rows; key banner
                // matches banner.png. No match gives an empty value array.
                var key = Regex.Match(Uri.UnescapeDataString(url), "Name eq '([^']+)'").Groups[1].Value;
                var rows = files.Where(name => name.StartsWith(key + ".", StringComparison.Ordinal)).Select(name => $"{{\"Name\":\"{name}\",\"ServerRelativeUrl\":\"{Folder}/{name}\"}}");
                return $"{{\"value\":[{string.Join(",", rows)}]}}";
            }
        }
    }
}
