using Garvora.Auth;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using WeldeFen.Session;
using Xunit;

namespace WeldeFen.Tests.Session;

// Tapped notifications (order, mail, TSD task) are routed in a handler that posts to the WPF
// dispatcher, so it can't run here; what can is that a launch argument not of the work surface's
// protocol is left alone.
public class WorkNotificationsTests
{
    [Fact]
    public void Launch_arguments_of_other_apps_or_schemes_are_not_routed()
    {
        var layout = new AppDataLayout(Path.Combine(Path.GetTempPath(), "wf-notify-" + Guid.NewGuid().ToString("N")));
        using var notifications = new WorkNotifications(new AuthServices(layout), layout, "1.0", NullCoreLog.Instance);
        notifications.TaskOpened += () => Assert.Fail("routed");

        Assert.False(notifications.Activate(
            ["--minimized", "garvora-business:type=tsd%3Atask&taskId=t1", "garvora-workx:type=tsd%3Atask&taskId=t1"]));
    }
}
