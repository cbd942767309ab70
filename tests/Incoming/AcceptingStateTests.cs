/*
 * Exercises the pure pieces behind incoming orders: IncomingRing tracks which order ids are new
 * and unseen, AcceptingState holds per-location acceptor snapshots and applies live frames,
 * AcceptorsFrame parses frames from JSON, and AcceptingFreshness decides which locations need a
 * new snapshot or a settings reread. Snap builds snapshots with an ordinal set of acceptor ids.
 */
using Garvora.Core.Models;
using Garvora.Orders.Logic;
using WeldeFen.Incoming;
using Xunit;

namespace WeldeFen.Tests.Incoming;

public class AcceptingStateTests
{
    static AcceptorsSnapshot Snap(string loc, bool enabled, bool meOn, string? reason = null, params string[] now) =>
        new(loc, enabled, meOn, reason, now.ToHashSet(StringComparer.Ordinal), 300);

    [Fact]
    public void Ring_reports_new_orders_once_until_they_leave_and_repeats_only_unseen()
    {
        var ring = new IncomingRing();
        // Update reports ids not in the previous call, each once: ["a", "b", "a"] reports a and b.
        Assert.Equal(["a", "b"], ring.Update(["a", "b", "a"]));
        Assert.Empty(ring.Update(["a", "b"]));
        ring.MarkSeen("a");
        Assert.Equal(["b"], ring.Unseen);
        // With b still unseen, Repeat mode asks to ring again and Once mode does not.
        Assert.True(ring.ShouldRepeat(IncomingSoundMode.Repeat));
        Assert.False(ring.ShouldRepeat(IncomingSoundMode.Once));
        ring.MarkSeen("b");
        Assert.False(ring.ShouldRepeat(IncomingSoundMode.Repeat));
        // Dropping a here makes its return in the next update count as new, while b, still
        // present, is not reported.
        ring.Update(["b"]);
        Assert.Equal(["a"], ring.Update(["a", "b"]));
    }

    [Fact]
    public void A_frame_that_disables_a_location_switches_me_off_with_the_app_off_reason()
    {
        // Stored under "Loc1", yet lookups with "loc1", "LOC1" and a padded " me " still find it:
        // location ids match ignoring case and the colleague id is trimmed.
        var state = AcceptingState.Empty.WithSnapshot("Loc1", Snap("Loc1", true, true, null, "me"));
        Assert.True(state.IsOnAt("loc1"));
        Assert.Equal("me", state.Colleague(" me ", "LOC1")!.Sub);

        // A frame with enabled false for this location turns me off and sets OffReason to
        // waiter_app_off.
        var off = state.WithFrame(new AcceptorsFrame("loc1", false, new HashSet<string>()));
        Assert.False(off.AnyOn);
        Assert.Equal("waiter_app_off", off.OffReason);
        Assert.Null(off.Colleague("me", "loc1"));
        // A frame for a location with no snapshot returns the same instance.
        Assert.Same(off, off.WithFrame(new AcceptorsFrame("elsewhere", true, new HashSet<string>())));

        // Being off for a manual reason yields no OffReason; a DeniedReason of waiter_app_off
        // shows through, and a later snapshot with me on clears it.
        var manual = AcceptingState.Empty.WithSnapshot("x", Snap("x", true, false, "manual"));
        Assert.Null(manual.OffReason);
        Assert.Equal("waiter_app_off", (manual with { DeniedReason = "waiter_app_off" }).OffReason);
        Assert.Null((manual with { DeniedReason = "waiter_app_off" }).WithSnapshot("x", Snap("x", true, true)).DeniedReason);
    }

    [Fact]
    public void Frame_parse_drops_blank_ids_and_rejects_malformed_data()
    {
        // Location and acceptor ids are trimmed; the empty string and the number 3 are dropped.
        var f = AcceptorsFrame.Parse(System.Text.Json.Nodes.JsonNode.Parse(
            """{"locationId":" l1 ","enabled":true,"acceptingNow":[" a ","",3,"b"]}"""));
        Assert.Equal("l1", f.LocationId);
        Assert.True(f.Enabled);
        Assert.Equal(["a", "b"], f.AcceptingNow.Order());
        // acceptingNow given as a string instead of an array makes Parse return null.
        Assert.Null(AcceptorsFrame.Parse(System.Text.Json.Nodes.JsonNode.Parse("""{"locationId":"l1","acceptingNow":"a"}""")));
    }

    [Fact]
    public void Freshness_refreshes_everything_first_then_only_unknown_table_waiters_after_their_interval()
    {
        var fresh = new AcceptingFreshness();
        var state = AcceptingState.Empty
            .WithSnapshot("l1", Snap("l1", true, true, null, "me"))
            .WithSnapshot("l2", Snap("l2", true, false));
        var orders = new[] { new OrderSummary { OrderId = "o", LocationId = "l2", WaiterSub = "stranger",
            AcceptanceFacts = new(null, "table") } };
        var marks = new Dictionary<string, AcceptanceVerdict> { ["o"] = new(true, true, true, true, true, "table") };

        // With no snapshots at all nothing is due.
        Assert.Empty(fresh.Due(orders, marks, AcceptingState.Empty, "me", 0));
        // First call with snapshots: every location is due, returned as l2 then l1.
        Assert.Equal(["l2", "l1"], fresh.Due(orders, marks, state, "me", 1_000));
        // One second later nothing is due.
        Assert.Empty(fresh.Due(orders, marks, state, "me", 2_000));
        // After UnknownWaiterRefreshMs from the first call only l2 is due, because its order's
        // table waiter "stranger" is not among l2's known acceptors.
        Assert.Equal(["l2"], fresh.Due(orders, marks, state, "me", 1_000 + AcceptingFreshness.UnknownWaiterRefreshMs));
        // After FeedRefreshMs every location is due again; the result is sorted before comparing.
        Assert.Equal(["l1", "l2"], fresh.Due(orders, marks, state, "me", 1_000 + AcceptingFreshness.FeedRefreshMs).Order());

        // A reread is due at the first call with a location, not within SettingsRereadMs of it,
        // and not for an empty list even five intervals later.
        Assert.True(fresh.SettingsRereadDue(["l1"], 0));
        Assert.False(fresh.SettingsRereadDue(["l1"], AcceptingFreshness.SettingsRereadMs - 1));
        Assert.False(fresh.SettingsRereadDue([], AcceptingFreshness.SettingsRereadMs * 5));
    }

    [Fact]
    public void Settings_drift_and_reread_copy_guest_settings_only_once_they_agree()
    {
        var state = AcceptingState.Empty.WithSnapshot("l1", Snap("l1", false, false));
        var current = new LocationInfo { Id = "l1", WaiterApp = new(true), GuestOrderAcceptance = "waiter" };
        // The snapshot says disabled while the location settings say the waiter app is enabled, so
        // l1 has drifted.
        Assert.Equal(["l1"], AcceptingFreshness.SettingsDrift([current], state));

        var stillOn = current with { GuestOrderAcceptance = "auto" };
        // The reread still shows the waiter app on, disagreeing with the snapshot, so the current
        // object comes back unchanged.
        Assert.Same(current, AcceptingFreshness.ApplyReread(current, [stillOn], ["l1"], state));
        var nowOff = new LocationInfo { Id = "l1", WaiterApp = new(false), GuestOrderAcceptance = "auto", GuestOrdersBeforeAcceptance = true };
        // Once the reread agrees with the snapshot, the guest acceptance mode is taken from it
        // while WaiterApp stays as current had it.
        var merged = AcceptingFreshness.ApplyReread(current, [nowOff], ["l1"], state);
        Assert.Equal("auto", merged.GuestOrderAcceptance);
        Assert.True(merged.WaiterApp!.Enabled);
        Assert.Equal("auto", AcceptingFreshness.ApplyReread(current, [nowOff with { Id = "L1" }], ["l1"], state).GuestOrderAcceptance);

        // Padding is trimmed and "L1" matches " l1 ", but "S1" does not match "s1".
        Assert.True(AcceptingFreshness.OnHallBreak("L1", ["s1"], " s1 ", " l1 "));
        Assert.False(AcceptingFreshness.OnHallBreak("L1", ["s1"], "S1", "l1"));
    }
}
