// Sign-in stand-in: Microsoft Entra ID is a sign-in service that is not rebuilt here. This is a
// loopback token endpoint: a profile's UserUrl points at it, and it answers each POST that names a
// client_id with a new bearer token in the OAuth 2.0 token response form.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;

namespace SignIn;

public sealed class TokenEndpoint : IDisposable
{
    private readonly HttpListener _listener = new();
    private int _requestCount;

    public TokenEndpoint()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/token/";
        probe.Stop();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = ServeAsync();
    }

    public string Url { get; }

    /// <summary>The lifetime of the tokens it issues from now on.</summary>
    public int LifetimeSeconds { get; set; } = 3600;

    /// <summary>How many tokens it has issued.</summary>
    public int RequestCount => _requestCount;

    private async Task ServeAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
            using var reader = new StreamReader(context.Request.InputStream);
            var form = System.Web.HttpUtility.ParseQueryString(await reader.ReadToEndAsync());
            object answer;
            if (context.Request.HttpMethod != "POST" || string.IsNullOrEmpty(form["client_id"]))
            {
                context.Response.StatusCode = 400;
                answer = new { error = "invalid_request" };
            }
            else
            {
                Interlocked.Increment(ref _requestCount);
                answer = new { access_token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)), token_type = "Bearer", expires_in = LifetimeSeconds };
            }
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(JsonSerializer.SerializeToUtf8Bytes(answer));
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
