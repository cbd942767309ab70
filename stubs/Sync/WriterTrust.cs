// Stand-in for Garvora.Sync's writer trust: may this device's person write orders.
namespace Garvora.Sync;

public abstract record WriterTrust
{
    public sealed record Full : WriterTrust;

    public sealed record ReadOnly(string Reason) : WriterTrust;
}
