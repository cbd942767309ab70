using System.Security.Cryptography;

namespace WeldeFen.Lan;

/// <summary>Kanal smenskog cet-a.</summary>
/// <param name="Id">identifikator kanala</param>
/// <param name="Kind">vrsta kanala</param>
/// <param name="Title">opis za prikaz</param>
public sealed record ShiftChatChannel(string Id, ShiftChatChannelKind Kind, string Title = "");

/// <summary>
/// Clan smene za cet: Sub identifikator, Name prikazno ime, Role uloga.
/// </summary>
public sealed record ShiftChatRosterEntry(string Sub, string Name, string Role = "");
