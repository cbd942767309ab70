// Part of the local point (see AuthServices): the in-process server behind AuthServices.Http. A
// route is a static method marked [PointRoute] anywhere in this assembly; it gets the request and
// the caller's kept sign-in and answers a status with a JSON body.
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Signal;

namespace Garvora.Auth;

[AttributeUsage(AttributeTargets.Method)]
public sealed class PointRouteAttribute(string method, string path) : Attribute
{
    public string Method { get; } = method;
    public string Path { get; } = path;
}

/// <summary>One request to the point: who calls, the path, the query and the JSON body.</summary>
public sealed record PointRequest(AuthServices Auth, KeptSignIn Caller, string Method, string Path,
    IReadOnlyDictionary<string, string> Query, JsonNode? Body)
{
    public FolderStorage Store => (FolderStorage)Auth.Storage;
    public string Bucket => Auth.Sessions.Brand.DataBucket;
    public string? Q(string name) => Query.TryGetValue(name, out var v) ? v : null;
}

public sealed record PointReply(int Status, JsonNode? Body)
{
    public static PointReply Ok(JsonNode? body) => new(200, body);
    public static PointReply Error(int status, string error, string? reason = null) =>
        new(status, new JsonObject { ["error"] = error, ["reason"] = reason });
}

public sealed class PointHttpHandler(AuthServices auth) : HttpMessageHandler
{
    private static readonly IReadOnlyList<(PointRouteAttribute Route, MethodInfo Method)> Routes =
        LoadableTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Select(m => (Route: m.GetCustomAttribute<PointRouteAttribute>()!, Method: m))
            .Where(x => x.Route is not null)
            .ToList();

    /// <summary>The assembly's types that load here (its WPF controls don't where WPF is missing).</summary>
    private static IEnumerable<Type> LoadableTypes()
    {
        try { return typeof(PointHttpHandler).Assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.OfType<Type>(); }
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var uri = request.RequestUri!;
        // A host other than the API base's throws HttpRequestException, the exception a network
        // handler raises for an unreachable host, so AuthHttp.IsNetwork counts it as a network
        // failure rather than a server reply. Requests to the API host are answered here
        // in-process and never reach a network.
        if (!string.Equals(uri.Host, new Uri(auth.Sessions.Brand.ApiBase).Host, StringComparison.OrdinalIgnoreCase))
            throw new HttpRequestException("no route to host " + uri.Host);
        var reply = await AnswerAsync(request, uri, ct).ConfigureAwait(false);
        return new HttpResponseMessage((HttpStatusCode)reply.Status)
        {
            Content = new StringContent(reply.Body?.ToJsonString() ?? "", Encoding.UTF8, "application/json"),
        };
    }

    private async Task<PointReply> AnswerAsync(HttpRequestMessage request, Uri uri, CancellationToken ct)
    {
        var caller = auth.Sessions.ByToken(request.Headers.Authorization?.Parameter);
        if (caller is null) return PointReply.Error(401, "unauthorized");
        var route = Routes.FirstOrDefault(r => r.Route.Method == request.Method.Method
            && string.Equals(r.Route.Path, uri.AbsolutePath, StringComparison.Ordinal));
        if (route.Method is null) return PointReply.Error(404, "not_found");
        JsonNode? body = null;
        if (request.Content is not null)
        {
            var text = await request.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            try { body = text.Length == 0 ? null : JsonNode.Parse(text); }
            catch (System.Text.Json.JsonException) { return PointReply.Error(400, "bad_json"); }
        }
        var query = uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split('=', 2))
            .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "");
        var req = new PointRequest(auth, caller, request.Method.Method, uri.AbsolutePath, query, body);
        return route.Method.Invoke(null, [req]) switch
        {
            Task<PointReply> t => await t.ConfigureAwait(false),
            PointReply r => r,
            _ => PointReply.Error(500, "bad_route"),
        };
    }
}
