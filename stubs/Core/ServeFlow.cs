// Stand-in for Garvora.Core.Models' serve flow: how a waiter moves an order's lines along
// (accept → prepare → serve), steps back, cancels a line or takes the order over. Working
// replacement (pure logic).
using Garvora.Orders.Logic;

namespace Garvora.Core.Models;

public static class ServeFlow
{
    /// <summary>0 new, 1 accepted, 2 preparing or ready, 3 served; -1 for a cancelled or rejected line.</summary>
    public static int WorkflowStep(string status) => status switch
    {
        "accepted" => 1,
        "preparing" or "ready" => 2,
        "served" or "paid" => 3,
        "cancelled" or "rejected" => -1,
        _ => 0,
    };

    /// <summary>The status a tap on a station icon moves the line to; only forward, null otherwise.</summary>
    public static string? WorkflowTapTarget(int step, int icon) => step < 0 || icon <= step ? null : icon switch
    {
        1 => "accepted",
        2 => "preparing",
        3 => "served",
        _ => null,
    };

    /// <summary>One step back; null at the first step and for closed lines.</summary>
    public static string? PreviousWorkflowStatus(string status) => status switch
    {
        "accepted" => "new",
        "preparing" => "accepted",
        "ready" => "preparing",
        "served" => "ready",
        _ => null,
    };

    public static IReadOnlyList<OrderItem> ReadyToServe(IReadOnlyList<OrderItem> items) =>
        items.Where(i => Garvora.Orders.State.OrderAcceptance.EffectiveWorkflowStatus(i) == "ready").ToList();

    /// <summary>A new line goes at once; one the kitchen has asks first; a served or closed one can't be cancelled here.</summary>
    public static ItemCancelMode WaiterItemCancelMode(string status) => status switch
    {
        "new" => ItemCancelMode.Plain,
        "accepted" or "preparing" or "ready" => ItemCancelMode.Confirm,
        _ => ItemCancelMode.Direct,
    };

    /// <summary>A signed-in waiter may take over an order that isn't theirs.</summary>
    public static bool CanTakeOrder(string? mySub, string? waiterSub, bool isManager) =>
        !string.IsNullOrEmpty(mySub) && waiterSub != mySub;
}
