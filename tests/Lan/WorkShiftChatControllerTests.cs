/*
 * Checks the shift chat controller's delivery and unread logic. A sent message waits in an outbox
 * file as "pending" until a cloud refresh marks it "cloud". The same message arriving over the
 * cloud socket and over LAN counts once. Direct messages between other staff are left out. Opening
 * a channel while the chat is visible clears that channel's unread count.
 */
using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Auth.Screens;
using Garvora.Core.Platform;
using Garvora.Core.Session;
using WeldeFen.Lan;
using Xunit;

namespace WeldeFen.Tests.Lan;

public class WorkShiftChatControllerTests
{
    [Fact]
    public async Task A_message_waits_in_the_outbox_until_the_cloud_takes_it_and_others_messages_count_unread_until_read()
    {
        var layout = new AppDataLayout(Directory.CreateTempSubdirectory("chat").FullName);
        var auth = new AuthServices(layout);
        Assert.True(await new SignInFlow(new AuthServicesSignInBackend(auth, "windows", null), SignInOptions.Staff)
            .SignInAsync("giorgi@fen.local", "pw"));
        // Every controller made by Make shares this outbox file, so a new one stands in for a
        // restart.
        var outbox = Path.Combine(layout.Root, WorkLanPersonGuard.ChatOutboxFileName);
        WorkShiftChatController Make()
        {
            var c = new WorkShiftChatController(outbox, auth.Sessions, auth.Http);
            c.SetContext("loc-main", "staff-giorgi", "Giorgi", "waiter");
            return c;
        }

        var chat = Make();
        var changes = 0;
        chat.Changed += _ => changes++;
        // Surrounding spaces are trimmed before the message is stored.
        chat.Send("  hi  ");
        Assert.Equal(("hi", "pending"), (chat.State.Messages.Single().Text, chat.State.Messages.Single().DeliveredVia));
        Assert.True(changes > 0);
        var offset = DateTimeOffset.Now.ToString("zzz", System.Globalization.CultureInfo.InvariantCulture);
        // The timestamp carries the local UTC offset, e.g. "+04:00".
        Assert.EndsWith(offset, chat.State.Messages.Single().Ts); // the point's local time, not UTC
        Assert.Equal("pending", Make().State.Messages.Single().DeliveredVia);  // kept across a restart

        chat.UpdateCloudConnected(true);
        await chat.RefreshCloudAsync(default);
        Assert.Equal("cloud", chat.State.Messages.Single().DeliveredVia);
        // A new controller starts empty because the delivered message left the outbox, and it gets
        // the message back from the cloud.
        var fresh = Make();
        Assert.Empty(fresh.State.Messages);
        await fresh.RefreshCloudAsync(default);
        Assert.Equal(("hi", "cloud"), (fresh.State.Messages.Single().Text, fresh.State.Messages.Single().DeliveredVia));
        Assert.EndsWith(offset, fresh.State.Messages.Single().Ts);

        chat.OnCloudWsFrame(new JsonObject
        {
            ["type"] = "chat:message",
            ["data"] = new JsonObject { ["channel"] = "loc:loc-main", ["id"] = "m2", ["clientMsgId"] = "c2", ["text"] = "table 4 waits",
                ["ts"] = "2025-10-09T10:00:00.000Z", ["authorSub"] = "staff-ana", ["authorName"] = "Ana", ["authorRole"] = "waiter" },
        }.ToJsonString());
        // The same clientMsgId "c2" as the cloud frame, so this is a duplicate and must not add a
        // second message or unread.
        chat.OnLanMessage(new ChatMsg("loc-main", "loc:loc-main", "c2", "table 4 waits", "staff-ana", "Ana", "waiter",
            "2025-10-09T10:00:00.000Z", "node-b", 1), true);
        // A direct message between two other people, which must not show up or count.
        chat.OnLanMessage(new ChatMsg("loc-main", "dm:staff-ana:staff-nino", "c3", "private", "staff-ana", "Ana", "waiter",
            "2025-10-09T10:01:00.000Z", "node-b", 2), true);
        chat.OnLanMessage(new ChatMsg("loc-main", "dm:staff-ana:staff-giorgi", "c4", "psst", "staff-ana", "Ana", "waiter",
            "2025-10-09T10:02:00.000Z", "node-b", 3), true);

        var s = chat.State;
        // Two unread: "c2" in the location channel and "c4", the direct message to me.
        Assert.Equal(2, s.TotalUnread);
        // The direct message channel is listed only because my sub is one of its two ends.
        Assert.Equal(["general", "loc:loc-main", "dm:staff-ana:staff-giorgi"], s.Channels.Select(c => c.Id));
        Assert.Equal("staff-ana", WorkShiftChatController.DmPeerOf("dm:staff-ana:staff-giorgi", s.MeSub));
        Assert.Equal("Ana", s.Roster.Single().Name);

        chat.SetVisible(true);
        chat.OpenChannel("loc:loc-main");
        // The location channel now holds the one "c2" message, still marked "cloud" from its first
        // arrival; only the direct message stays unread.
        Assert.Equal(("cloud", 1), (chat.State.Messages.Single().DeliveredVia, chat.State.TotalUnread));
    }
}
