// Stand-in for Garvora.Auth.Aws: the writer trust of the signed-in identity (may this person write orders).
namespace Garvora.Auth.Aws;

public abstract record WriterTrust
{
    public sealed record Full : WriterTrust;

    public sealed record ReadOnly(string Reason) : WriterTrust;
}
