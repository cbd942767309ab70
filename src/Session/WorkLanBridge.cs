using System.Text.Json.Nodes;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;
using Garvora.Print;
using Garvora.Print.Bridge;

namespace WeldeFen.Session;

/// <summary>
/// Non-interactive LAN-bridge routing for one rep session (see <see cref="BridgePrintClient"/>).
/// The bridge saved on this installation is tried first. Otherwise a reachable Garvora POS
/// bridge on this device is used for one of the rep's open locations. Null means no fiscal
/// device can be reached, and the caller falls back to the operator's own local printer.
/// Never opens a dialog. Owns the two transports for the session's lifetime.
/// </summary>
public sealed class WorkLanBridge
{
    private readonly string _dataRoot;
    private readonly BridgePrintClient _print;
    private readonly BridgePrintClient _fiscal;

    public WorkLanBridge(string dataRoot)
    {
        _dataRoot = dataRoot;
        _print = new BridgePrintClient();
        // Fiscal sales get their own client with a 45-second fiscal timeout, separate from the
        // receipt-printing client.
        _fiscal = new BridgePrintClient(
            fiscalTimeout: TimeSpan.FromSeconds(45));
    }

    /// <summary>Tries the saved bridge first, then a reachable local Garvora POS bridge.
    /// Null means none was found, and the caller falls back to the local printer.</summary>
    public async Task<LanPrintOutcome?> PrintAsync(JsonObject body, CancellationToken ct)
    {
        // Null location means any local bridge will do for a receipt. The saved bridge always
        // wins, whatever locations it serves.
        var link = Saved() ?? await LocalAsync(null, ct);
        if (link is null) return null;
        return (await _print.PostPrintAsync(link, body, ct)) switch
        {
            BridgeHttpReply.Answered a => LanPrintOutcome.FromHttp(a.Status, a.Body),
            BridgeHttpReply.Broken f => new LanPrintOutcome.Failed(f.Reason),
            BridgeHttpReply.NotDelivered u => new LanPrintOutcome.Unreachable(u.Reason),
            _ => null,
        };
    }

    public async Task<LanSaleOutcome?> FiscalSaleAsync(string locationId, JsonObject payload, CancellationToken ct)
    {
        // The saved bridge is used without a location check. Only the local fallback must list
        // this location.
        var link = Saved() ?? await LocalAsync(locationId, ct);
        if (link is null) return null;
        return (await _fiscal.PostJsonAsync(link, "/fiscal/sale", payload, ct)) switch
        {
            BridgeHttpReply.Answered a => LanFiscal.FromHttp(a.Status, a.Body),
            BridgeHttpReply.Broken f => new LanSaleOutcome.Failed(f.Reason),
            BridgeHttpReply.NotDelivered u => new LanSaleOutcome.Unreachable(u.Reason),
            _ => null,
        };
    }

    /// <summary>The Garvora POS bridge on THIS device that serves
    /// <paramref name="forLocation"/>, or any location when it is null. Null means none.</summary>
    private static async Task<BridgeLink?> LocalAsync(string? forLocation, CancellationToken ct)
    {
        var port = await BridgePrintClient.FindLocalBridgeAsync(600, ct);
        if (port is null) return null;
        if (forLocation is not null)
        {
            var served = await BridgePrintClient.LocalBridgeLocationsAsync(port.Value, 1500, ct);
            // A local bridge that does not serve the location gives null; no other bridge is
            // tried.
            if (!served.Contains(forLocation)) return null;
        }
        return BridgeLink.Loopback(port.Value);
    }

    /// <summary>This installation's saved bridge, if any.</summary>
    private BridgeLink? Saved()
    {
        // Only IO and access errors count as "no saved bridge". Any other exception from reading
        // the setup reaches the caller.
        try { return new PrintSetupStore(Path.Combine(_dataRoot, "print", "setup.json")).State.Bridge; }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return null; }
    }
}
