/*
 * Checks that preferences set through one WorkPrefs are read back by a new instance on the same
 * path, and that an unparseable file yields the defaults.
 */
using WeldeFen.Incoming;
using Xunit;

namespace WeldeFen.Tests.App;

public class WorkPrefsTests
{
    [Fact]
    public void Prefs_survive_a_reload_and_a_damaged_file_gives_the_defaults()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var path = Path.Combine(dir, "work-prefs.json");

        // Only property setters run before the second instance reads the path, so setting a
        // property must already write the file.
        var prefs = new WorkPrefs(path) { Mode = WorkMode.Monitor, IncomingSound = IncomingSoundMode.Repeat, TablesMineOnly = true };
        var again = new WorkPrefs(path);
        Assert.Equal(WorkMode.Monitor, again.Mode);
        Assert.Equal(IncomingSoundMode.Repeat, again.IncomingSound);
        Assert.True(again.TablesMineOnly);

        again.Mode = null;
        Assert.Null(new WorkPrefs(path).Mode);

        // A broken file gives no mode, a single sound and NotifyAll off, the same as starting with
        // no file.
        File.WriteAllText(path, "{ not json");
        var damaged = new WorkPrefs(path);
        Assert.Null(damaged.Mode);
        Assert.Equal(IncomingSoundMode.Once, damaged.IncomingSound);
        Assert.False(damaged.NotifyAll);
    }
}
