/*
 * Checks how the reservations tab splits reservations by day and which status moves each status
 * offers.
 */
using Garvora.Orders.Hall;
using WeldeFen.Screens;
using Xunit;

namespace WeldeFen.Tests.Screens;

public class HallReservationsTests
{
    [Fact]
    public void The_tab_lists_earlier_days_apart_from_today_and_offers_the_moves_each_status_allows()
    {
        var now = DateTimeOffset.Now;
        Reservation At(string id, DateTimeOffset start) => new() { Id = id, Start = start.ToUniversalTime().ToString("O") };
        // Splits against today's date. Earlier days go to past, and today's are ordered by start,
        // so "early" comes before "late". "tomorrow" and the unparseable "soon" land in neither
        // list.
        var (past, today) = HallReservations.Split(
            [At("tomorrow", now.AddDays(1)), At("late", now.Date.AddHours(23)), At("early", now.Date.AddMinutes(1)),
                At("yesterday", now.AddDays(-1)), new Reservation { Id = "no-time", Start = "soon" }], now.Date);
        Assert.Equal(["yesterday"], past.Select(r => r.Id));
        Assert.Equal(["early", "late"], today.Select(r => r.Id));

        Assert.Equal(["confirmed", "cancelled"], HallReservations.Actions("pending").Select(a => a.Status));
        // "Confirmed" with a capital gives the same moves as its lower-case form.
        Assert.Equal(["seated", "no_show", "cancelled"], HallReservations.Actions("Confirmed").Select(a => a.Status));
        Assert.Equal(["completed"], HallReservations.Actions("seated").Select(a => a.Status));
        // A no-show has no further moves.
        Assert.Empty(HallReservations.Actions("no_show"));
    }
}
