/*
 * Checks that WorkLanPersonGuard.EnsurePersonScope keeps an installation's LAN files and PII keys
 * when the same person returns, and wipes them when a different person takes over, recording the
 * new person in a marker file.
 */
using Garvora.Auth;
using Garvora.Sync;
using WeldeFen.Lan;
using Xunit;

namespace WeldeFen.Tests.Lan;

public class WorkLanPersonGuardTests
{
    [Fact]
    public void Another_persons_LAN_files_and_PII_keys_are_wiped_the_same_persons_are_kept()
    {
        var root = Directory.CreateTempSubdirectory("guard").FullName;
        var replica = Path.Combine(root, "lan");
        Directory.CreateDirectory(Path.Combine(replica, "keep"));
        var secrets = new FileSecretStore(Path.Combine(root, "secrets"));
        const string scope = "owner-demo:staff-ana:loc-main:waiter:node1";
        // The first call records the person; RecordScope then notes the scope whose PII key is set
        // next.
        WorkLanPersonGuard.EnsurePersonScope(root, "owner-demo/staff-ana", replica, secrets);
        WorkLanPersonGuard.RecordScope(root, scope);
        secrets.Set(LanRuntime.PiiSecretKey(scope), "key");
        string[] files = [Path.Combine(root, WorkLanPersonGuard.ChatOutboxFileName), Path.Combine(root, WorkLanPersonGuard.ReservationOutboxFileName),
            Path.Combine(replica, "orders.replica.json"), Path.Combine(replica, "keep", "inner.json")];
        foreach (var f in files) File.WriteAllText(f, "[]");

        // Same person: returns false and leaves files and key in place.
        Assert.False(WorkLanPersonGuard.EnsurePersonScope(root, "owner-demo/staff-ana", replica, secrets));
        Assert.All(files, f => Assert.True(File.Exists(f)));
        Assert.Equal("key", secrets.Get(LanRuntime.PiiSecretKey(scope)));

        Assert.True(WorkLanPersonGuard.EnsurePersonScope(root, "owner-demo/staff-nino", replica, secrets));
        // Another person: both outboxes and the replica's top-level file are removed, but the file
        // in the keep subfolder survives.
        Assert.Equal([false, false, false, true], files.Select(File.Exists));
        Assert.Null(secrets.Get(LanRuntime.PiiSecretKey(scope)));
        // The PII key marker is gone and the person marker now holds the new person.
        Assert.False(File.Exists(Path.Combine(root, WorkLanPersonGuard.PiiKeysMarkerFileName)));
        Assert.Equal("owner-demo/staff-nino", File.ReadAllText(Path.Combine(root, WorkLanPersonGuard.PersonMarkerFileName)));
    }
}
