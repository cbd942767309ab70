// Stand-in for Garvora.Core.Models: the order and location documents of the point, as they are
// stored (camelCase JSON through GarvoraJson.Options) in the local point's object store.
using System.Text.Json;
using System.Text.Json.Serialization;
using Garvora.Core.Orders;

namespace Garvora.Core.Models;

/// <summary>One order as the lists show it: a row of the aggregate <c>orders.user.json</c>.</summary>
public sealed record OrderSummary
{
    public string OrderId { get; init; } = "";
    public int OrderNumber { get; init; }
    public string LocationId { get; init; } = "";
    public string Status { get; init; } = "new";
    /// <summary>dine-in, pickup, delivery.</summary>
    public string OrderType { get; init; } = "dine-in";
    public string? Source { get; init; }
    public string? QrCode { get; init; }
    public string? QrCodeName { get; init; }
    public string? TabName { get; init; }
    public string? CustomerName { get; init; }
    public string? WaiterSub { get; init; }
    public string? WaiterName { get; init; }
    public string? CreatedAt { get; init; }
    public string? UpdatedAt { get; init; }
    public string? SessionStart { get; init; }
    public double TotalAmount { get; init; }
    public int UnconfirmedAmount { get; init; }
    public double? TipAmount { get; init; }
    public string? PaymentStatus { get; init; }
    public int? Guests { get; init; }
    public int? ItemsCount { get; init; }
    public IReadOnlyList<ItemIdRef> ItemIds { get; init; } = [];
    public bool WaiterCallActive { get; init; }
    public string? WaiterCallAt { get; init; }
    public string? WaiterCallReason { get; init; }
    public bool WaiterCallAcknowledged { get; init; }
    public GuestAllergy? GuestAllergy { get; init; }
    public OrderAcceptanceFacts? AcceptanceFacts { get; init; }
    /// <summary>Who accepted the guest's or the platform's order.</summary>
    public Garvora.Orders.Logic.AcceptedBy? AcceptedBy { get; init; }
    /// <summary>The first held course and since when it waits, for the course-hold clocks.</summary>
    public OrderHold? Hold { get; init; }
}

/// <summary>A held course of an order and when its wait began (ISO; null while the course before it cooks).</summary>
public sealed record OrderHold(int Course, string? Since);

/// <summary>Who placed the order and how the waiter was chosen, for the acceptance rules.</summary>
public sealed record OrderAcceptanceFacts(string? PlacedAt, string? WaiterSource);

/// <summary>A line of an order card: item id, quantity, status code ("s") and line id ("l").</summary>
public sealed record ItemIdRef(string Id, double Qty, string S, string? L = null);

/// <summary>The full order document, one file per order under the location's order folder.</summary>
public sealed record OrderFile
{
    public string OrderId { get; init; } = "";
    public int? OrderNumber { get; init; }
    public int? OrderRevision { get; init; }
    public string LocationId { get; init; } = "";
    public string Status { get; init; } = "new";
    public string OrderType { get; init; } = "dine-in";
    public string? Source { get; init; }
    public string? QrCode { get; init; }
    public string? QrCodeName { get; init; }
    public string? TabName { get; set; }
    public string? Notes { get; init; }
    public int? Guests { get; init; }
    public string? CreatedAt { get; init; }
    public string? UpdatedAt { get; init; }
    public string? SessionStart { get; init; }
    public double? TipAmount { get; init; }
    public string? PaymentStatus { get; init; }
    public int UnconfirmedAmount { get; init; }
    public IReadOnlyList<OrderItem> Items { get; init; } = [];
    public OrderWaiter? Waiter { get; init; }
    public OrderWaiterCall? WaiterCall { get; init; }
    public Garvora.Orders.Hall.OrderCustomer? Customer { get; init; }
    public Garvora.Orders.Hall.OrderDelivery? Delivery { get; set; }
    /// <summary>Fire time of each held course: course number → ISO time.</summary>
    public IReadOnlyDictionary<string, string>? KitchenFireAt { get; init; }
    /// <summary>The table's whole-meal schedule (ISO time).</summary>
    public string? TableScheduledAt { get; init; }
    public KitchenReprint? KitchenReprint { get; init; }
    public PosPayment? PosPayment { get; init; }
    public GuestAllergy? GuestAllergy { get; init; }
    public OrderAcceptanceFacts? AcceptanceFacts { get; init; }
    public string? CancelReason { get; init; }
    public Garvora.Orders.Signals.CancelledBy? CancelledBy { get; init; }
    /// <summary>Who accepted the guest's order.</summary>
    public Garvora.Orders.Logic.AcceptedBy? AcceptedBy { get; init; }
    /// <summary>Tax added on top of the prices, in percent (the location's at the time of the order).</summary>
    public double? AddOnTax { get; init; }
    public IReadOnlyList<OrderPaymentRecord>? Payments { get; init; }

    /// <summary>Fields this version doesn't model, kept as they came.</summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? UnknownFields { get; init; }
}

public sealed record OrderWaiter(string Sub, string Name);

public sealed record OrderWaiterCall(bool Active, string? Reason, string? At = null, bool Acknowledged = false);

/// <summary>The last "repeat to kitchen": when, how many times, by whom.</summary>
public sealed record KitchenReprint(string At, int N, string? By);

/// <summary>A payment taken for the order.</summary>
public sealed record OrderPaymentRecord(string Method, double Amount, double Tip, string At, double? Received = null,
    string? ShiftId = null, string? CashierSub = null);

/// <summary>What the POS has done for the order's payment: the precheck print time.</summary>
public sealed record PosPayment(string? PrecheckAt);

/// <summary>One line of an order.</summary>
public sealed record OrderItem
{
    public string LineId { get; init; } = "";
    public string ItemId { get; init; } = "";
    public string? ItemName { get; init; }
    public double Quantity { get; init; } = 1;
    public double UnitPrice { get; init; }
    public double TotalPrice { get; init; }
    public bool? SoldByWeight { get; init; }
    /// <summary>new → accepted → preparing → ready → served; or cancelled, rejected.</summary>
    public string? WorkflowStatus { get; init; }
    public string? Note { get; init; }
    public int GuestNo { get; init; }
    /// <summary>Course number; null or 1 is the first course.</summary>
    public int? Course { get; init; }
    /// <summary>The line waits for its course to be fired.</summary>
    public bool Held { get; init; }
    /// <summary>The kitchen may prepare the held line ahead of its course.</summary>
    public bool PrepAhead { get; init; }
    public string? ReadyAt { get; init; }
    public IReadOnlyDictionary<string, string>? Variants { get; init; }
    public IReadOnlyList<string>? Addons { get; init; }
    public IReadOnlyDictionary<string, IReadOnlyList<string>>? Modifiers { get; init; }
    public List<OrderInputValue>? InputValues { get; init; }
}

/// <summary>A location (point of sale) of the owner, with its order acceptance settings.</summary>
public sealed record LocationInfo
{
    public string Id { get; init; } = "";
    public string DisplayName { get; init; } = "";
    public string Currency { get; init; } = "EUR";
    public string? Country { get; init; }
    public string? Timezone { get; init; }
    public string? BusinessType { get; init; }
    public bool? TaxOnTop { get; init; }
    public double? AddOnTax { get; init; }
    /// <summary>Whether waiters accept guest orders in the waiter app ("waiterApp.enabled").</summary>
    public WaiterAppSettings? WaiterApp { get; init; }
    /// <summary>Who accepts guest orders: "auto", "waiter" or "table_waiter".</summary>
    public string? GuestOrderAcceptance { get; init; }
    /// <summary>Whether guests may order before the order is accepted.</summary>
    public bool? GuestOrdersBeforeAcceptance { get; init; }
    /// <summary>Discount for paying cash, in percent.</summary>
    public double? CashDiscountPercent { get; init; }
}

public sealed record WaiterAppSettings(bool Enabled, IReadOnlyList<string>? Staff = null);

/// <summary>A location's profile document (<c>profile.location.json</c>).</summary>
public sealed record LocationProfile
{
    public string? Timezone { get; init; }
    public string? Country { get; init; }
    public string? SecondLanguage { get; init; }
}
