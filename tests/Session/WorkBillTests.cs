/*
 * Checks the bill language choices WorkBill offers from the current language, a second language
 * and whether any item name can be translated.
 */
using Garvora.Core.Models;
using Garvora.Core.Orders;
using Garvora.UI.Localization;
using WeldeFen.Session;
using Xunit;

namespace WeldeFen.Tests.Session;

public class WorkBillTests
{
    /// <summary>
    /// One line whose item id has a menu name, so a second language can change it.
    /// </summary>
    static readonly OrderFile File = new() { Items = [new OrderItem { LineId = "l1", ItemId = "khachapuri" }] };
    static readonly MenuNames Names = new(new Dictionary<string, string> { ["khachapuri"] = "Khachapuri" }, new Dictionary<string, string>());

    [Fact]
    public void Language_choices_offer_the_second_language_and_both_only_when_it_differs_and_names_can_change()
    {
        var main = GarvoraLanguage.Current;
        // With "xx" differing from the current language, there are three choices: main, second,
        // and both as "main+xx".
        var choices = WorkBill.LangChoices(File, Names, "xx");
        Assert.Equal([main, "xx", main + "+xx"], choices.Select(c => c.Id));
        Assert.Equal(("xx", (string?)null), (choices[1].Langs.Main, choices[1].Langs.Second));
        Assert.Equal((main, "xx"), (choices[2].Langs.Main, choices[2].Langs.Second));

        Assert.Single(WorkBill.LangChoices(File, Names, null));
        // An upper-cased form of the current language counts as the same language.
        Assert.Single(WorkBill.LangChoices(File, Names, main.ToUpperInvariant()));
        // A free-text item has no menu name, so no second language is offered.
        Assert.Single(WorkBill.LangChoices(File with { Items = [new OrderItem { ItemId = "free-text" }] }, Names, "xx"));
    }
}
