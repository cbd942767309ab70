// Stand-in for Garvora.Orders.Hall: the hall's documents (tables, menu, reservations) and its logic.
namespace Garvora.Orders.Hall;

/// <summary>The guest of a delivery or pickup order.</summary>
public sealed record OrderCustomer
{
    public string? Name { get; init; }
    public string? Phone { get; init; }
    public string? PhoneCountry { get; init; }
    public string? Email { get; init; }
}

/// <summary>Where a delivery order goes.</summary>
public sealed record OrderDelivery
{
    public string? Address { get; init; }
    public double? Lat { get; init; }
    public double? Lng { get; init; }
    public string? PlaceId { get; init; }
    public string? Notes { get; init; }
}
