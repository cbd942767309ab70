/*
 * Drives WorkLanBindRetry with a queue of scripted bind answers and a delay that only records its
 * length, to check the back-off sequence and that a successful bind stops retrying.
 */
using Garvora.Sync;
using WeldeFen.Lan;
using Xunit;

namespace WeldeFen.Tests.Lan;

public class WorkLanBindRetryTests
{
    [Fact]
    public async Task Failed_binds_back_off_15_30_60_60_an_owner_disable_waits_5_minutes_and_a_bind_stops_the_retries()
    {
        var answers = new Queue<LanStatus?>([null, new LanStatus(), new LanStatus(), new LanStatus { Reason = "disabled_by_owner" },
            new LanStatus(), new LanStatus { Role = LanRole.Leader }]);
        var waits = new List<TimeSpan>();
        var calls = 0;
        using var retry = new WorkLanBindRetry(
            (loc, ct) => { calls++; return Task.FromResult(answers.Dequeue()); },
            delay: (d, ct) => { waits.Add(d); return Task.CompletedTask; });

        await retry.RequestBindAsync("loc1");
        // Polls up to one second for the background retries to use up every queued answer.
        for (var i = 0; i < 100 && answers.Count > 0; i++) await Task.Delay(10);

        Assert.Empty(answers);
        // null and two plain statuses back off 15, 30 and 60 s; the owner-disabled status waits
        // 300 s; the next plain status stays at 60 s; the leader role ends the retries.
        Assert.Equal([15, 30, 60, 300, 60], waits.Select(w => w.TotalSeconds));
        await retry.RequestBindAsync("loc1");
        // Requesting the already bound location makes no further call, so the count stays at the
        // six queued answers.
        Assert.Equal(6, calls);
    }
}
