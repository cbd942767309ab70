// Stand-in for Garvora.Print.Bridge: the POS print bridge (receipt printer and fiscal register on
// the point's network). Plain stand-in: there is no bridge on this device and nothing is sent on a
// network; the outcomes have the shapes the callers switch on. The saved bridge is read from the
// app's print/setup.json.
using System.Text.Json.Nodes;

namespace Garvora.Print.Bridge;

/// <summary>Where a bridge listens.</summary>
public sealed record BridgeLink(string Host, int Port)
{
    public static BridgeLink Loopback(int port) => new("localhost", port);
}

/// <summary>What a request to the bridge came to.</summary>
public abstract record BridgeHttpReply
{
    public sealed record Answered(int Status, string Body) : BridgeHttpReply;

    /// <summary>The bridge answered something unreadable.</summary>
    public sealed record Broken(string Reason) : BridgeHttpReply;

    public sealed record NotDelivered(string Reason) : BridgeHttpReply;
}

public sealed class BridgePrintClient(TimeSpan? fiscalTimeout = null)
{
    /// <summary>The port of a bridge on this device; null: none runs here.</summary>
    public static Task<int?> FindLocalBridgeAsync(int timeoutMs, CancellationToken ct) => Task.FromResult<int?>(null);

    /// <summary>The locations a local bridge serves; none without a bridge.</summary>
    public static Task<IReadOnlyList<string>> LocalBridgeLocationsAsync(int port, int timeoutMs, CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<string>>([]);

    public Task<BridgeHttpReply> PostJsonAsync(BridgeLink link, string path, JsonObject payload, CancellationToken ct) =>
        Task.FromResult<BridgeHttpReply>(new BridgeHttpReply.NotDelivered($"no bridge at {link.Host}:{link.Port}"));

    public Task<BridgeHttpReply> PostPrintAsync(BridgeLink link, JsonObject body, CancellationToken ct) =>
        PostJsonAsync(link, "/print", body, ct);
}

/// <summary>A fiscal sale on the register.</summary>
public abstract record LanSaleOutcome
{
    public sealed record Sold(string? ReceiptNo) : LanSaleOutcome;

    public sealed record Failed(string Reason) : LanSaleOutcome;

    public sealed record Unreachable(string Reason) : LanSaleOutcome;
}

/// <summary>A receipt print.</summary>
public abstract record LanPrintOutcome
{
    public sealed record Printed : LanPrintOutcome;

    public sealed record Failed(string Reason) : LanPrintOutcome;

    public sealed record Unreachable(string Reason) : LanPrintOutcome;

    public static LanPrintOutcome FromHttp(int status, string body) =>
        status is >= 200 and < 300 ? new Printed() : new Failed(Error(body) ?? "http " + status);

    internal static string? Error(string body)
    {
        try { return (string?)JsonNode.Parse(body)?["error"]; }
        catch (System.Text.Json.JsonException) { return null; }
    }
}

public static class LanFiscal
{
    public static LanSaleOutcome FromHttp(int status, string body) => status is >= 200 and < 300
        ? new LanSaleOutcome.Sold(JsonNode.Parse(body)?["receiptNo"]?.ToString())
        : new LanSaleOutcome.Failed(LanPrintOutcome.Error(body) ?? "http " + status);
}
