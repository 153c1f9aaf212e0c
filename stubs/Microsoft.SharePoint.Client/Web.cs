// Replacement for the SharePoint client object model: sites, webs, lists, items and files, read
// from the SharePoint stand-in's tenant file (Tenant.cs).
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client;

/// <summary>
/// Wraps the tenant's site, web, list, item, file and field records as client objects. Properties
/// read those records directly, while item writes, not-found errors, file content and web URL
/// lookups are queued on the context and take effect only when the query runs. Collections are
/// built from projections of the records, except ListItemCollection. That one filters a single
/// list's items in Retrieve by the CAML view's Scope, its first Where element and its RowLimit,
/// then hands back a position for the next page while more matches remain.
/// </summary>
public sealed class Site : ClientObject
{
    private readonly WebData data;

    internal Site(ClientRuntimeContext context, WebData data) : base(context) => this.data = data;

    public Guid Id => data.SiteId;
    public string Url => data.Url;
}

public class SecurableObject : ClientObject
{
    private readonly ISecurableData? data;
    private readonly WebData? web;

    internal SecurableObject(ClientRuntimeContext context, ISecurableData? data, WebData? web) : base(context)
    {
        this.data = data;
        this.web = web;
    }

    public bool HasUniqueRoleAssignments => data!.HasUniqueRoleAssignments;

    public RoleAssignmentCollection RoleAssignments => new(Context, data!.EffectiveAssignments(), web!);
}

public sealed class Web : SecurableObject
{
    private readonly WebData data;

    internal Web(ClientRuntimeContext context, WebData data) : base(context, data, data) => this.data = data;

    public Guid Id => data.Id;
    public string Title => data.Title;
    public string Url => data.Url;
    public ListCollection Lists => new(Context, data.Lists.Select(l => new List(Context, l)));
    public WebCollection Webs => new(Context, data.Webs.Select(w => new Web(Context, w)));

    /// <summary>The item behind a file or folder of this web, by its decoded server-relative URL.</summary>
    public ListItem GetListItem(string strUrl)
    {
        var found = data.Lists.SelectMany(l => l.Items)
            .FirstOrDefault(i => string.Equals(i.FileRef, strUrl, StringComparison.OrdinalIgnoreCase));
        var item = new ListItem(Context, found);
        if (found == null)
            Context.Enqueue(() => throw ServerException.NotFound(strUrl));
        return item;
    }

    public File GetFileByServerRelativePath(ResourcePath serverRelativePath)
    {
        var found = Context.Tenant.AllWebs.SelectMany(w => w.Lists).SelectMany(l => l.Items)
            .FirstOrDefault(i => !i.IsFolder && string.Equals(i.FileRef, serverRelativePath.DecodedUrl, StringComparison.OrdinalIgnoreCase)
                                 && i.List.Web.Authority == data.Authority);
        if (found == null)
            Context.Enqueue(() => throw ServerException.NotFound(serverRelativePath.DecodedUrl));
        return new File(Context, found);
    }

    /// <summary>The URL of the web that holds the page, known once the query runs.</summary>
    public static ClientResult<string> GetWebUrlFromPageUrl(ClientRuntimeContext context, string pageFullUrl)
    {
        var result = new ClientResult<string>();
        context.Enqueue(() => result.Value = context.Tenant.FindWeb(pageFullUrl)?.Url ?? "");
        return result;
    }
}

public sealed class WebCollection : ClientObjectCollection<Web>
{
    internal WebCollection(ClientRuntimeContext context, IEnumerable<Web> webs) : base(context, webs)
    {
    }
}

public sealed class List : SecurableObject
{
    private readonly ListData data;

    internal List(ClientRuntimeContext context, ListData data) : base(context, data, data.Web) => this.data = data;

    public Guid Id => data.Id;
    public string Title => data.Title;
    public int BaseTemplate => data.BaseTemplate;
    public bool Hidden => data.Hidden;
    public int ItemCount => data.Items.Count;
    public string DefaultViewUrl => data.DefaultViewUrl ?? data.Url;
    public ContentTypeCollection ContentTypes => new(Context, data.ContentTypes.Select(c => new ContentType(Context, c.Id)));
    public FieldCollection Fields => new(Context, data.Fields.Select(f => new Field(Context, f)));
    public Folder RootFolder => new(Context, data, data.Url);

    public ListItemCollection GetItems(CamlQuery query) =>
        new(Context, data, query.ViewXml, query.FolderServerRelativeUrl, query.ListItemCollectionPosition);
}

public sealed class ListCollection : ClientObjectCollection<List>
{
    internal ListCollection(ClientRuntimeContext context, IEnumerable<List> lists) : base(context, lists)
    {
    }
}

public sealed class ListItem : SecurableObject
{
    private readonly ItemData? data;
    private readonly Dictionary<string, object?> changes = [];

    internal ListItem(ClientRuntimeContext context, ItemData? data)
        : base(context, data, data?.List.Web) => this.data = data;

    public int Id => data?.Id ?? 0;
    public Dictionary<string, object?> FieldValues => data?.Values ?? [];

    public object? this[string fieldName]
    {
        get => FieldValues[fieldName];
        set => changes[fieldName] = value;
    }

    /// <summary>Writes the set values without a new version, editor or modified date.</summary>
    public void SystemUpdate() => Update();

    /// <summary>
    /// This Update writes only the values set through the indexer. SharePoint's Update also stamps
    /// Modified and Editor and makes a new version, so here it does exactly what SystemUpdate does.
    /// </summary>
    public void Update()
    {
        var values = changes.ToDictionary();
        changes.Clear();
        Context.Enqueue(() =>
        {
            foreach (var (name, value) in values)
                FieldValues[name] = value;
        });
    }
}

/// <summary>
/// One page of a CAML query: the query's scope, simple Where comparisons and paged RowLimit are
/// honoured, items come in ID order, and the position points past the page's last ID.
/// </summary>
public sealed class ListItemCollection : ClientObjectCollection<ListItem>
{
    private readonly ListData list;
    private readonly XElement view;
    private readonly string folder;
    private readonly int afterId;

    internal ListItemCollection(ClientRuntimeContext context, ListData list, string? viewXml, string? folder, ListItemCollectionPosition? position)
        : base(context, [])
    {
        this.list = list;
        view = XElement.Parse(string.IsNullOrWhiteSpace(viewXml) ? "<View/>" : viewXml);
        this.folder = folder ?? list.Url;
        var paging = position?.PagingInfo.Split('&').FirstOrDefault(p => p.StartsWith("p_ID=", StringComparison.Ordinal));
        // Only the p_ID part of the paging string is read. SharePoint's paging string can also
        // carry the last row's sort-field values, which are ignored here.
        afterId = paging == null ? 0 : int.Parse(paging["p_ID=".Length..]);
    }

    public ListItemCollectionPosition? ListItemCollectionPosition { get; private set; }

    internal override void Retrieve()
    {
        var scope = (string?)view.Attribute("Scope");
        var where = view.Element("Query")?.Element("Where")?.Elements().FirstOrDefault();
        var rowLimit = (int?)view.Element("RowLimit") ?? int.MaxValue;
        // Items always come back in ID order, and any OrderBy in the view is ignored, whereas
        // SharePoint sorts by the query's OrderBy.
        var matches = list.Items
            .Where(i => scope switch
            {
                "RecursiveAll" => TenantData.IsUnder(i.DirRef, folder),
                "Recursive" => !i.IsFolder && TenantData.IsUnder(i.DirRef, folder),
                _ => string.Equals(i.DirRef.TrimEnd('/'), folder.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)
            })
            .Where(i => where == null || Matches(where, i.Values))
            .Where(i => i.Id > afterId)
            .OrderBy(i => i.Id)
            .ToList();
        var page = matches.Take(rowLimit).ToList();
        Items = page.Select(i => new ListItem(Context, i)).ToList();
        ListItemCollectionPosition = matches.Count > page.Count
            ? new ListItemCollectionPosition { PagingInfo = $"Paged=TRUE&p_ID={page[^1].Id}" }
            : null;
    }

    private static bool Matches(XElement condition, IReadOnlyDictionary<string, object?> values)
    {
        if (condition.Name.LocalName is "And" or "Or")
        {
            var results = condition.Elements().Select(c => Matches(c, values));
            return condition.Name.LocalName == "And" ? results.All(r => r) : results.Any(r => r);
        }
        var field = (string?)condition.Element("FieldRef")?.Attribute("Name") ?? "";
        var actual = values.GetValueOrDefault(field);
        if (condition.Name.LocalName == "IsNull")
            return actual == null;
        if (condition.Name.LocalName == "IsNotNull")
            return actual != null;
        var expected = (string?)condition.Element("Value") ?? "";
        var compared = actual is IConvertible and not string && double.TryParse(expected, out var number)
            ? Convert.ToDouble(actual).CompareTo(number)
            : string.Compare(Convert.ToString(actual), expected, StringComparison.OrdinalIgnoreCase);
        // Only these comparisons, plus And, Or, IsNull and IsNotNull, are evaluated here. Other
        // CAML elements such as In or DateRangesOverlap throw in this stub, while SharePoint
        // evaluates them.
        return condition.Name.LocalName switch
        {
            "Eq" => compared == 0,
            "Neq" => compared != 0,
            "Gt" => compared > 0,
            "Geq" => compared >= 0,
            "Lt" => compared < 0,
            "Leq" => compared <= 0,
            "BeginsWith" => Convert.ToString(actual)?.StartsWith(expected, StringComparison.OrdinalIgnoreCase) == true,
            "Contains" => Convert.ToString(actual)?.Contains(expected, StringComparison.OrdinalIgnoreCase) == true,
            _ => throw new ServerException($"The CAML element {condition.Name.LocalName} is not supported.", "Microsoft.SharePoint.SPException")
        };
    }
}

public sealed class ListItemCollectionPosition
{
    public string PagingInfo { get; set; } = "";
}

public sealed class CamlQuery
{
    public string? ViewXml { get; set; }
    public string? FolderServerRelativeUrl { get; set; }
    public ListItemCollectionPosition? ListItemCollectionPosition { get; set; }

    public static CamlQuery CreateAllItemsQuery(int rowLimit) =>
        new() { ViewXml = $"<View Scope='RecursiveAll'><RowLimit Paged='TRUE'>{rowLimit}</RowLimit></View>" };
}

public sealed class File : ClientObject
{
    private readonly ItemData? data;

    internal File(ClientRuntimeContext context, ItemData? data) : base(context) => this.data = data;

    public bool Exists => data != null;
    public string Name => (string)data!.Values["FileLeafRef"]!;
    public string ServerRelativeUrl => data!.FileRef!;
    public Guid UniqueId => Guid.TryParse(data!.Values.GetValueOrDefault("UniqueId") as string, out var id) ? id : Guid.Empty;
    public Guid ListId => data!.List.Id;

    /// <summary>The content, once the query runs.</summary>
    public ClientResult<Stream> OpenBinaryStream()
    {
        var result = new ClientResult<Stream>();
        // The stream holds the item's text content encoded as UTF-8, whereas SharePoint returns
        // the file's stored bytes.
        Context.Enqueue(() => result.Value = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data!.Content)));
        return result;
    }

    /// <summary>The user in the item's Author field.</summary>
    public User? Author => data!.Values.GetValueOrDefault("Author") is FieldUserValue author
        ? new User(Context, data.List.Web.Site.Users.FirstOrDefault(u => u.Id == author.LookupId) ??
                            new PrincipalData { Id = author.LookupId, Title = author.LookupValue ?? "" })
        : null;
}

public sealed class Folder : ClientObject
{
    private readonly ListData list;

    internal Folder(ClientRuntimeContext context, ListData list, string serverRelativeUrl) : base(context)
    {
        this.list = list;
        ServerRelativeUrl = serverRelativeUrl;
    }

    public string ServerRelativeUrl { get; }
    public string Name => ServerRelativeUrl[(ServerRelativeUrl.LastIndexOf('/') + 1)..];

    public FolderCollection Folders => new(Context, list.Items
        .Where(i => i.IsFolder && string.Equals(i.DirRef, ServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
        .Select(i => new Folder(Context, list, i.FileRef!)));

    /// <summary>
    /// Summed over the files below the folder: File_x0020_Size is a file's current stream, and
    /// SMTotalSize, when given, its size with every version.
    /// </summary>
    public StorageMetrics StorageMetrics
    {
        get
        {
            var files = list.Items.Where(i => !i.IsFolder && i.FileRef != null && TenantData.IsUnder(i.DirRef, ServerRelativeUrl)).ToList();
            long Size(ItemData file, string name) => Convert.ToInt64(file.Values.GetValueOrDefault(name) ?? file.Values.GetValueOrDefault("File_x0020_Size") ?? 0L);
            return new StorageMetrics
            {
                TotalFileStreamSize = files.Sum(f => Size(f, "File_x0020_Size")),
                TotalSize = files.Sum(f => Size(f, "SMTotalSize")),
                TotalFileCount = files.Count,
                LastModified = files.Select(f => f.Values.GetValueOrDefault("Modified")).OfType<DateTime>().DefaultIfEmpty().Max()
            };
        }
    }
}

public sealed class FolderCollection : ClientObjectCollection<Folder>
{
    internal FolderCollection(ClientRuntimeContext context, IEnumerable<Folder> folders) : base(context, folders)
    {
    }
}

public sealed class StorageMetrics
{
    public long TotalSize { get; internal set; }
    public long TotalFileStreamSize { get; internal set; }
    public long TotalFileCount { get; internal set; }
    public DateTime LastModified { get; internal set; }
}

public sealed class ResourcePath
{
    private ResourcePath(string decodedUrl) => DecodedUrl = decodedUrl;

    public string DecodedUrl { get; }

    public static ResourcePath FromDecodedUrl(string decodedUrl) => new(decodedUrl);
}

public sealed class ContentType : ClientObject
{
    internal ContentType(ClientRuntimeContext context, string id) : base(context) => Id = new ContentTypeId(id);

    public ContentTypeId Id { get; }

    /// <summary>
    /// Content type IDs nest: a child adds "00" and a GUID, or two hex digits, to its parent's ID.
    /// </summary>
    public ContentType Parent => new(Context, Id.StringValue.Length > 34 && Id.StringValue[^34..^32] == "00"
        ? Id.StringValue[..^34]
        : Id.StringValue[..Math.Max(2, Id.StringValue.Length - 2)]);
}

public sealed class ContentTypeId
{
    internal ContentTypeId(string value) => StringValue = value;

    public string StringValue { get; }
}

public sealed class ContentTypeCollection : ClientObjectCollection<ContentType>
{
    internal ContentTypeCollection(ClientRuntimeContext context, IEnumerable<ContentType> contentTypes) : base(context, contentTypes)
    {
    }
}

public sealed class Field : ClientObject
{
    private readonly FieldData data;

    internal Field(ClientRuntimeContext context, FieldData data) : base(context) => this.data = data;

    public Guid Id => data.Id;
    public string InternalName => data.InternalName;
    public string SchemaXmlWithResourceTokens => data.SchemaXml;
}

public sealed class FieldCollection : ClientObjectCollection<Field>
{
    internal FieldCollection(ClientRuntimeContext context, IEnumerable<Field> fields) : base(context, fields)
    {
    }
}

public sealed class FieldUserValue
{
    public int LookupId { get; set; }
    public string? LookupValue { get; set; }
}

public sealed class FieldUrlValue
{
    public string Url { get; set; } = "";
}
