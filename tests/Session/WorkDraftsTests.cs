/*
 * Checks how WorkDrafts restores a ticket draft saved to disk. A fresh draft is offered after a
 * restart, resumed once onto its target order and then discarded. A draft whose target order is
 * gone resumes as a new order. Drafts that are stale or have no lines are not offered.
 */
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using Garvora.Orders.Taking;
using WeldeFen.Session;
using Xunit;

namespace WeldeFen.Tests.Session;

public class WorkDraftsTests
{
    static readonly CdnMenuItem Latte = new() { Id = "latte", Name = "Latte", Price = 7 };

    /// <summary>
    /// Each call builds a new WorkDrafts on the same root, which stands in for a restart.
    /// </summary>
    static WorkDrafts Drafts(string root, OrdersUi ui) =>
        new(new TicketDraftStore(root), _ => Task.FromResult("owner-demo"), () => ui);

    /// <summary>
    /// Two lattes at 7 each, so 2 items and a total of 14.
    /// </summary>
    static TicketDraft Draft(string? target, long savedAtMs) => new()
    {
        OwnerId = "owner-demo", LocationId = "loc-main", TableId = "T4", TargetOrderId = target,
        Lines = TakingLogic.Add(TakingLogic.Add([], Latte, null), Latte, null), SavedAtMs = savedAtMs,
    };

    [Fact]
    public async Task A_saved_draft_is_offered_after_a_restart_resumed_once_and_discarded()
    {
        var root = Path.Combine(Path.GetTempPath(), "wf-drafts-" + Guid.NewGuid().ToString("N"));
        var ui = new OrdersUi { Loading = false, Orders = [new OrderSummary { OrderId = "o1", LocationId = "loc-main" }] };
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        await Drafts(root, ui).SaveAsync(Draft("o1", now));

        // A separate instance from the one that saved, so CheckAsync has to read the draft from
        // disk.
        var drafts = Drafts(root, ui);
        await drafts.CheckAsync();
        Assert.Equal(2, drafts.Pending!.ItemCount());
        // The target is matched in the ui's orders, and a second take gives nothing.
        var (draft, target) = drafts.TakeForResume()!.Value;
        Assert.Equal(("o1", 14.0), (target!.OrderId, TakingLogic.Total(draft.Lines)));
        Assert.Null(drafts.TakeForResume());

        await drafts.CheckAsync();
        // Discarding after a new check leaves nothing for the next check.
        await drafts.DiscardAsync();
        await drafts.CheckAsync();
        Assert.Null(drafts.Pending);
    }

    [Fact]
    public async Task A_gone_target_opens_as_a_new_order_and_stale_or_empty_drafts_are_not_offered()
    {
        var root = Path.Combine(Path.GetTempPath(), "wf-drafts-" + Guid.NewGuid().ToString("N"));
        var drafts = Drafts(root, new OrdersUi { Loading = false });
        await drafts.SaveAsync(Draft("gone", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
        // Taken straight after SaveAsync; "gone" is not in the ui's orders, so the draft loses its
        // target.
        var (asNew, target) = drafts.TakeForResume()!.Value;
        Assert.Equal((null, null), (asNew.TargetOrderId, target));

        // Saved 13 hours ago, so it counts as stale.
        await drafts.SaveAsync(Draft(null, DateTimeOffset.UtcNow.AddHours(-13).ToUnixTimeMilliseconds()));
        await drafts.CheckAsync();
        Assert.Null(drafts.Pending);
        // A draft with no lines is not offered even right after saving.
        await drafts.SaveAsync(Draft(null, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) with { Lines = [] });
        Assert.Null(drafts.Pending);
    }
}
