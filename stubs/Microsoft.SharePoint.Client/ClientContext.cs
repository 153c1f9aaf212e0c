// Replacement for the SharePoint client object model: only the members this project calls, in the
// namespaces its files use, working on the SharePoint stand-in's tenant file (Tenant.cs).
using System.Collections;
using System.Linq.Expressions;
using System.Net;

namespace Microsoft.SharePoint.Client;

/// <summary>
/// Load and the request methods queue and run work against the tenant: what a query returns is
/// filled in when ExecuteQuery runs.
/// </summary>
public class ClientRuntimeContext : IDisposable
{
    private readonly List<Action> pending = [];

    public ClientRuntimeContext(string webFullUrl)
    {
        Url = webFullUrl;
        Tenant = TenantData.Load();
    }

    public string Url { get; }

    internal TenantData Tenant { get; }

    /// <summary>Raised before each request; the caller adds its bearer token to the headers.</summary>
    public event EventHandler<WebRequestEventArgs>? ExecutingWebRequest;

    protected virtual void OnExecutingWebRequest(WebRequestEventArgs args) => ExecutingWebRequest?.Invoke(this, args);

    public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject =>
        pending.Add(clientObject.Retrieve);

    internal void Enqueue(Action action) => pending.Add(action);

    /// <summary>The stand-in refuses a request that carries no bearer token.</summary>
    public virtual void ExecuteQuery()
    {
        var request = new WebRequestEventArgs();
        OnExecutingWebRequest(request);
        if (request.WebRequestExecutor.RequestHeaders[HttpRequestHeader.Authorization] is not { Length: > 7 } authorization ||
            !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            throw new ClientRequestException("The remote server returned an error: (401) Unauthorized.");
        var batch = pending.ToList();
        pending.Clear();
        foreach (var action in batch)
            action();
    }

    public Task ExecuteQueryAsync() => Task.Run(ExecuteQuery);

    public void Dispose() => GC.SuppressFinalize(this);
}

public class ClientContext : ClientRuntimeContext
{
    private Web? web;
    private Site? site;

    public ClientContext(string webFullUrl) : base(webFullUrl)
    {
    }

    public Web Web => web ??= new Web(this, FindWeb());

    public Site Site => site ??= new Site(this, FindWeb().Site);

    private WebData FindWeb() => Tenant.FindWeb(Url) ??
        throw new ClientRequestException($"The remote server returned an error: (404) Not Found. {Url}");
}

public sealed class WebRequestEventArgs : EventArgs
{
    public WebRequestExecutor WebRequestExecutor { get; } = new();
}

public sealed class WebRequestExecutor
{
    public WebHeaderCollection RequestHeaders { get; } = new();
}

public abstract class ClientObject
{
    protected ClientObject(ClientRuntimeContext context) => Context = context;

    public ClientRuntimeContext Context { get; }

    internal virtual void Retrieve()
    {
    }
}

public abstract class ClientObjectCollection<T> : ClientObject, IEnumerable<T>
{
    private protected ClientObjectCollection(ClientRuntimeContext context, IEnumerable<T> items) : base(context) =>
        Items = items.ToList();

    private protected List<T> Items { get; set; }

    public int Count => Items.Count;

    public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public static class ClientObjectQueryableExtension
{
    /// <summary>Names the properties to load with each element; every property is read from the tenant file.</summary>
    public static IEnumerable<T> Include<T>(this ClientObjectCollection<T> clientObjects, params Expression<Func<T, object>>[] retrievals) =>
        clientObjects;
}

public sealed class ClientResult<T>
{
    public T Value { get; internal set; } = default!;
}

public class ClientRequestException : Exception
{
    public ClientRequestException(string message) : base(message)
    {
    }
}

public class ServerException : Exception
{
    internal ServerException(string message, string serverErrorTypeName) : base(message) =>
        ServerErrorTypeName = serverErrorTypeName;

    public string ServerErrorTypeName { get; }

    internal static ServerException NotFound(string url) =>
        new($"File Not Found. {url}", "System.IO.FileNotFoundException");
}
