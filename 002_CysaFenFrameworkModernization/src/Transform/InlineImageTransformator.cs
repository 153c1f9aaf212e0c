/*
 * Rewrites img elements in rich-text HTML into CK5 inline image div blocks for a target page.
 * Transform parses the HTML and classifies each image by its resolved URL as internal (the source
 * page's authority or a supplied origin) or external, and one call handles only the group chosen
 * by externalImagesOnly. SharePoint system images and stock images become URL-based blocks built
 * here; other images are copied through the transfer or import delegate and wrapped in the page's
 * own inline image markup. Size, alignment and link come from GetOptions, CompleteDimensions and
 * GetImageLink, and NormalizeParents then lifts each new block out of its inline wrappers.
 * PreserveImages is a separate static helper that hides img tags from a text transform behind
 * placeholder tokens.
 */
using AngleSharp;
using AngleSharp.Css.Dom;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using Microsoft.SharePoint.Client;
using CysaFen.Core;
using CysaFen.Core.Model.SharePoint;
using CysaFen.Framework.Modernization.Telemetry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace CysaFen.Framework.Modernization.Transform
{
    /// <summary>
    /// Transforms rich-text images and hyperlinked images into SharePoint's inline CK5 image markup preserving their sizes, alignment
    /// and parent hyperlink. SharePoint-hosted images are rewritten to the target page; SharePoint system images and stock images are retained as URL-based inline images.
    /// </summary>
    internal sealed class InlineImageTransformator : BaseTransform
    {
        private readonly IPage page;
        private readonly Uri sourcePageUrl;
        /// <summary>
        /// Called with an internal image's absolute URL; the string it returns becomes the image's
        /// target URL in the page's inline image markup.
        /// </summary>
        private readonly Func<Uri, string> transferImage;
        /// <summary>
        /// Used only by GetImageLink, to compare a link's href with rewritten forms of the image
        /// source.
        /// </summary>
        private readonly Func<string, string> rewriteUrl;
        /// <summary>
        /// Returns a property map read for the "ImageWidth" and "ImageHeight" keys; when null,
        /// CompleteDimensions leaves missing sizes unset.
        /// </summary>
        private readonly Func<string, Dictionary<string, string>> imageLookup;
        /// <summary>
        /// When null, external non-stock images raise InvalidDataException, which the catch in
        /// Transform turns into a URL-based image.
        /// </summary>
        private readonly Func<Uri, string> importExternalImage;
        private readonly Func<Uri, (int Width, int Height)> systemImageSizeLookup;
        private readonly HashSet<string> internalAuthorities;
        private readonly HtmlParser parser;

        internal InlineImageTransformator(IPage page,
            Uri sourcePageUrl,
            Func<Uri, string> transferImage,
            Func<string, string> rewriteUrl,
            IList<ILogObserver> logObservers = null,
            Func<string, Dictionary<string, string>> imageLookup = null,
            Func<Uri, string> importExternalImage = null,
            IEnumerable<Uri> internalOrigins = null,
            Func<Uri, (int Width, int Height)> systemImageSizeLookup = null)
        {
            // The CSS-enabled context lets GetOptions read inline style declarations through
            // GetStyle.
            parser = new HtmlParser(new HtmlParserOptions { IsEmbedded = true }, BrowsingContext.New(Configuration.Default.WithCss()));
            this.page = page;
            this.sourcePageUrl = sourcePageUrl;
            this.transferImage = transferImage;
            this.rewriteUrl = rewriteUrl;
            this.imageLookup = imageLookup;
            this.importExternalImage = importExternalImage;
            this.systemImageSizeLookup = systemImageSizeLookup ?? SystemImageSize.Get;
            // The source page's own authority is always internal, whatever internalOrigins holds.
            internalAuthorities = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { sourcePageUrl.Authority };
            if (internalOrigins != null)
            {
                foreach (var internalOrigin in internalOrigins)
                {
                    internalAuthorities.Add(internalOrigin.Authority);
                }
            }
            if (logObservers != null)
            {
                foreach (var observer in logObservers)
                {
                    RegisterObserver(observer);
                }
            }
        }

        /// <summary>
        /// Applies a transformation supplied by a caller to text outside inline images.
        /// </summary>
        internal static string PreserveImages(string html, Func<string, string> transform)
        {
            // Uses a fresh default parser because the method is static and cannot reach the
            // instance parser.
            using (var document = new HtmlParser().ParseDocument(html))
            {
                var childImageTags = document.QuerySelectorAll("img");
                if (childImageTags.Length == 0)
                {
                    // With no images the transform gets the original string, not re-serialized
                    // markup.
                    return transform(html);
                }
                var replacedImageTags = new Dictionary<string, string>();
                foreach (var tag in childImageTags)
                {
                    // "N" formatting gives 32 hex digits with no hyphens, so each token is a
                    // single plain word with no markup for the transform to change.
                    var placeholder = "pnpimage" + Guid.NewGuid().ToString("N");
                    replacedImageTags.Add(placeholder, tag.OuterHtml);
                    tag.Parent.ReplaceChild(document.CreateTextNode(placeholder), tag);
                }
                // Only the body's re-serialized markup is passed on, so the result differs from
                // the input in serialization even where the transform changes nothing.
                var transformed = transform(document.Body.InnerHtml);
                foreach (var image in replacedImageTags)
                {
                    // Each token is swapped back for the original tag's exact outer HTML,
                    // attributes included.
                    transformed = transformed.Replace(image.Key, image.Value);
                }
                return transformed;
            }
        }

        /// <summary>
        /// Normalizes all supported image tags to the target page's CK5 inline image markup.
        /// </summary>
        internal string Transform(string html, bool externalImagesOnly = false)
        {
            using (var document = parser.ParseDocument(html))
            {
                var images = document.QuerySelectorAll("img");
                if (images.Length == 0)
                {
                    // Returning before the editor check means image-free HTML passes even for a
                    // page whose editor is not CK5.
                    return html;
                }
                if (page.EditorType != EditorType.CK5)
                {
                    LogError("Rich-text inline image transformation requires a CK5 target page.", LogStrings.Heading_ContentTransform);
                    throw new NotSupportedException("Rich-text inline image transformation requires a CK5 target page.");
                }
                // Tracks whether anything changed so that untouched input is returned verbatim
                // rather than re-serialized.
                var transformed = false;
                foreach (var image in images)
                {
                    var source = image.GetAttribute("src");
                    if (string.IsNullOrWhiteSpace(source))
                    {
                        // Removal counts as a change, so the re-serialized body is returned.
                        image.Remove();
                        transformed = true;
                        LogWarning("Removed a rich-text image with a missing, empty or whitespace-only src attribute in the source HTML. No image URL was available to migrate.", LogStrings.Heading_ContentTransform);
                        continue;
                    }
                    if (!Uri.TryCreate(sourcePageUrl, source, out var imageUrl) ||
                        (imageUrl.Scheme != Uri.UriSchemeHttp && imageUrl.Scheme != Uri.UriSchemeHttps) ||
                        !string.IsNullOrEmpty(imageUrl.UserInfo))
                    {
                        // Warns only on the internal pass, so a caller that runs both passes
                        // reports such an image once.
                        if (!externalImagesOnly)
                        {
                            Warn(source, "The image source is not a supported HTTP(S) URL.");
                        }
                        continue;
                    }
                    var isExternal = !internalAuthorities.Contains(imageUrl.Authority);
                    // An image outside this call's group is left exactly as it was.
                    if (isExternal != externalImagesOnly)
                    {
                        continue;
                    }
                    // External plain HTTP images are not touched; the original img stays and a
                    // warning is logged.
                    if (isExternal && imageUrl.Scheme != Uri.UriSchemeHttps)
                    {
                        Warn(source, "External images require HTTPS for ingestion or native external rendering.");
                        continue;
                    }
                    IElement target;
                    try
                    {
                        // Matches paths such as /_layouts/15/images/x.gif or
                        // /_layouts/images/x.gif, since the numeric segment is optional.
                        if (!isExternal && Regex.IsMatch(imageUrl.AbsolutePath, @"/_layouts/(?:[0-9]+/)?images/",
                            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                        {
                            const string assetLabelClass = "ms-asset-icon";
                            // Applies only to an image with this class whose nearest linked
                            // ancestor has non-whitespace text; its src is made absolute and it
                            // stays an img.
                            if (image.ClassList.Contains(assetLabelClass) &&
                                !string.IsNullOrWhiteSpace(image.Closest("a[href]")?.TextContent))
                            {
                                // Keep inline SharePoint label icons with their text. Promoting them to
                                // image blocks would push the label onto a separate line.
                                image.SetAttribute("src", imageUrl.AbsoluteUri);
                                transformed = true;
                                LogInfo($"Keeping SharePoint system icon '{imageUrl.GetLeftPart(UriPartial.Path)}' inside its labeled link.", LogStrings.Heading_ContentTransform);
                                continue;
                            }
                            var options = GetOptions(image);
                            // A natural size is used only when no pixel or percentage width was
                            // given. With a height of 20 and a natural size of 32x16, the width
                            // becomes round(20*32/16) = 40 and the height stays 20.
                            if (!options.Width.HasValue && !options.WidthPercentage.HasValue)
                            {
                                var natural = systemImageSizeLookup(imageUrl);
                                options.Width = options.Height == null
                                    ? natural.Width
                                    : ScaleDimension(options.Height.Value, natural.Width, natural.Height);
                                options.Height = options.Height ?? natural.Height;
                                // Zero or unknown sizes throw here; the catch then keeps the
                                // original img with a warning, because system images are internal.
                                if (options.Width is not > 0 || options.Height is not > 0)
                                {
                                    throw new InvalidDataException("The system image dimensions could not be determined.");
                                }
                            }
                            // Passes the completed options so the block carries the looked-up size
                            // instead of re-reading the tag.
                            target = CreateUrlImage(document, image, imageUrl, options);
                            LogInfo($"Keeping SharePoint system image '{imageUrl.GetLeftPart(UriPartial.Path)}' as a native URL-based CK5 image.", LogStrings.Heading_ContentTransform);
                        }
                        else if (isExternal && ExternalImageImporter.IsStockImage(imageUrl))
                        {
                            // Known Microsoft Stock Images are treated like
                            // other external rich-text images: keep the original
                            // source URL, but using CK5's native sizing/link
                            // options.
                            target = CreateUrlImage(document, image, imageUrl);
                            LogInfo("Keeping a stock image as a native external CK5 image.", LogStrings.Heading_ContentTransform);
                        }
                        else
                        {
                            // Throwing reaches the catch below, where an external image falls back
                            // to a URL-based block.
                            if (isExternal && importExternalImage == null)
                            {
                                throw new InvalidDataException("The external image importer is unavailable.");
                            }
                            // External and unrecognized images are copied to
                            // SharePoint. The DTO's width/height are pixel
                            // values.
                            var targetUrl = isExternal ? importExternalImage(imageUrl) : transferImage(imageUrl);
                            // Alt text and link are then written over whatever the page markup
                            // produced, so they always come from the source tag.
                            target = CreateSharePointImage(image, targetUrl);
                            target.SetAttribute("data-alttext", image.GetAttribute("alt") ?? "");
                            target.SetAttribute("data-linkurl", GetImageLink(image, source, imageUrl, targetUrl));
                        }
                    }
                    catch (Exception ex) when (ex is ServiceException || ex is ServerException || ex is ClientRequestException || ex is HttpRequestException || ex is WebException || ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
                    {
                        // An internal image that fails keeps its original img and is reported
                        // through Warn.
                        if (!isExternal)
                        {
                            Warn(source, ex.Message);
                            continue;
                        }
                        target = CreateUrlImage(document, image, imageUrl);
                        // The reason is the HTTP status when the service error carries one,
                        // otherwise only the exception type name, so exception messages are not
                        // logged.
                        var reason = ex is ServiceException serviceException && serviceException.Error is ServiceError error
                            ? $"HTTP {error.HttpResponseCode}"
                            : ex.GetType().Name;
                        LogWarning($"Could not import external image '{imageUrl.GetLeftPart(UriPartial.Path)}' ({reason}). Retaining its URL in a native external CK5 image.", LogStrings.Heading_ContentTransform);
                    }
                    // GetImageLink has already run, so the link is captured in data-linkurl before
                    // NormalizeParents may split the enclosing anchor.
                    image.Parent.ReplaceChild(target, image);
                    // Must follow the replacement because it walks the new block's ancestors in
                    // the live document.
                    NormalizeParents(target);
                    transformed = true;
                }
                return transformed ? document.Body.InnerHtml : html;
            }
        }

        private void Warn(string source, string reason)
        {
            // An absolute HTTP(S) source is logged as scheme, host, port and path; other schemes
            // log only the scheme, as in "data:[omitted]".
            if (Uri.TryCreate(source, UriKind.Absolute, out var uri))
            {
                // The query string and fragment can contain sensitive tokens.
                source = uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps
                    ? uri.GetComponents(UriComponents.Scheme | UriComponents.Host | UriComponents.Port | UriComponents.Path, UriFormat.SafeUnescaped)
                    : uri.Scheme + ":[omitted]";
            }
            else if (source != null)
            {
                // A relative source is cut at its first '?' or '#', so "img.png?t=1" is logged as
                // "img.png".
                var identifierStart = source.IndexOfAny(new[] { '?', '#' });
                if (identifierStart >= 0)
                {
                    source = source.Substring(0, identifierStart);
                }
            }
            LogWarning($"Could not convert rich-text image '{source}' to a CK5 inline image. Retaining the original image HTML. {reason}", LogStrings.Heading_ContentTransform);
        }

        private IElement CreateSharePointImage(IElement image, string targetUrl)
        {
            var options = GetOptions(image);
            // Dimensions are completed first, so the check below fails only when neither the tag
            // nor the lookup yields a width, e.g. a height of 100 with no imageLookup.
            CompleteDimensions(options, targetUrl);
            if (options.Height != null && options.Width == null && options.WidthPercentage == null)
            {
                // Both dimensions are optional, but a height without any width cannot be
                // preserved. Refuse to create that image rather than silently losing its size.
                throw new InvalidDataException("The image width could not be determined to preserve its specified height.");
            }
            // Captured before the SDK call so later checks reflect what the source tag requested,
            // not the generated markup.
            var requestedWidth = options.Width != null;
            var requestedPercentage = options.WidthPercentage != null;
            // The page returns inline image HTML as a string, which is parsed only to extract its
            // imagePlugin div.
            var html = page.GetInlineImage(null, targetUrl, options);
            using (var fragment = parser.ParseDocument(html))
            {
                var inlineImage = fragment.QuerySelector("div.imagePlugin");
                if (inlineImage == null)
                {
                    throw new InvalidDataException("The SDK did not return a CK5 inline image.");
                }
                var converted = (IElement)inlineImage.Clone(true);
                // With pixels requested and no percentage, any percentage attribute in the
                // generated markup is dropped so it cannot override the pixel width.
                if (requestedWidth && !requestedPercentage)
                {
                    // Explicit pixels remain the only requested size.
                    converted.RemoveAttribute("data-widthpercentage");
                }
                // Forces the image URL to the transferred location regardless of what the
                // generated markup holds.
                converted.SetAttribute("data-imageurl", targetUrl);
                return converted;
            }
        }

        /// <summary>
        /// Builds the same imagePlugin attribute set as the page markup, but locally and pointing
        /// at the original URL.
        /// </summary>
        private IElement CreateUrlImage(IDocument document, IElement image, Uri imageUrl, PageImageOptions options = null)
        {
            options = options ?? GetOptions(image);
            var element = document.CreateElement("div");
            element.ClassName = "imagePlugin";
            element.SetAttribute("style", "background-color:transparent;position:relative;");
            element.SetAttribute("data-imageurl", imageUrl.AbsoluteUri);
            element.SetAttribute("data-uploading", "0");
            element.SetAttribute("data-alignment", options.Alignment.ToString());
            // Missing sizes are written as "0", and the natural sizes repeat the requested ones
            // instead of the file's real dimensions.
            element.SetAttribute("data-width", options.Width.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("data-height", options.Height.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("data-imagenaturalwidth", options.Width.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("data-imagenaturalheight", options.Height.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
            if (options.WidthPercentage != null)
            {
                element.SetAttribute("data-widthpercentage", options.WidthPercentage.Value.ToString(CultureInfo.InvariantCulture));
            }
            element.SetAttribute("data-alttext", image.GetAttribute("alt") ?? "");
            element.SetAttribute("data-captiontext", "");
            element.SetAttribute("data-isoverlaytextenabled", "false");
            // The image's own absolute URL is the target, so a link back to the image stays a link
            // to that same URL.
            element.SetAttribute("data-linkurl", GetImageLink(image, image.GetAttribute("src"), imageUrl, imageUrl.AbsoluteUri));
            return element;
        }

        private string GetImageLink(IElement image, string source, Uri imageUrl, string targetUrl)
        {
            // Uses the nearest ancestor anchor that has an href; with no such anchor the image has
            // no link.
            var link = image.Closest("a[href]");
            if (link == null)
            {
                return "";
            }
            var href = link.GetAttribute("href");
            // Links that point back at the image itself are redirected to the
            // migrated image; all other links are retained.
            if (string.Equals(href, source, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(href, rewriteUrl(source), StringComparison.OrdinalIgnoreCase) ||
                string.Equals(href, rewriteUrl(imageUrl.AbsolutePath), StringComparison.OrdinalIgnoreCase) ||
                string.Equals(href, rewriteUrl(imageUrl.AbsoluteUri), StringComparison.OrdinalIgnoreCase) ||
                (Uri.TryCreate(sourcePageUrl, href, out var linkUrl) &&
                string.Equals(linkUrl.AbsoluteUri, imageUrl.AbsoluteUri, StringComparison.OrdinalIgnoreCase)))
            {
                return targetUrl;
            }
            return href;
        }

        private static PageImageOptions GetOptions(IElement image)
        {
            // Inline CSS wins over attributes: width and height styles before the width and height
            // attributes, and float before the align attribute.
            var style = image.GetStyle();
            var width = style.GetPropertyValue("width");
            var height = style.GetPropertyValue("height");
            var align = style.GetPropertyValue("float");
            if (string.IsNullOrEmpty(align))
            {
                align = image.GetAttribute("align");
            }
            // Without float or align, the first ancestor with a non-empty text-align sets the
            // alignment.
            for (IElement parent = image.ParentElement; parent != null && string.IsNullOrEmpty(align); parent = parent.ParentElement)
            {
                align = parent.GetStyle().GetTextAlign();
            }
            var options = new PageImageOptions
            {
                Width = PixelSize(width) ?? PixelSize(image.GetAttribute("width")),
                Height = PixelSize(height) ?? PixelSize(image.GetAttribute("height")),
                // Left unless an explicit alignment says otherwise.
                Alignment = PageImageAlignment.Left
            };
            // Percentages come from the same source order, so a style width of "200px" blocks a
            // "50%" attribute from being read.
            if (string.IsNullOrEmpty(width))
            {
                width = image.GetAttribute("width");
            }
            // Accepts whole percentages from 1 to 100: "50%" gives WidthPercentage 50, while
            // "150%" or "12.5%" is ignored.
            if (width != null && width.EndsWith("%", StringComparison.Ordinal) &&
                int.TryParse(width.TrimEnd('%'), NumberStyles.Integer, CultureInfo.InvariantCulture, out var percentage) &&
                percentage > 0 && percentage <= 100)
            {
                options.WidthPercentage = percentage;
            }
            // Only "right" and "center" change the alignment; "left", "justify" and any other
            // value leave it Left.
            if (string.Equals(align, "right", StringComparison.OrdinalIgnoreCase))
            {
                options.Alignment = PageImageAlignment.Right;
            }
            else if (string.Equals(align, "center", StringComparison.OrdinalIgnoreCase))
            {
                options.Alignment = PageImageAlignment.Center;
            }
            return options;
        }

        /// <summary>
        /// "120px" gives 120 and " 80 " gives 80, while "12.5px", "10em", "0" and "-5" give null.
        /// </summary>
        private static int? PixelSize(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            value = value.Trim();
            if (value.EndsWith("px", StringComparison.OrdinalIgnoreCase))
            {
                value = value.Substring(0, value.Length - 2);
            }
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var size) || size <= 0)
            {
                return null;
            }
            return size;
        }

        private void CompleteDimensions(PageImageOptions options, string imageUrl)
        {
            // Missing dimensions are completed from the SharePoint image file's
            // natural dimensions when a lookup is available.
            if (imageLookup == null || (options.Width != null && options.Height != null))
            {
                return;
            }
            var properties = imageLookup(imageUrl);
            // A missing key leaves null, which PixelSize turns into an unknown size.
            properties.TryGetValue("ImageWidth", out var naturalWidth);
            properties.TryGetValue("ImageHeight", out var naturalHeight);
            var width = PixelSize(naturalWidth);
            var height = PixelSize(naturalHeight);
            if (options.Width == null)
            {
                // With a height of 150 and a natural size of 400x300, the width becomes
                // round(150*400/300) = 200; with neither given, the natural width is used.
                options.Width = options.Height != null ? ScaleDimension(options.Height.Value, width, height) : width;
            }
            if (options.Height == null)
            {
                // Runs after the width is settled, so a width of 200 on a 400x300 file gives a
                // height of 150.
                options.Height = options.Width != null ? ScaleDimension(options.Width.Value, height, width) : height;
            }
        }

        /// <summary>
        /// naturalSize is the natural length of the dimension being produced and otherNaturalSize
        /// the natural length of the given one.
        /// </summary>
        private static int? ScaleDimension(int size, int? naturalSize, int? otherNaturalSize)
        {
            if (naturalSize == null || otherNaturalSize == null)
            {
                return null;
            }
            // A zero otherNaturalSize gives Infinity or NaN, and both fail the range check below,
            // so the result is null.
            var scaled = Math.Round(size * (double)naturalSize.Value / otherNaturalSize.Value);
            return scaled >= 1 && scaled <= int.MaxValue ? (int)scaled : null;
        }

        private static void NormalizeParents(IElement image)
        {
            // Starts as the direct parent, so with no wrapping inline container nothing moves.
            var parent = image.ParentElement;
            // Move the image out of the phrasing containers that wrap it, up to
            // the nearest cell, list item or body, splitting each container
            // around the image.
            var boundary = image.Closest("td, th, li, body");
            var container = image.ParentElement;
            // Finds the outermost inline container below the boundary; its parent becomes the
            // level the image is lifted to.
            while (container != null && container != boundary)
            {
                if (IsPhrasingContainer(container.TagName))
                {
                    parent = container.ParentElement;
                }
                container = container.ParentElement;
            }
            // Example: body > p > span > (img, "text") becomes body > (img, p > span > "text").
            // Each pass splits one ancestor into a part before and a part after the image.
            while (image.ParentElement != parent)
            {
                var element = image.ParentElement;
                // Shallow clones copy the tag and its attributes but no children.
                var first = (IElement)element.Clone(false);
                var last = (IElement)element.Clone(false);
                while (element.FirstChild != image)
                {
                    first.AppendChild(element.FirstChild);
                }
                while (image.NextSibling != null)
                {
                    last.AppendChild(image.NextSibling);
                }
                if (first.HasChildNodes)
                {
                    element.Parent.InsertBefore(first, element);
                    // Both halves carry the original id; it is removed from the second half only
                    // when the first half is kept, so the id is never duplicated.
                    last.RemoveAttribute("id");
                }
                element.Parent.InsertBefore(image, element);
                if (last.HasChildNodes)
                {
                    element.Parent.InsertBefore(last, element);
                }
                element.Remove();
            }
        }

        private static bool IsPhrasingContainer(string tagName)
        {
            // HTML tag names are reported in upper case, so they match these labels. The list
            // includes P, headings, PRE and A, so images are also lifted out of paragraphs and
            // links.
            switch (tagName)
            {
                case "SPAN":
                case "FONT":
                case "CODE":
                case "ABBR":
                case "CITE":
                case "SAMP":
                case "TIME":
                case "MARK":
                case "STRONG":
                case "STRIKE":
                case "EM":
                case "TT":
                case "H1":
                case "H2":
                case "H3":
                case "H4":
                case "H5":
                case "H6":
                case "SUP":
                case "SUB":
                case "BIG":
                case "DFN":
                case "KBD":
                case "VAR":
                case "BDI":
                case "BDO":
                case "PRE":
                case "SMALL":
                case "ACRONYM":
                case "A":
                case "B":
                case "I":
                case "P":
                case "Q":
                case "S":
                case "U":
                    return true;
                default:
                    return false;
            }
        }
    }
}
