/*
 * Decides how a legacy Media web part is rebuilt on a modern page, and produces the JSON
 * properties for that web part. ResolveConfiguration runs first. It works out the media from a
 * page item, a video set or explicit values, and returns either an EMBED mapping with finished
 * Embed JSON or a FILE mapping with a server-relative path. For FILE, the caller then passes that
 * path and the transferred path to ToFileProperties, which loads the file and builds File web part
 * JSON. Both methods share the source-or-target context fallback. Every rejection goes through
 * MediaUnavailable, which logs a warning and yields the skip exception.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CysaFen.Framework.Modernization.Telemetry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CysaFen.Framework.Modernization.Functions
{
    /// <summary>Maps Media web parts to native Embed/File web parts and resolves media assets.</summary>
    internal sealed class MediaWebPartMapping : FunctionsBase
    {
        /// <summary>
        /// Optional context for the source site; when it is null, each method falls back to the
        /// target clientContext.
        /// </summary>
        private readonly ClientContext sourceClientContext;
        /// <summary>
        /// Read only when ResolveConfiguration is called with configureFromContext set.
        /// </summary>
        private readonly ListItem sourcePage;

        internal MediaWebPartMapping(ClientContext targetContext, ClientContext sourceContext, ListItem sourcePage, IList<ILogObserver> logObservers) : base(targetContext)
        {
            sourceClientContext = sourceContext;
            this.sourcePage = sourcePage;
            // Observers are registered before any method runs, so warnings logged by
            // MediaUnavailable reach them.
            if (logObservers != null) foreach (var observer in logObservers) RegisterObserver(observer);
        }

        internal Dictionary<string, string> ResolveConfiguration(string mediaSource, string embedCode, string videoSetSource, bool configureFromContext)
        {
            // Lookups happen on the source web when one is given, otherwise on the target.
            var source = sourceClientContext ?? clientContext;
            ListItem item = null;
            // Starts equal to source so the finally block disposes only a context cloned for the
            // video set's web.
            var itemContext = source;
            try
            {
                if (configureFromContext)
                {
                    item = sourcePage;
                    if (item == null) throw MediaUnavailable("Media web part requires a source page item for ConfigureFromContext.");
                }
                else if (string.IsNullOrWhiteSpace(mediaSource) && string.IsNullOrWhiteSpace(embedCode) && !string.IsNullOrWhiteSpace(videoSetSource))
                {
                    var setAddress = ResolveMediaUrl(videoSetSource, source);
                    RequireSharePointMediaOrigin(setAddress, source);
                    // A video document set is a document set list item in its own subsite, not necessarily
                    // the web owning sourcePage. Resolve the contextual web of its absolute URL first.
                    itemContext = GetMediaWebContext(source, setAddress.AbsoluteUri);
                    // The absolute path is unescaped because GetListItem expects a decoded
                    // server-relative URL.
                    item = itemContext.Web.GetListItem(Uri.UnescapeDataString(setAddress.AbsolutePath));
                    itemContext.Load(item);
                    itemContext.ExecuteQueryRetry();
                }
                if (item != null)
                {
                    var contentTypeId = GetMediaField(item, "ContentTypeId");
                    // Items whose content type ID starts with this prefix are read as video sets;
                    // any other item is accepted only when it came from the page context.
                    if (contentTypeId.StartsWith("0x0120D520A808", StringComparison.OrdinalIgnoreCase))
                    {
                        // Fields are tried in the listed order and the first non-blank value wins;
                        // if all three are blank, the set's embed code is used instead.
                        mediaSource = new[] { "VideoSetUserOverrideEncoding", "VideoSetDefaultEncoding", "VideoSetExternalLink" }.Select(field => GetMediaField(item, field)).FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
                        if (string.IsNullOrWhiteSpace(mediaSource)) embedCode = GetMediaField(item, "VideoSetEmbedCode");
                    }
                    else if (configureFromContext)
                    {
                        // For a non-video page item, the item's own file is taken as the media.
                        mediaSource = GetMediaField(item, "FileRef");
                    }
                    else throw MediaUnavailable("Media web part VideoSetSource is not a video document set.");
                }

                // Embed code wins over a media source whenever both are present.
                if (!string.IsNullOrWhiteSpace(embedCode))
                {
                    return new Dictionary<string, string> { ["MediaMapping"] = "EMBED", ["MediaEmbedJson"] = MediaToEmbedProperties(embedCode, source) };
                }
                var media = ResolveMediaUrl(mediaSource, source);
                RequireSharePointMediaOrigin(media, source);
                // For a URL such as "/sites/a/clip.MP4?x=1", AbsolutePath drops the query, so the
                // extension is ".MP4", which matches because the comparison ignores case.
                var extension = Path.GetExtension(media.AbsolutePath);
                if (!new[]
                {
                    ".3g2", ".3gp", ".3gpp", ".asf", ".avi", ".m4v", ".mkv", ".mov", ".mp4", ".mp4v", ".mts", ".ts", ".webm", ".wmv", // Video
                    ".m4a", ".mp3", ".wav", ".wma", ".m2ts" // Audio
                }.Contains(extension, StringComparer.OrdinalIgnoreCase) || media.AbsolutePath.IndexOf("/_layouts/", StringComparison.OrdinalIgnoreCase) >= 0) // Video/Audio player assets
                {
                    // Paths under /_layouts/ are rejected even when the extension is allowed.
                    throw MediaUnavailable($"Media web part source '{mediaSource}' is not a supported media file (placeholder media is not migrated).");
                }
                // AbsolutePath is still percent-escaped here; ToFileProperties relies on this when
                // it compares and unescapes it.
                return new Dictionary<string, string> { ["MediaMapping"] = "FILE", ["ResolvedMediaSource"] = media.AbsolutePath };
            }
            catch (ServerException ex) when (ex.ServerErrorTypeName == "System.IO.FileNotFoundException")
            {
                throw MediaUnavailable($"Media web part VideoSetSource '{videoSetSource}' was not found or is inaccessible.");
            }
            finally
            {
                // A context cloned by GetMediaWebContext is owned here and disposed; the shared
                // source context is left open.
                if (!ReferenceEquals(itemContext, source)) itemContext.Dispose();
            }
        }

        internal string ToFileProperties(string resolvedMediaSource, string transferredMediaSource)
        {
            var source = sourceClientContext ?? clientContext;
            // Equal strings mean the asset was not moved, so the file is looked up on the source
            // site with the escaped path decoded. Otherwise the transferred path is used as given
            // on the target.
            var locallyResolved = string.Equals(resolvedMediaSource, transferredMediaSource, StringComparison.Ordinal);
            var targetForFile = locallyResolved ? source : clientContext;
            var path = locallyResolved ? Uri.UnescapeDataString(resolvedMediaSource) : transferredMediaSource;
            // Only server-relative paths are accepted. A leading "//" would be a protocol-relative
            // URL, so it is rejected along with blank values and full URLs.
            if (string.IsNullOrWhiteSpace(path) || !path.StartsWith("/", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal))
            {
                throw MediaUnavailable("Media web part asset handling did not return a file path.");
            }

            if (locallyResolved && !source.Url.Equals(clientContext.Url, StringComparison.OrdinalIgnoreCase))
            {
                LogWarning($"Media file '{path}' was not transferred; retaining its source location and identities. Verify destination users have access.", "Built-in Function");
            }

            var fileUrl = new Uri(targetForFile.Url).GetLeftPart(UriPartial.Authority) + string.Join("/", path.Split('/').Select(Uri.EscapeDataString));
            var fileContext = targetForFile;
            try
            {
                // The file may live in a subweb, so a context for its own web is obtained; that
                // web supplies the site and web IDs written below.
                fileContext = GetMediaWebContext(targetForFile, fileUrl);
                var file = fileContext.Web.GetFileByServerRelativePath(ResourcePath.FromDecodedUrl(path));
                fileContext.Load(file, value => value.Exists, value => value.Name, value => value.ServerRelativeUrl, value => value.UniqueId, value => value.ListId, value => value.Author);
                fileContext.Load(fileContext.Web, value => value.Id, value => value.Url);
                fileContext.Load(fileContext.Site, value => value.Id);
                fileContext.ExecuteQueryRetry();
                // A file with an empty unique or list ID cannot be bound by the File web part, so
                // it is treated the same as a missing file.
                if (!file.Exists || file.UniqueId == Guid.Empty || file.ListId == Guid.Empty) throw MediaUnavailable($"Media file '{fileUrl}' could not be resolved to a SharePoint file.");

                var properties = new JObject
                {
                    ["serverProcessedContent"] = new JObject
                    {
                        ["htmlStrings"] = new JObject(),
                        ["searchablePlainTexts"] = new JObject { ["annotation"] = "", ["title"] = file.Name },
                        ["imageSources"] = new JObject(),
                        ["links"] = new JObject { ["serverRelativeUrl"] = file.ServerRelativeUrl, ["wopiurl"] = "" }
                    },
                    ["dataVersion"] = "1.4",
                    ["properties"] = new JObject
                    {
                        ["file"] = new Uri(fileContext.Web.Url).GetLeftPart(UriPartial.Authority) + string.Join("/", file.ServerRelativeUrl.Split('/').Select(Uri.EscapeDataString)),
                        ["serverRelativeUrl"] = file.ServerRelativeUrl,
                        ["title"] = file.Name,
                        ["siteId"] = fileContext.Site.Id.ToString(),
                        ["webId"] = fileContext.Web.Id.ToString(),
                        ["webAbsoluteUrl"] = fileContext.Web.Url,
                        ["listId"] = file.ListId.ToString(),
                        ["uniqueId"] = file.UniqueId.ToString(),
                        ["authorName"] = file.Author?.Title ?? "",
                        ["photoUrl"] = "",
                        ["startPage"] = 1,
                        ["wdallowinteractivity"] = true,
                        ["wdhidegridlines"] = true,
                        ["wdhideheaders"] = true
                    }
                };
                return EncodeWebPartMappingJson(properties);
            }
            catch (ServerException ex) when (ex.ServerErrorTypeName == "System.IO.FileNotFoundException")
            {
                throw MediaUnavailable($"Media file '{fileUrl}' was not found or is inaccessible.");
            }
            finally
            {
                if (!ReferenceEquals(fileContext, targetForFile)) fileContext.Dispose();
            }
        }

        /// <summary>
        /// Missing and null fields both become "", so callers can test with IsNullOrWhiteSpace.
        /// Hyperlink fields give only their URL, not their description.
        /// </summary>
        private static string GetMediaField(ListItem item, string name) => item.FieldValues.TryGetValue(name, out var value) && value != null
            ? value is FieldUrlValue url ? url.Url : value.ToString() : "";

        private Uri ResolveMediaUrl(string value, ClientContext source)
        {
            if (string.IsNullOrWhiteSpace(value) || value.Any(char.IsControl) || value.Contains("\\") || !Uri.TryCreate(new Uri(source.Web.GetUrl().TrimEnd('/') + "/"), value.Trim(), out var address) || !IsHttpUrl(address))
            {
                throw MediaUnavailable("Media web part requires a valid HTTP(S) media URL or iframe embed code. No source was inferred.");
            }
            return address;
        }

        private void RequireSharePointMediaOrigin(Uri address, ClientContext source)
        {
            // GetLeftPart(Authority) includes scheme, host and port, so an http link to an https
            // site fails this check.
            if (!address.GetLeftPart(UriPartial.Authority).Equals(new Uri(source.Web.GetUrl()).GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase))
            {
                throw MediaUnavailable($"Media source '{address.AbsoluteUri}' is not on the source SharePoint host. External media requires supported iframe embed code.");
            }
        }

        private ClientContext GetMediaWebContext(ClientContext context, string fileUrl)
        {
            // GetWebUrlFromPageUrl yields a deferred result, so the query must run before Value is
            // read.
            var webUrl = Web.GetWebUrlFromPageUrl(context, fileUrl);
            context.ExecuteQueryRetry();
            if (string.IsNullOrWhiteSpace(webUrl.Value)) throw MediaUnavailable($"The SharePoint web for media '{fileUrl}' could not be resolved.");
            // A new context is returned only when the web differs; callers compare references to
            // decide whether to dispose it.
            return webUrl.Value.Equals(context.Url, StringComparison.OrdinalIgnoreCase) ? context : context.Clone(webUrl.Value);
        }

        private string MediaToEmbedProperties(string embedCode, ClientContext source)
        {
            using (var document = new HtmlParser().ParseDocument(embedCode))
            {
                var element = document.Body.FirstElementChild;
                // The fragment must consist of exactly one iframe in the body, with nothing in the
                // head, no stray text, and no on* or srcdoc attributes.
                if (document.Head.Children.Length != 0 || document.Body.Children.Length != 1 || element?.LocalName != "iframe" || !string.IsNullOrWhiteSpace(document.Body.TextContent) || element.Attributes.Any(attribute => attribute.Name.StartsWith("on", StringComparison.OrdinalIgnoreCase) || attribute.Name.Equals("srcdoc", StringComparison.OrdinalIgnoreCase)))
                {
                    throw MediaUnavailable("Media embed code must contain only an iframe, without script, event handlers or srcdoc.");
                }
                // A relative iframe src is resolved against the source web, so it must end up
                // absolute and HTTPS.
                var embedded = ResolveMediaUrl(element.GetAttribute("src"), source);
                if (embedded.Scheme != Uri.UriSchemeHttps) throw MediaUnavailable("The modern Embed web part requires an HTTPS iframe source.");
                // A fresh iframe is built instead of reusing the parsed one, so only src, the
                // dimensions and allowfullscreen are carried over.
                var iframe = document.CreateElement("iframe");
                iframe.SetAttribute("src", embedded.AbsoluteUri);
                foreach (var dimension in new[] { "width", "height" })
                {
                    // Only positive whole numbers are kept, so width="100%" or "0" is dropped
                    // rather than copied.
                    if (int.TryParse(element.GetAttribute(dimension), out var value) && value > 0) iframe.SetAttribute(dimension, value.ToString(CultureInfo.InvariantCulture));
                }
                if (element.HasAttribute("allowfullscreen")) iframe.SetAttribute("allowfullscreen", "");
                LogWarning($"Media Embed '{embedded.AbsoluteUri}' remains subject to the destination site's HTML Field Security and the embedded site's browser framing restrictions. Verify playback at the destination.", "Built-in Function");
                var properties = new JObject
                {
                    ["serverProcessedContent"] = new JObject
                    {
                        ["htmlStrings"] = new JObject(),
                        ["searchablePlainTexts"] = new JObject(),
                        ["imageSources"] = new JObject(),
                        ["links"] = new JObject()
                    },
                    ["dataVersion"] = "1.2",
                    ["properties"] = new JObject
                    {
                        ["embedCode"] = iframe.OuterHtml,
                        ["cachedEmbedCode"] = "",
                        ["cachedEmbedCodeHtml"] = "",
                        ["shouldScaleWidth"] = true
                    }
                };
                return EncodeWebPartMappingJson(properties);
            }
        }

        private NotAvailableAtTargetException MediaUnavailable(string reason)
        {
            // The exception is returned rather than thrown, so callers write "throw
            // MediaUnavailable(...)". The warning is logged once, when the exception is created.
            var message = $"{reason} This web part will be skipped.";
            LogWarning(message, "Built-in Function");
            return new NotAvailableAtTargetException(message);
        }
    }
}
