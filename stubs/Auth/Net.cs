// Stand-in for Garvora.Auth.Net: the signed HTTP client of the apps. Its handler is the local
// point's (PointHttpHandler), so requests are answered in-process.
using System.Net.Http.Headers;

namespace Garvora.Auth.Net;

/// <summary>A reply: status and body text.</summary>
public sealed record AuthReply(int Status, string Text)
{
    public bool IsSuccess => Status is >= 200 and < 300;
}

public static class AuthHttp
{
    /// <summary>Whether the failure is the network's (no answer), not the server's.</summary>
    public static bool IsNetwork(Exception e) =>
        e is HttpRequestException or IOException or TaskCanceledException { CancellationToken.IsCancellationRequested: false }
        || e.InnerException is { } inner && IsNetwork(inner);
}

public sealed class AuthHttpClient(HttpMessageHandler handler)
{
    private readonly HttpClient _http = new(handler) { Timeout = TimeSpan.FromSeconds(30) };

    public async Task<AuthReply> SendAsync(HttpMethod method, string url, byte[]? body, string? contentType,
        string? bearer, IReadOnlyDictionary<string, string>? headers, CancellationToken ct = default)
    {
        using var req = new HttpRequestMessage(method, url);
        if (body is not null)
        {
            req.Content = new ByteArrayContent(body);
            if (contentType is not null) req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
        }
        if (!string.IsNullOrWhiteSpace(bearer)) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        foreach (var (k, v) in headers ?? new Dictionary<string, string>()) req.Headers.TryAddWithoutValidation(k, v);
        using var res = await _http.SendAsync(req, ct).ConfigureAwait(false);
        return new AuthReply((int)res.StatusCode, await res.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
    }
}
