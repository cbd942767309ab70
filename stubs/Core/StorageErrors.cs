// Stand-in for Garvora.Core.Storage's write errors: which failures of a storage write are worth
// another try. Working replacement.
using Garvora.Core.Signal;

namespace Garvora.Core.Storage;

public static class StorageWriteErrors
{
    /// <summary>A bad key can never be written; anything else (disk, network, access) may pass later.</summary>
    public static SendResult SendResultOf(Exception e) => e is ArgumentException
        ? new SendResult.Unreadable(e.Message)
        : new SendResult.NotDelivered(e.GetType().Name + ": " + e.Message);
}
