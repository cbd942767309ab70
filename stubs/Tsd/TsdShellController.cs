// Stand-in for Garvora.Tsd.Shell: the warehouse shell's controller. Plain stand-in: with a runtime
// that holds no tasks the list stays empty; it takes the scans of its hub and a task offered by a
// tapped notification, and shows that neither finds anything here.
using Garvora.Scan;
using Garvora.Tsd.Tasks;

namespace Garvora.Tsd.Shell;

public sealed class TsdShellController : IDisposable
{
    public TsdShellController(TsdRuntime runtime, TsdHost host, string language, OperationRegistry operations)
    {
        OfferedTask = TsdTaskPush.TakeOffered();
        Hub.Scanned += OnScan;
    }

    public ScanHub Hub { get; } = new();

    /// <summary>The task a tapped notification asked to open.</summary>
    internal string? OfferedTask { get; }

    internal string? LastScan { get; private set; }

    internal event Action? Changed;

    /// <summary>The window came to the front: the warehouse would refresh its tasks; it holds none.</summary>
    public Task ForegroundAsync() => Task.CompletedTask;

    private void OnScan(string code)
    {
        LastScan = code;
        Changed?.Invoke();
    }

    public void Dispose() => Hub.Scanned -= OnScan;
}
