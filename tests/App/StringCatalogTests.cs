/*
 * Checks that every key of the work and orders string tables has non-empty text in its embedded
 * English JSON resource, and that a formatted string fills in its number.
 */
using System.Text.Json;
using WeldeFen.Strings;
using Xunit;

namespace WeldeFen.Tests.App;

public class StringCatalogTests
{
    [Fact]
    public void Every_key_of_both_tables_has_an_English_text_that_carries_its_values()
    {
        Assert.Empty(WorkStrings.AllKeys.Except(English("WeldeFen.Strings.WorkStrings.work.en.json")));
        Assert.Empty(OrdersStrings.AllKeys.Except(English("WeldeFen.Strings.OrdersStrings.orders.en.json")));
        Assert.Equal("Change: 12", WorkStrings.CashTenderChange(12));
    }

    /// <summary>
    /// Reads the named embedded resource as a flat key-to-text map and keeps only keys with
    /// non-empty text, so a blank English entry counts as missing.
    /// </summary>
    private static IEnumerable<string> English(string resource) =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(typeof(WorkStrings).Assembly.GetManifestResourceStream(resource)!)!
            .Where(kv => kv.Value.Length > 0).Select(kv => kv.Key);
}
