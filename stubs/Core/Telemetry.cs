// Stand-in for Garvora.Core.Telemetry: error reports and breadcrumbs go to the log.
using Garvora.Core.Support;

namespace Garvora.Core.Telemetry;

public sealed class ErrorTelemetry(ICoreLog log)
{
    public void AddBreadcrumb(string category, string message) => log.Info("telemetry." + category, message);

    public void Capture(Exception ex, string context, bool fatal = false) =>
        log.Error("telemetry", (fatal ? "fatal: " : "") + context, ex);
}
