/*
 * Copies an external HTTPS image into a page's asset folder through a site's REST API and returns
 * the stored file's server-relative path. Import first checks an in-memory cache keyed by the hash
 * name from GetImageKey. It then reads the page's asset folder once (LoadFolder) to look for an
 * earlier copy (FindAsset), and only then asks the service to import the image. Every request goes
 * through the caller-supplied executeRequest delegate, and every response passes the shared
 * parsing and path checks, which throw InvalidDataException on any unexpected shape.
 */
using CysaFen.Framework.Modernization.Telemetry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CysaFen.Framework.Modernization.Transform
{
    internal sealed class ExternalImageImporter : BaseTransform
    {
        private readonly Uri webUrl;
        private readonly int pageId;
        private readonly string pageName;
        private readonly Func<HttpMethod, string, string> executeRequest;
        /// <summary>
        /// Maps each image key to the path returned for it, so repeated calls on this instance make
        /// no requests.
        /// </summary>
        private readonly Dictionary<string, string> importedAssets = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Separate from assetFolder because an empty folder value cannot tell "not looked up yet"
        /// from "page has no asset folder"; it keeps the folder lookup to one request per instance.
        /// </summary>
        private bool folderLoaded;
        private string assetFolder;

        /// <summary>
        /// Each observer passed in is registered so the LogInfo messages from Import reach it.
        /// </summary>
        internal ExternalImageImporter(Uri webUrl, int pageId, string pageName, Func<HttpMethod, string, string> executeRequest, IList<ILogObserver> observers = null)
        {
            this.webUrl = webUrl;
            this.pageId = pageId;
            this.pageName = pageName;
            this.executeRequest = executeRequest;
            if (observers != null) { foreach (var observer in observers) { RegisterObserver(observer); } }
        }

        internal string Import(Uri externalUrl)
        {
            // A page id of zero or less is rejected before any request is built.
            if (pageId <= 0) { throw new InvalidDataException("External image ingestion requires a saved target page."); }
            // Rejects plain HTTP, any other scheme and URLs that carry user info before anything
            // is sent.
            if (externalUrl.Scheme != Uri.UriSchemeHttps || !string.IsNullOrEmpty(externalUrl.UserInfo)) { throw new InvalidDataException("External image ingestion requires an HTTPS URL without embedded credentials."); }
            var key = GetImageKey(externalUrl);
            if (importedAssets.TryGetValue(key, out var imported)) { return imported; }
            // Must run before FindAsset, which reads assetFolder.
            LoadFolder();
            var existing = FindAsset(key);
            if (existing != null)
            {
                importedAssets[key] = existing;
                LogInfo($"Reusing external image asset '{existing}'.", LogStrings.Heading_ContentTransform, LogEntrySignificance.None);
                return existing;
            }
            // The key and the external URL go through Literal, and $select limits the reply to the
            // one property read below.
            var url = Endpoint("AddImageFromExternalUrl") + PageParameters() +
                "&imageFileName=" + Literal(key) + "&externalUrl=" + Literal(externalUrl.AbsoluteUri) + "&$select=ServerRelativeUrl";
            using (var json = ParseResponse(executeRequest(HttpMethod.Post, url)))
            {
                var result = ReadString(json.RootElement, "ServerRelativeUrl");
                ValidatePath(result);
                // For a returned path ending in "/cysafen-external-<hash>.jpg", file is
                // "cysafen-external-<hash>.jpg", which passes because it starts with the key plus
                // a dot.
                var file = result.Substring(result.LastIndexOf('/') + 1);
                if (!file.Equals(key, StringComparison.OrdinalIgnoreCase) && !file.StartsWith($"{key}.", StringComparison.OrdinalIgnoreCase)) { throw new InvalidDataException("The image service did not preserve the requested asset name."); }
                // Taken from the returned path so later FindAsset calls on this instance search
                // the folder the import actually used, even if it did not exist at LoadFolder
                // time.
                assetFolder = result.Substring(0, result.LastIndexOf('/'));
                importedAssets[key] = result;
                LogInfo($"Imported external image asset '{result}'.", LogStrings.Heading_ContentTransform, LogEntrySignificance.None);
                return result;
            }
        }

        internal static string GetImageKey(Uri externalUrl)
        {
            using (var sha = SHA256.Create())
            {
                // The key depends only on the absolute URL, so the same external image always maps
                // to the same asset name across runs; this is what lets earlier copies be found
                // and reused. Example: any URL yields "cysafen-external-" plus 64 lowercase hex
                // characters.
                return "cysafen-external-" + BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(externalUrl.AbsoluteUri))).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Compares only the host, ignoring case; scheme and path play no part, and Import does not
        /// call it.
        /// </summary>
        internal static bool IsStockImage(Uri imageUrl)
            => imageUrl.Host.Equals("cdn.hubblecontent.osi.office.net", StringComparison.OrdinalIgnoreCase);

        private void LoadFolder()
        {
            if (folderLoaded) { return; }
            // With createFolderIfNeeded=false this only looks the folder up; an empty result
            // leaves FindAsset returning null.
            using (var json = ParseResponse(executeRequest(HttpMethod.Post, Endpoint("GetOrCreateAssetFolder") + PageParameters() + "&createFolderIfNeeded=false")))
            {
                assetFolder = ReadString(json.RootElement, "value");
            }
            if (!string.IsNullOrEmpty(assetFolder)) { ValidatePath(assetFolder); }
            folderLoaded = true;
        }

        private string FindAsset(string key)
        {
            if (string.IsNullOrEmpty(assetFolder)) { return null; }
            // The key holds only letters, digits and hyphens, so it needs no quote escaping;
            // startswith also matches copies stored with an extension.
            var filter = $"Name eq '{key}' or startswith(Name,'{key}.')";
            // Asking for two rows is enough to detect a second match, which is rejected below.
            var url = $"{webUrl.AbsoluteUri.TrimEnd('/')}/_api/web/GetFolderByServerRelativePath(decodedurl={Literal(assetFolder)})/Files?$select=Name,ServerRelativeUrl&$top=2&$filter=" + Uri.EscapeDataString(filter);
            using (var json = ParseResponse(executeRequest(HttpMethod.Get, url)))
            {
                if (json.RootElement.ValueKind != JsonValueKind.Object || !json.RootElement.TryGetProperty("value", out var values) || values.ValueKind != JsonValueKind.Array) { throw new InvalidDataException("The image asset listing is not an array."); }
                // More than one match, or a paged listing, makes the reusable asset ambiguous, so
                // it fails rather than picking one.
                if (values.GetArrayLength() > 1 || json.RootElement.TryGetProperty("odata.nextLink", out _) || json.RootElement.TryGetProperty("@odata.nextLink", out _)) { throw new InvalidDataException("More than one imported asset matches the external image URL."); }
                foreach (var item in values.EnumerateArray())
                {
                    var name = ReadString(item, "Name");
                    var path = ReadString(item, "ServerRelativeUrl");
                    ValidatePath(path);
                    // The file must sit directly in the asset folder: for folder "/s/Assets/" and
                    // name "k.png" the path must be "/s/Assets/k.png".
                    if ((!name.Equals(key, StringComparison.OrdinalIgnoreCase) && !name.StartsWith(key + ".", StringComparison.OrdinalIgnoreCase)) ||
                        !path.Equals(assetFolder.TrimEnd('/') + "/" + name, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException("An image asset does not match the page folder and URL key.");
                    }
                    return path;
                }
                return null;
            }
        }

        private string Endpoint(string operation) => webUrl.AbsoluteUri.TrimEnd('/') + "/_api/sitepages/" + operation;
        private string PageParameters() => "?pageName=" + Literal(pageName) + "&pageId=" + pageId.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Doubles single quotes for the quoted-string syntax and then percent-encodes; "O'Neil"
        /// becomes 'O''Neil' before encoding.
        /// </summary>
        private static string Literal(string value) => "'" + Uri.EscapeDataString(value.Replace("'", "''")) + "'";
        private static void ValidatePath(string path)
        {
            // A leading "//" is rejected because such a path would be read as pointing at another
            // host.
            if (string.IsNullOrEmpty(path) || !path.StartsWith("/", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal)) { throw new InvalidDataException("The image service did not return a server-relative path."); }
        }
        private static JsonDocument ParseResponse(string response)
        {
            // Blank and malformed responses both surface as InvalidDataException, and callers
            // dispose the returned document through using blocks.
            if (string.IsNullOrWhiteSpace(response)) { throw new InvalidDataException("The image service returned an empty response."); }
            try { return JsonDocument.Parse(response); }
            catch (JsonException ex) { throw new InvalidDataException("The image service returned invalid JSON.", ex); }
        }
        private static string ReadString(JsonElement element, string property)
        {
            // A missing property, a non-object element or a non-string value such as null or a
            // number all fail the same way.
            if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(property, out var value) || value.ValueKind != JsonValueKind.String) { throw new InvalidDataException("The image service response is missing '" + property + "'."); }
            return value.GetString();
        }
    }
}
