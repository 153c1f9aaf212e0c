/*
 * Streams every item of a list page by page. Each page loads through the throttling retry helper,
 * and its items are yielded before the next page is requested.
 */
using Microsoft.SharePoint.Client;

namespace SharepointToolbox.Core.Helpers;

public static class SharePointPaginationHelper
{
    public static async IAsyncEnumerable<ListItem> GetAllItemsAsync(ClientContext ctx, List list, CamlQuery? baseQuery = null, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        // Without a query, each page holds up to 5000 items.
        baseQuery ??= CamlQuery.CreateAllItemsQuery(5000);
        ListItemCollectionPosition? pos = null;

        do
        {
            ct.ThrowIfCancellationRequested();
            baseQuery.ListItemCollectionPosition = pos;
            var items = list.GetItems(baseQuery);
            ctx.Load(items);
            await ExecuteQueryRetryHelper.ExecuteQueryRetryAsync(ctx);

            foreach (var item in items)
            {
                yield return item;
            }
            // The server gives a null position after the last page, which ends the loop.
            pos = items.ListItemCollectionPosition;
        } while (pos != null);
    }
}
