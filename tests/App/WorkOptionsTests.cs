/*
 * Checks how WorkOptions.Parse turns command-line arguments into an optional mode override and two
 * flags, accepting "--mode value" and "--mode=value" with the mode name in any case.
 */
using Xunit;

namespace WeldeFen.Tests.App;

public class WorkOptionsTests
{
    [Fact]
    public void Options_read_each_flag_and_leave_activations_alone()
    {
        Assert.Equal(new WorkOptions(null, false, false), WorkOptions.Parse([]));
        Assert.Equal(new WorkOptions(WorkMode.Monitor, true, true),
            WorkOptions.Parse(["--minimized", "--mode", "monitor", "--sign-out"]));
        Assert.Equal(WorkMode.Tsd, WorkOptions.Parse(["--mode=TSD"]).ModeOverride);
        // An activation link, an unknown mode name and a look-alike flag all leave the defaults.
        Assert.Equal(new WorkOptions(null, false, false),
            WorkOptions.Parse(["garvora-work://signin?code=1", "--mode=kitchen", "--modes"]));
    }
}
