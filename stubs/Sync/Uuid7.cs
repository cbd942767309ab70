// Stand-in for Garvora.Sync's Uuid7: time-ordered operation ids (RFC 9562 version 7). Working replacement.
using System.Security.Cryptography;

namespace Garvora.Sync;

public static class Uuid7
{
    /// <summary>A new id whose first 48 bits are the time in ms, so ids sort by creation.</summary>
    public static string Generate(long nowMs)
    {
        Span<byte> b = stackalloc byte[16];
        RandomNumberGenerator.Fill(b);
        for (var i = 0; i < 6; i++) b[i] = (byte)(nowMs >> (8 * (5 - i)));
        b[6] = (byte)(0x70 | (b[6] & 0x0F));
        b[8] = (byte)(0x80 | (b[8] & 0x3F));
        var hex = Convert.ToHexStringLower(b);
        return $"{hex[..8]}-{hex[8..12]}-{hex[12..16]}-{hex[16..20]}-{hex[20..]}";
    }
}
