/*
 * TableLabel trims the value, wraps a numeric table in the localized table banner text and returns
 * a named table unchanged.
 */
using WeldeFen.Screens;
using WeldeFen.Strings;
using Xunit;

namespace WeldeFen.Tests.Screens;

public class DraftBannerViewTests
{
    [Fact]
    public void A_numbered_table_is_named_as_a_table_and_a_named_one_as_it_is()
    {
        Assert.Equal(WorkStrings.TakingDraftBannerTable("12"), DraftBannerView.TableLabel(" 12 "));
        Assert.Equal("Terrace 2", DraftBannerView.TableLabel("Terrace 2"));
    }
}
