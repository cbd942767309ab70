// Stand-in for Garvora.Core.Support's Sync: the sync helpers under their support name. Working replacement.
namespace Garvora.Core.Support;

public static class Sync
{
    public static class Uuid7
    {
        public static string Generate(long nowMs) => Garvora.Sync.Uuid7.Generate(nowMs);
    }
}
