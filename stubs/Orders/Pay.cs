// Stand-in for Garvora.Orders.Pay: the payment request and quote, and the open cash shifts of a
// location's registers. Working replacement: the registers are read by the point's /cash/shifts
// route from users/{owner}/locations/{id}/cash-registers.json.
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Auth.Canon;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Staff;

namespace Garvora.Orders.Pay;

/// <summary>What paying the order comes to (tip included in the bill total).</summary>
public sealed record PayQuote(double BillTotal, double CashDiscount, double? Due, double OrderDiscount, double Paid, double Tax,
    string? TaxCaption, double Tip);

/// <summary>A payment to take: method, tip, the cash shift and cashier, and the cash received.</summary>
public sealed record PayRequest(OrderSummary Order, double Tip, string Method, string? ShiftId, string? CashierSub, double? Received);

public sealed class CashShiftsClient(StaffApi staffApi)
{
    /// <summary>The location's open cash shifts; an error answer throws.</summary>
    public async Task<IReadOnlyList<CashShift>> OpenShiftsAsync(string locationId)
    {
        var reply = await staffApi.SendAsync(HttpMethod.Get, "/cash/shifts?status=open&locationId=" + Uri.EscapeDataString(locationId))
            .ConfigureAwait(false);
        if (!reply.IsSuccess) throw new HttpRequestException("cash shifts " + reply.Status);
        return GarvoraJson.Deserialize<List<CashShift>>(reply.Text);
    }
}

/// <summary>A register of a location and the shift open on it, if any.</summary>
internal sealed record CashRegister(string Id, string Name, CashRegister.Shift? OpenShift)
{
    public sealed record Shift(string Id, string CashierSub, string CashierName, string? OpenedAt);
}

internal static class CashRoutes
{
    [PointRoute("GET", "/cash/shifts")]
    private static async Task<PointReply> OpenShifts(PointRequest r)
    {
        var registers = (await LocalPoint.ReadAsync(r.Store, r.Bucket,
                $"users/{r.Caller.Owner}/locations/{r.Q("locationId")}/cash-registers.json").ConfigureAwait(false))
            .Deserialize<List<CashRegister>>(GarvoraJson.Options) ?? [];
        var open = registers.Where(g => g.OpenShift is not null)
            .Select(g => new CashShift(g.OpenShift!.Id, g.OpenShift.CashierName + " · " + g.Name, g.OpenShift.CashierSub));
        return PointReply.Ok(JsonSerializer.SerializeToNode(open.ToList(), GarvoraJson.Options));
    }
}
