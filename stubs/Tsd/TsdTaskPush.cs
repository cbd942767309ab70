// Stand-in for Garvora.Tsd.Tasks: the warehouse terminal's task pushes. Plain stand-in: the
// warehouse is the maker's other product and holds no tasks here. A task push is recognised by its
// data ("type": "tsd:task" with a "taskId"); an offered task is handed to the next TSD shell, which
// says it is not in its (empty) list.
namespace Garvora.Tsd.Tasks;

public static class TsdTaskPush
{
    private const string Type = "tsd:task";

    private static string? _offered;

    public sealed record TaskRef(string TaskId);

    public static TaskRef? Parse(IReadOnlyDictionary<string, string> data) =>
        data.GetValueOrDefault("type") == Type && data.GetValueOrDefault("taskId") is { Length: > 0 } id ? new(id) : null;

    /// <summary>Keeps a tapped task for the TSD shell to open; false when the data is no task.</summary>
    public static bool Offer(IReadOnlyDictionary<string, string> data)
    {
        if (Parse(data) is not { } task) return false;
        Interlocked.Exchange(ref _offered, task.TaskId);
        return true;
    }

    /// <summary>A task changed on the server: the warehouse would reload its tasks; it holds none.</summary>
    public static Task Signal(IReadOnlyDictionary<string, string> data) => Task.CompletedTask;

    internal static string? TakeOffered() => Interlocked.Exchange(ref _offered, null);
}
