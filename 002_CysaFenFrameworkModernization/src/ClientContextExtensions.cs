using Microsoft.SharePoint.Client;
using System;
using System.Reflection;
using System.Threading;

namespace CysaFen.Framework.Modernization
{
    internal static class ClientContextExtensions
    {
        private const int MaxRetries = 5;

        private static readonly MethodInfo OnExecutingWebRequest =
            typeof(ClientRuntimeContext).GetMethod("OnExecutingWebRequest", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Runs the queued requests; when SharePoint throttles them (HTTP 429 or 503), waits 500 ms,
        /// then twice as long each time, and runs them again, at most five times.
        /// </summary>
        internal static void ExecuteQueryRetry(this ClientRuntimeContext context)
        {
            var delay = 500;
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    context.ExecuteQuery();
                    return;
                }
                catch (Exception ex) when (attempt < MaxRetries && (ex is ClientRequestException || ex is System.Net.Http.HttpRequestException) &&
                                           (ex.Message.Contains("(429)") || ex.Message.Contains("(503)")))
                {
                    Thread.Sleep(delay);
                    delay *= 2;
                }
            }
        }

        /// <summary>
        /// The web's absolute URL, loaded from SharePoint.
        /// </summary>
        internal static string GetUrl(this Web web)
        {
            web.Context.Load(web, w => w.Url);
            web.Context.ExecuteQueryRetry();
            return web.Url;
        }

        /// <summary>
        /// A context for another web of the same tenant, signed in as the original: each of its
        /// requests goes through the original's ExecutingWebRequest handlers. The caller disposes it.
        /// </summary>
        internal static ClientContext Clone(this ClientContext context, string webUrl)
        {
            var clone = new ClientContext(webUrl);
            clone.ExecutingWebRequest += (sender, args) => OnExecutingWebRequest.Invoke(context, new object[] { args });
            return clone;
        }
    }
}
