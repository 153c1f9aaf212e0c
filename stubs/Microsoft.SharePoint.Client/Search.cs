// Replacement for the SharePoint search client, and the SharePoint stand-in's search: KQL evaluated
// over the sites, webs and list items of the tenant file (Tenant.cs).
using System.Globalization;
using System.Text.RegularExpressions;

namespace Microsoft.SharePoint.Client.Search.Query;

public sealed class KeywordQuery : ClientObject
{
    public KeywordQuery(ClientRuntimeContext context) : base(context)
    {
    }

    public string QueryText { get; set; } = "";
    public int RowLimit { get; set; } = 10;
    public int StartRow { get; set; }
    /// <summary>Accepted; the stand-in has no near-duplicate detection, so nothing is trimmed.</summary>
    public bool TrimDuplicates { get; set; } = true;
    public List<string> SelectProperties { get; } = [];
}

public sealed class SearchExecutor : ClientObject
{
    public SearchExecutor(ClientRuntimeContext context) : base(context)
    {
    }

    /// <summary>
    /// Matches are taken in the tenant file's order; a page starts at StartRow and holds at most
    /// RowLimit rows of the selected properties (every property when none is selected).
    /// </summary>
    public ClientResult<ResultTableCollection> ExecuteQuery(KeywordQuery query)
    {
        var (text, start, limit, select) = (query.QueryText, query.StartRow, query.RowLimit, query.SelectProperties.ToList());
        var result = new ClientResult<ResultTableCollection>();
        Context.Enqueue(() =>
        {
            var found = SearchIndex.Rows(Context.Tenant).Where(Kql.Parse(text)).ToList();
            // Any RowLimit is taken as given here, where SharePoint Online caps a page at 500
            // rows.
            var rows = found.Skip(start).Take(limit)
                .Select(row => select.Count == 0 ? row : select.ToDictionary(p => p, row.GetValueOrDefault, StringComparer.OrdinalIgnoreCase))
                .Select(row => (IDictionary<string, object>)row!)
                .ToList();
            // TotalRows is the exact match count here, where the real search service gives an
            // estimate.
            result.Value = [new ResultTable { TableType = KnownTableTypes.RelevantResults, ResultRows = rows, RowCount = rows.Count, TotalRows = found.Count }];
        });
        return result;
    }
}

public sealed class ResultTableCollection : List<ResultTable>
{
}

public sealed class ResultTable
{
    public string TableType { get; internal set; } = "";
    public int RowCount { get; internal set; }
    public int TotalRows { get; internal set; }
    public IEnumerable<IDictionary<string, object>> ResultRows { get; internal set; } = [];
}

public static class KnownTableTypes
{
    public const string RelevantResults = "RelevantResults";
}

/// <summary>
/// The managed properties of each site collection (STS_Site), web (STS_Web) and list item
/// (STS_ListItem_DocumentLibrary in libraries, STS_ListItem_GenericList elsewhere).
/// </summary>
internal static class SearchIndex
{
    internal static IEnumerable<Dictionary<string, object?>> Rows(TenantData tenant) =>
        tenant.AllWebs.SelectMany(web => web.Lists.SelectMany(l => l.Items).Select(ItemRow)
            .Prepend(Row(web, web.Parent == null ? "STS_Site" : "STS_Web", web.Url, web.Title)));

    private static Dictionary<string, object?> Row(WebData web, string contentClass, string path, string? title) =>
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["ContentClass"] = contentClass,
            ["Path"] = path,
            ["Title"] = title,
            ["SPWebUrl"] = web.Url,
            ["SiteTitle"] = web.Title,
            ["SiteId"] = web.Site.SiteId.ToString()
        };

    private static Dictionary<string, object?> ItemRow(ItemData item)
    {
        var values = item.Values;
        var name = values.GetValueOrDefault("FileLeafRef") as string;
        var row = Row(item.List.Web,
            item.List.BaseTemplate == 101 ? "STS_ListItem_DocumentLibrary" : "STS_ListItem_GenericList",
            item.List.Web.Authority + (item.FileRef ?? $"{item.List.Url}/DispForm.aspx?ID={item.Id}"),
            values.GetValueOrDefault("Title") as string ?? Path.GetFileNameWithoutExtension(name));
        var extension = item.IsFolder ? null : Path.GetExtension(name)?.TrimStart('.').ToLowerInvariant();
        row["FileName"] = name;
        row["FileExtension"] = extension;
        row["IsDocument"] = item.FileRef != null && !item.IsFolder;
        row["Size"] = values.GetValueOrDefault("File_x0020_Size");
        row["Author"] = (values.GetValueOrDefault("Author") as FieldUserValue)?.LookupValue;
        row["ModifiedBy"] = (values.GetValueOrDefault("Editor") as FieldUserValue)?.LookupValue;
        row["Created"] = values.GetValueOrDefault("Created");
        row["LastModifiedTime"] = row["Modified"] = values.GetValueOrDefault("Modified");
        row["ListItemId"] = item.Id;
        row["LibraryName"] = item.List.Title;
        row["FileRef"] = item.FileRef;
        row["UniqueId"] = values.GetValueOrDefault("UniqueId");
        return row;
    }
}

/// <summary>
/// KQL: free text, Property:value (a trailing * matches a prefix, a date matches its whole day),
/// Property:low..high, Property=, &lt;&gt;, &lt;, &lt;=, &gt; and &gt;=, Property:(a OR b),
/// parentheses, AND, OR and NOT. Terms side by side must all match.
/// </summary>
internal static class Kql
{
    private static readonly Regex Restriction = new(@"^(\w+)(:|>=|<=|<>|=|>|<)(.*)$");

    internal static Func<IReadOnlyDictionary<string, object?>, bool> Parse(string text)
    {
        var tokens = Tokenize(text);
        var position = 0;
        if (tokens.Count == 0)
            return _ => true;
        var expression = ParseOr(tokens, ref position, null);
        if (position < tokens.Count)
            throw new ServerException($"The query '{text}' has a syntax error at '{tokens[position]}'.", "Microsoft.Office.Server.Search.Query.QueryMalformedException");
        return expression;
    }

    private static List<string> Tokenize(string text)
    {
        var tokens = new List<string>();
        for (var i = 0; i < text.Length;)
        {
            if (char.IsWhiteSpace(text[i]))
            {
                i++;
                continue;
            }
            if (text[i] is '(' or ')')
            {
                tokens.Add(text[i++].ToString());
                continue;
            }
            var start = i;
            while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] is not '(' and not ')')
            {
                if (text[i++] == '"')
                    i = text.IndexOf('"', i) is var close and >= 0 ? close + 1 : text.Length;
            }
            tokens.Add(text[start..i]);
        }
        return tokens;
    }

    private static Func<IReadOnlyDictionary<string, object?>, bool> ParseOr(List<string> tokens, ref int position, string? property)
    {
        var left = ParseAnd(tokens, ref position, property);
        while (position < tokens.Count && tokens[position] == "OR")
        {
            position++;
            var (a, b) = (left, ParseAnd(tokens, ref position, property));
            left = row => a(row) || b(row);
        }
        return left;
    }

    private static Func<IReadOnlyDictionary<string, object?>, bool> ParseAnd(List<string> tokens, ref int position, string? property)
    {
        var left = ParseNot(tokens, ref position, property);
        while (position < tokens.Count && tokens[position] is not ")" and not "OR")
        {
            if (tokens[position] == "AND")
                position++;
            var (a, b) = (left, ParseNot(tokens, ref position, property));
            left = row => a(row) && b(row);
        }
        return left;
    }

    private static Func<IReadOnlyDictionary<string, object?>, bool> ParseNot(List<string> tokens, ref int position, string? property)
    {
        if (position < tokens.Count && tokens[position] == "NOT")
        {
            position++;
            var operand = ParseNot(tokens, ref position, property);
            return row => !operand(row);
        }
        return ParsePrimary(tokens, ref position, property);
    }

    private static Func<IReadOnlyDictionary<string, object?>, bool> ParsePrimary(List<string> tokens, ref int position, string? property)
    {
        if (position >= tokens.Count || tokens[position] == ")")
            throw new ServerException("The query ends where a term is expected.", "Microsoft.Office.Server.Search.Query.QueryMalformedException");
        var word = tokens[position++];
        if (word == "(")
            return Group(tokens, ref position, property);
        var match = Restriction.Match(word);
        if (!match.Success)
            return property == null ? FreeText(Unquote(word)) : Compare(property, ":", Unquote(word));
        if (match.Groups[3].Length == 0 && position < tokens.Count && tokens[position] == "(")
        {
            position++;
            return Group(tokens, ref position, match.Groups[1].Value);
        }
        return Compare(match.Groups[1].Value, match.Groups[2].Value, Unquote(match.Groups[3].Value));
    }

    private static Func<IReadOnlyDictionary<string, object?>, bool> Group(List<string> tokens, ref int position, string? property)
    {
        var inner = ParseOr(tokens, ref position, property);
        if (position >= tokens.Count || tokens[position++] != ")")
            throw new ServerException("The query has an unclosed parenthesis.", "Microsoft.Office.Server.Search.Query.QueryMalformedException");
        return inner;
    }

    private static string Unquote(string value) => value.Length >= 2 && value[0] == '"' && value[^1] == '"' ? value[1..^1] : value;

    /// <summary>
    /// Free text here matches any string property of the row rather than a full-text index.
    /// </summary>
    private static Func<IReadOnlyDictionary<string, object?>, bool> FreeText(string word) =>
        row => row.Values.OfType<string>().Any(value => Like(value, word));

    private static Func<IReadOnlyDictionary<string, object?>, bool> Compare(string property, string op, string value) =>
        row => row.GetValueOrDefault(property) is { } actual &&
               (actual is Array values ? values.Cast<object>() : [actual]).Any(a => Compare(a, op, value));

    private static bool Compare(object actual, string op, string value)
    {
        if (op == ":" && value.Split("..") is [var low, var high])
            return Order(actual, low) >= 0 && (Order(actual, high) <= 0 || actual is DateTime && high.Length <= 10 && SameDay(actual, high));
        return op switch
        {
            ":" when actual is DateTime && value.Length <= 10 => SameDay(actual, value),
            ":" when actual is string text => Like(text, value),
            ":" or "=" => Order(actual, value) == 0,
            "<>" => Order(actual, value) != 0,
            ">" => Order(actual, value) > 0,
            ">=" => Order(actual, value) >= 0,
            "<" => Order(actual, value) < 0,
            _ => Order(actual, value) <= 0
        };
    }

    /// <summary>A whole word or phrase of the text, or with a trailing * any word's prefix.</summary>
    private static bool Like(string text, string value) => value.EndsWith('*')
        ? Regex.IsMatch(text, @"(^|\W)" + Regex.Escape(value.TrimEnd('*')), RegexOptions.IgnoreCase)
        : Regex.IsMatch(text, @"(^|\W)" + Regex.Escape(value) + @"($|\W)", RegexOptions.IgnoreCase);

    private static bool SameDay(object actual, string value) =>
        DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day) && ((DateTime)actual).Date == day.Date;

    /// <summary>Compares as a date, a number or text, whichever the property's value is.</summary>
    private static int Order(object actual, string value) => actual switch
    {
        DateTime date => DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var other)
            ? date.CompareTo(other)
            : throw new ServerException($"'{value}' is not a date.", "Microsoft.Office.Server.Search.Query.QueryMalformedException"),
        long or int or double or bool when double.TryParse(value, CultureInfo.InvariantCulture, out var number) => Convert.ToDouble(actual).CompareTo(number),
        _ => string.Compare(Convert.ToString(actual, CultureInfo.InvariantCulture), value, StringComparison.OrdinalIgnoreCase)
    };
}
