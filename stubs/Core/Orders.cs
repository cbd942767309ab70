// Stand-in for Garvora.Core.Orders: order parts shared by the apps (guest allergy, input values).
namespace Garvora.Core.Orders;

/// <summary>The guest's allergens (codes) and a free note, kept on the order.</summary>
public sealed record GuestAllergy(IReadOnlyList<string> Codes, string? Note);

/// <summary>A value the guest filled in for an item's input field: text or an uploaded file.</summary>
public sealed record OrderInputValue(string? FieldId, string? Label, string? Value, string? FileKey);
