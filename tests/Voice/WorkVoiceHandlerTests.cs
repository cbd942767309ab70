/*
 * Exercises two static helpers of WorkVoiceHandler without a UI: one maps admin order commands
 * onto app intents, the other matches spoken text against a menu's categorised and uncategorised
 * items.
 */
using Garvora.Orders.Hall;
using Garvora.Voice;
using WeldeFen.Voice;
using Xunit;

namespace WeldeFen.Tests.Voice;

public class WorkVoiceHandlerTests
{
    [Fact]
    public void Admin_order_actions_become_app_intents_on_the_spoken_or_the_open_order()
    {
        // An order number, when given, becomes a target of the form "order:<number>", and the item
        // name is carried as the value.
        var add = WorkVoiceHandler.TranslateAdminAction(new VoiceCommand { Action = "order_add_item", ItemName = "Latte", OrderNumber = "12" });
        Assert.Equal(("app_intent", "add_item", "order:12", "Latte"), (add.Action, add.Intent, add.Target, add.Value));

        // A whitespace-only order number counts as absent, so the target falls back to "current".
        var paid = WorkVoiceHandler.TranslateAdminAction(new VoiceCommand { Action = "order_mark_paid", OrderNumber = " " });
        Assert.Equal(("mark_paid", "current"), (paid.Intent, paid.Target));

        var other = new VoiceCommand { Action = "app_intent", Intent = "read_order" };
        // Commands that are not admin order actions come back as the very same instance.
        Assert.Same(other, WorkVoiceHandler.TranslateAdminAction(other));
    }

    [Fact]
    public void Menu_lookup_prefers_an_exact_name_then_a_near_one_and_skips_items_not_on_sale()
    {
        static CdnMenuItem Item(string name, bool stopped = false, string status = "active") =>
            new() { Id = name.ToLowerInvariant(), Name = name, Stoplist = stopped, Status = status };
        var menu = new CdnMenu
        {
            Categories = [new CdnCategory { Items = [Item("Iced Latte"), Item("Latte"), Item("Lemonade", stopped: true)] }],
            Uncategorized = [Item("Latte Macchiato", status: "hidden")],
        };

        // Case and surrounding spaces are ignored, and an exact name wins over names that merely
        // contain it.
        Assert.Equal(["Latte"], WorkVoiceHandler.FindMenuItems(menu, " LATTE ").Select(i => i.Name));
        Assert.Equal(["Iced Latte"], WorkVoiceHandler.FindMenuItems(menu, "iced").Select(i => i.Name));
        // A longer phrase yields every on-sale item whose name appears in it.
        Assert.Equal(["Iced Latte", "Latte"], WorkVoiceHandler.FindMenuItems(menu, "two iced latte please").Select(i => i.Name));
        // A stop-listed item is skipped even when its name matches exactly.
        Assert.Empty(WorkVoiceHandler.FindMenuItems(menu, "lemonade"));
        // An item whose status is not "active" is skipped, uncategorised ones included.
        Assert.Empty(WorkVoiceHandler.FindMenuItems(menu, "macchiato"));
        Assert.Null(WorkVoiceHandler.FindMenuItem(menu, ""));
    }
}
