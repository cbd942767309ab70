using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WeldeFen.Incoming;

/// <summary>
/// Исход сервера на запрос роли «точка приёма» (<c>admin/staff/order-acceptors</c>):
/// код и тело ответа.
/// </summary>
public readonly record struct AcceptorsReply(int Status, string? Body);

/// <summary>
/// Приём в запрошенном направлении не случился по решению сервера:
/// состава на сегодня нет (<c>not_assigned</c>) или приём стоит на паузе (<c>on_break</c>).
/// </summary>
public sealed class AcceptorsDeniedException : Exception
{
    /// <summary>
    /// Holds the server's description for not_assigned when the body has one, otherwise the denial
    /// code itself.
    /// </summary>
    public AcceptorsDeniedException(string reason) : base(reason) => Reason = reason;

    /// <summary>Причина отказа: описание сервера или код отказа.</summary>
    public string Reason { get; }
}

/// <summary>
/// Ответ не 2xx, который ни под какой отказ-решение сервера не попадает, или тело
/// успешного ответа, из которого снимок не разобрать.
/// </summary>
public sealed class AcceptorsApiException : Exception
{
    public AcceptorsApiException(int status, string? code) : base(code ?? "http_" + status)
    {
        Status = status;
        Code = code;
    }

    /// <summary>Код ответа сервера.</summary>
    public int Status { get; }

    /// <summary>Код отказа сервера (<c>error</c> из тела или <c>bad_reply</c>);
    /// <c>null</c>, если тело не разобрать.</summary>
    public string? Code { get; }
}

/// <summary>
/// HTTP-клиент маршрута точек приёма: чтение снимка, поворот выключателя и пульс.
/// </summary>
public sealed class OrderAcceptorsHttp : IOrderAcceptorsApi
{
    /// <summary>Путь маршрута точек приёма.</summary>
    public const string Path = "/admin/staff/order-acceptors";

    /// <summary>
    /// All three calls go through this delegate and nothing here wraps it, so any exception it
    /// throws reaches the caller unchanged; only the returned status and body are judged here.
    /// </summary>
    private readonly Func<HttpMethod, string, JsonObject?, CancellationToken, Task<AcceptorsReply>> _send;

    /// <param name="send">Доставка запроса: метод, путь, необязательное тело и отмена;
    /// возвращает код и тело ответа.</param>
    public OrderAcceptorsHttp(Func<HttpMethod, string, JsonObject?, CancellationToken, Task<AcceptorsReply>> send)
        => _send = send;

    /// <summary>
    /// Ответ → снимок, либо одно из двух: отказ решением сервера
    /// (<see cref="AcceptorsDeniedException"/>) или <see cref="AcceptorsApiException"/>.
    /// </summary>
    private static AcceptorsSnapshot Snapshot(AcceptorsReply reply, string locationId)
    {
        // A 2xx reply whose body Parse cannot turn into a snapshot (null) is an API error with
        // code bad_reply, not a denial.
        if (reply.Status is >= 200 and < 300)
            return AcceptorsSnapshot.Parse(reply.Body, locationId)
                   ?? throw new AcceptorsApiException(reply.Status, "bad_reply");

        // Code and reason are read only for non-2xx replies; a non-JSON or non-object body gives
        // both as null.
        var (error, reason) = Error(reply.Body);
        // 403/not_assigned, 409/on_break — решения сервера, а не обрыв связи.
        if (reply.Status is 403 && error == "not_assigned") throw new AcceptorsDeniedException(reason ?? error);
        if (reply.Status is 409 && error == "on_break") throw new AcceptorsDeniedException(error);
        // Every other pair ends here, including 403 with another code, on_break under another
        // status, or an unreadable body (null code).
        throw new AcceptorsApiException(reply.Status, error);
    }

    /// <summary>Код отказа маршрута и его словесное описание (<c>error</c>/<c>reason</c>);
    /// тело не JSON — ни кода, ни описания.</summary>
    private static (string? Error, string? Reason) Error(string? body)
    {
        try
        {
            // A null or empty body makes Parse throw JsonException, which the catch turns into no
            // code and no reason.
            using var doc = JsonDocument.Parse(body ?? string.Empty);
            var root = doc.RootElement;
            // A JSON array or scalar body carries neither field.
            return root.ValueKind is JsonValueKind.Object
                ? (Field(root, "error"), Field(root, "reason"))
                : (null, null);
        }
        catch (JsonException)
        {
            return (null, null);
        }
    }

    /// <summary>Снимок точки приёма (<c>GET</c>).</summary>
    public async Task<AcceptorsSnapshot> GetAsync(string locationId, CancellationToken ct = default)
        => Snapshot(await _send(HttpMethod.Get,
                Path + "?locationId=" + Uri.EscapeDataString(locationId), null, ct)
            .ConfigureAwait(false), locationId);

    /// <summary>Поворот выключателя (<c>POST /admin/staff/order-acceptors</c>): в ответе
    /// свежий снимок.</summary>
    public async Task<AcceptorsSnapshot> SetAsync(
        string locationId, bool on, string deviceId, CancellationToken ct = default)
        => Snapshot(await _send(HttpMethod.Post, Path, new JsonObject {
            ["locationId"] = locationId, ["on"] = on, ["deviceId"] = deviceId,
        }, ct).ConfigureAwait(false), locationId);

    /// <summary>
    /// Пульс (<c>POST /admin/staff/order-acceptors/pulse</c>): переотметка на
    /// сервере без поворота, в ответе свежий снимок.
    /// Исключения — как у <see cref="GetAsync"/>.
    /// </summary>
    public async Task<AcceptorsSnapshot> PulseAsync(
        string locationId, string deviceId, CancellationToken ct = default)
        => Snapshot(await _send(HttpMethod.Post, Path + "/pulse", new JsonObject {
            ["locationId"] = locationId, ["deviceId"] = deviceId,
        }, ct).ConfigureAwait(false), locationId);

    /// <summary>Строковое поле ответа; отсутствие и взятое не строкой — одно: пусто.</summary>
    internal static string? Field(JsonElement o, string k)
        => o.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() : null;
}
