using CysaFen.Framework.Modernization.Transform;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace CysaFen.Framework.Modernization.Functions
{
    /// <summary>
    /// Base of the functions that web part mappings call, working on the target page's web.
    /// </summary>
    internal abstract class FunctionsBase : BaseTransform
    {
        protected readonly ClientContext clientContext;

        protected FunctionsBase(ClientContext targetContext)
        {
            clientContext = targetContext;
        }

        /// <summary>
        /// Web part data as one line of JSON that can stand in the page's HTML: &lt;, &gt;, &amp;
        /// and quotes inside strings are written as \u escapes.
        /// </summary>
        protected static string EncodeWebPartMappingJson(JObject properties)
        {
            return JsonConvert.SerializeObject(properties, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
        }

        protected static bool IsHttpUrl(Uri url)
        {
            return url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps;
        }
    }
}
