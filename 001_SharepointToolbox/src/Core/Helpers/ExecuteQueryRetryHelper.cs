/*
 * Runs a client context's pending query, retrying only when the error message mentions 429, 503 or
 * throttling (in any casing). Before each retry it reports an indeterminate progress message and
 * waits, doubling the wait every time.
 */
using Microsoft.SharePoint.Client;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Core.Helpers;

public static class ExecuteQueryRetryHelper
{
    public static async Task ExecuteQueryRetryAsync(ClientContext ctx, IProgress<OperationProgress>? progress = null, CancellationToken ct = default)
    {
        const int maxRetries = 5;
        // The waits run 15, 30, 60, 120 and then 240 seconds. A sixth failure, or any other error,
        // propagates.
        int delaySeconds = 15;

        for (int attempt = 0; ; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                await ctx.ExecuteQueryAsync();
                return;
            }
            catch (Exception ex) when (attempt < maxRetries &&
                (ex.Message.Contains("429") || ex.Message.Contains("503") ||
                 ex.Message.Contains("throttl", StringComparison.OrdinalIgnoreCase)))
            {
                progress?.Report(OperationProgress.Indeterminate($"Throttled, waiting {delaySeconds}s before retry {attempt+1}/{maxRetries}..."));
                await Task.Delay(delaySeconds * 1000);
                delaySeconds *= 2; // exponential backoff
            }
        }
    }
}
