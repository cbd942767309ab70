// Stand-in for Garvora.Sync's point network (LanRuntime): stations of one venue exchanging frames
// over its Wi-Fi. Plain stand-in: the runtime runs alone on this device. It binds to a location,
// reports its own status with no peers ("solo_device", leading itself) and publishes frames to
// nobody. It keeps what reaches it (from this device's journal, and frames delivered to it) so that
// WeldeFen's own LAN logic runs on them.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Net;
using Garvora.Core.Platform;
using Garvora.Core.Session;
using Garvora.Core.Signal;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using static Garvora.Sync.LanWaiterFrames;

namespace Garvora.Sync;

public enum LanRole { Off, None, Leader, Follower, Searching }

/// <param name="Proto">The peer's protocol version.</param>
public sealed record LanPeerDetail(string NodeId, string Surface, int Proto, string Role, long LastExchangeAtMs);

/// <summary>The point network as this station sees it. Reason: "ok_cloud_and_lan", "ok_lan_only", "solo_device", "searching", ...</summary>
public sealed record LanStatus
{
    public string NodeId { get; init; } = "";
    public string Surface { get; init; } = "";
    public string Reason { get; init; } = "searching";
    public LanRole Role { get; init; } = LanRole.None;
    public string? LeaderId { get; init; }
    public string? BridgeId { get; init; }
    public bool ViaBridge { get; init; }
    public bool CloudOnline { get; init; }
    public bool HasPiiRight { get; init; }
    public bool Isolated { get; init; }
    public long LastExchangeAtMs { get; init; }
    public string? NetworkTransport { get; init; }
    public int OpenEntries { get; init; }
    public IReadOnlyList<string> Peers { get; init; } = [];
    public IReadOnlyList<LanPeerDetail> PeerDetails { get; init; } = [];
}

/// <summary>Where the point network would find its venue's peers and report its status: the signed-in session's cloud.</summary>
public sealed record LanCloudLink(SessionManager Sessions);

/// <summary>Guest data shared over the point network, by kind ("orders", "reservations") and id.</summary>
public sealed class LanPiiStore
{
    private readonly Dictionary<(string Kind, string Id), JsonObject> _data = [];

    public JsonObject? Get(string kind, string id)
    {
        lock (_data) return _data.TryGetValue((kind, id), out var d) ? (JsonObject)d.DeepClone() : null;
    }

    /// <summary>A closed reservation's guest data is not kept.</summary>
    public void OnReservationStatus(string reservationId, string status)
    {
        if (LanPii.IsReservationTerminal(status)) lock (_data) _data.Remove(("reservations", reservationId));
    }

    public void OnOrderStatus(string orderId, string status, bool isReceipt)
    {
        if (LanPii.IsOrderTerminal(status, isReceipt)) lock (_data) _data.Remove(("orders", orderId));
    }

    internal void Put(PiiShare share)
    {
        lock (_data) _data[(share.Kind, share.EntityId)] = share.Data;
    }

    internal void Clear()
    {
        lock (_data) _data.Clear();
    }
}

public sealed class LanRuntime : IDisposable
{
    private readonly string _surface;
    private readonly string _nodeId;
    private readonly CommandJournal _journal;
    private readonly SessionManager _session;
    private readonly string _replicaDir;
    private readonly ISecretStore _secrets;
    private readonly ICoreLog _log;
    private readonly Lock _lock = new();
    private readonly Dictionary<string, OrderAcceptClaim> _claims = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, WaiterPresence> _presences = new(StringComparer.Ordinal);
    private readonly Dictionary<string, (long Stamp, StoplistItem Item)> _stoplist = new(StringComparer.Ordinal);
    private ReservationSnap? _reservations;
    private LanEntry[] _entries = [];
    private string? _bound;
    private string _scopeKey = "";
    private string _reason = "searching";
    private bool _cloudOnline;
    private bool _suspended;

    public LanRuntime(string surface, string nodeId, CommandJournal journal, ICommandTransport transport, SessionManager session,
        OfflineGrantClient offlineGrants, string replicaRootDir, IReadOnlyList<string> readFeedSurfaces, LanCloudLink registry,
        Action onRecoveryNeeded, ISecretStore secretStore, LanCloudLink statusReporter, string appVersion, ICoreLog log)
    {
        _surface = surface;
        _nodeId = nodeId;
        _journal = journal;
        _session = session;
        _replicaDir = replicaRootDir;
        _secrets = secretStore;
        _log = log;
    }

    public event Action? Changed;
    public event Action<HallPatch>? HallPatchReceived;
    public event Action<StoplistPatch>? StoplistPatchReceived;
    public event Action<WaiterPresence>? WaiterPresenceReceived;
    public event Action<OrderAcceptClaim>? OrderAcceptClaimReceived;
    public event Action<ReservationSnap>? ReservationSnapReceived;
    public event Action<TicketDelta>? TicketDeltaReceived;
    public event Action<ChatMsg>? ChatMsgReceived;
    public event Action<PiiShare>? PiiShareReceived;

    /// <summary>This station's id in frames it sends.</summary>
    public string SelfOrigin => _nodeId;

    /// <summary>The bound person and place: "{owner}:{sub}:{location}:{surface}:{node}".</summary>
    public string ScopeKey { get { using (_lock.EnterScope()) return _scopeKey; } }

    public LanPiiStore PiiStore { get; } = new();

    /// <summary>Publishes the location's reservations; the runtime keeps them as its own view.</summary>
    public Func<ReservationSnap, bool> PublishReservationSnap => snap =>
    {
        using (_lock.EnterScope())
        {
            if (snap.Loc != _bound) return false;
            _reservations = snap;
        }
        return true;
    };

    public static LanCloudLink RegistryFor(SessionManager sessions) => new(sessions);

    public static LanCloudLink StatusReporterFor(SessionManager sessions) => new(sessions);

    public static string ReplicaDirOf(AppDataLayout layout) => Path.Combine(layout.Root, "lan");

    /// <summary>The secret name of a scope's PII key.</summary>
    public static string PiiSecretKey(string scopeKey) =>
        "lan-pii-" + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(scopeKey)))[..16];

    /// <summary>Deletes the replica's kept PII (files "pii*") and the named PII keys from the secret store.</summary>
    public static void WipePersistedPii(string dataRoot, string? replica, ISecretStore? secrets, string? secretsDir, IReadOnlySet<string> pii)
    {
        foreach (var dir in new[] { replica, secretsDir }.OfType<string>().Where(Directory.Exists))
            foreach (var f in Directory.GetFiles(dir, "pii*")) File.Delete(f);
        foreach (var key in pii) secrets?.Delete(key);
    }

    public async Task BindAsync(string locationId)
    {
        var owner = await _session.CurrentOwnerIdAsync().ConfigureAwait(false);
        var sub = await _session.CurrentUserSubAsync().ConfigureAwait(false);
        using (_lock.EnterScope())
        {
            if (owner is null || sub is null)
            {
                _bound = null;
                _reason = "permission_denied";
            }
            else
            {
                if (_bound != locationId) { _stoplist.Clear(); _reservations = null; _presences.Clear(); _claims.Clear(); }
                _bound = locationId;
                _scopeKey = $"{owner}:{sub}:{locationId}:{_surface}:{_nodeId}";
                _reason = "solo_device";
            }
        }
        Changed?.Invoke();
    }

    public LanStatus Status()
    {
        using (_lock.EnterScope())
        {
            var bound = _bound is not null && !_suspended;
            return new LanStatus
            {
                NodeId = _nodeId, Surface = _surface, Reason = _suspended ? "searching" : _reason,
                Role = bound ? LanRole.Leader : _suspended ? LanRole.Searching : LanRole.None,
                LeaderId = bound ? _nodeId : null, CloudOnline = _cloudOnline, HasPiiRight = bound,
                OpenEntries = _entries.Count(e => e.State != LanEntryState.Dead),
            };
        }
    }

    public void UpdateCloudReachability(bool cloudOnline)
    {
        using (_lock.EnterScope())
        {
            if (_cloudOnline == cloudOnline) return;
            _cloudOnline = cloudOnline;
        }
        Changed?.Invoke();
    }

    /// <summary>The network is back: alone, there is no peer to reach again.</summary>
    public void OnNetworkAvailable() { }

    /// <summary>Takes the journal's open commands as this station's entries for the network.</summary>
    public async Task OnJournalChangedAsync()
    {
        var records = await _journal.SnapshotAsync().ConfigureAwait(false);
        var entries = records.Where(r => !r.IsSettled).Select(r => new LanEntry(r.OperationId, r.Type, r.Route, r.Entity,
            r.Scope.GetValueOrDefault("locationId") ?? "", r.PayloadJson, r.CreatedAtMs, LanEntryState.Live, false)).ToArray();
        using (_lock.EnterScope()) _entries = entries;
        Changed?.Invoke();
    }

    public LanEntry[] Entries() { using (_lock.EnterScope()) return _entries; }

    /// <summary>Journal patches over the orders, less what their canon or the bridge already holds.</summary>
    public IReadOnlyDictionary<string, OrderOverlay.Patch> FastChannelPatches(IReadOnlyList<CommandRecord> records,
        Dictionary<string, LanFastChannel.OrderCanonInput> canon, IReadOnlySet<string>? decorated)
    {
        var fresh = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 30_000;
        var open = records.Where(r => !r.IsSettled || r.UpdatedAtMs >= fresh).ToList();
        var result = new Dictionary<string, OrderOverlay.Patch>(StringComparer.OrdinalIgnoreCase);
        foreach (var (id, p) in OrderOverlay.Pending(open, confirmed: true))
        {
            if (decorated?.Contains(id) == true) continue;
            var c = canon.GetValueOrDefault(id.ToUpperInvariant());
            var ops = p.OperationIds.Where(op => c is null || !c.AppliedOperationIds.Contains(op)).ToList();
            if (ops.Count == 0 || (c is not null && string.Equals(c.Status, p.Status, StringComparison.OrdinalIgnoreCase))) continue;
            result[id] = p with { OperationIds = ops };
        }
        return result;
    }

    /// <summary>A bridge's copy of a feed; alone, there is no bridge.</summary>
    public LanFeed? Feed(string surface) => null;

    /// <summary>A bridge's order documents; alone, there is no bridge.</summary>
    public IReadOnlyDictionary<string, string>? OrderDocs() => null;

    public void PublishHallPatch(HallPatch patch) { }

    public bool PublishTicketDelta(TicketDelta d) => false;

    public bool PublishOrderAcceptClaim(OrderAcceptClaim claim) => false;

    public bool PublishPiiShare(string kind, string entityId, JsonObject data) => false;

    public void PublishWaiterPresence(WaiterPresence presence) { }

    public bool PublishChatMsg(ChatMsg msg) => false;

    public Dictionary<string, OrderAcceptClaim> WaiterActiveClaims()
    {
        using (_lock.EnterScope()) return new(_claims, StringComparer.OrdinalIgnoreCase);
    }

    public OrderAcceptClaim? WaiterClaimFor(string orderId)
    {
        using (_lock.EnterScope()) return _claims.GetValueOrDefault(orderId);
    }

    public void ClearOrderAcceptClaim(string orderId)
    {
        using (_lock.EnterScope()) _claims.Remove(orderId);
    }

    /// <summary>The presences not past their time to live.</summary>
    public WaiterPresence[] WaiterActivePresences()
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        using (_lock.EnterScope()) return _presences.Values.Where(p => p.TsMs + p.TtlSec * 1000L > now).ToArray();
    }

    public Dictionary<string, bool> WaiterEffectiveStoplist()
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        using (_lock.EnterScope()) return _stoplist.ToDictionary(kv => kv.Key, kv => IsEffectivelyStopped(kv.Value.Item, now));
    }

    public ReservationSnap? WaiterReservations() { using (_lock.EnterScope()) return _reservations; }

    /// <summary>Writes this station's status to the log, where the cloud's report would go.</summary>
    public Task ReportStatusAsync(bool force)
    {
        var s = Status();
        _log.Info("lan", $"status {s.Role} {s.Reason} at {_bound}");
        return Task.CompletedTask;
    }

    public Task SuspendAsync() => SetSuspended(true);

    public Task ResumeAsync() => SetSuspended(false);

    /// <summary>The offline grant was refused: the station leaves the network.</summary>
    public Task RevokedAsync()
    {
        using (_lock.EnterScope()) { _bound = null; _reason = "no_grant_or_expired"; }
        Changed?.Invoke();
        return Task.CompletedTask;
    }

    public Task StopAsync(bool wipe)
    {
        string scope;
        using (_lock.EnterScope())
        {
            scope = _scopeKey;
            _bound = null;
            _reason = "searching";
            _claims.Clear(); _presences.Clear(); _stoplist.Clear(); _reservations = null; _entries = [];
        }
        if (wipe)
        {
            PiiStore.Clear();
            WipePersistedPii("", _replicaDir, _secrets, null,
                scope.Length > 0 ? new HashSet<string> { PiiSecretKey(scope) } : new HashSet<string>());
        }
        Changed?.Invoke();
        return Task.CompletedTask;
    }

    public void Dispose() { }

    /// <summary>A frame that reached this station: kept if it is for the bound location, then raised.</summary>
    internal void Deliver(object frame)
    {
        using (_lock.EnterScope())
        {
            var loc = frame switch
            {
                HallPatch h => h.Loc, StoplistPatch s => s.Loc, WaiterPresence p => p.Loc, OrderAcceptClaim c => c.LocationId,
                ReservationSnap r => r.Loc, TicketDelta t => t.Loc, ChatMsg m => m.Loc, _ => _bound,
            };
            if (_bound is null || loc != _bound) return;
            switch (frame)
            {
                case StoplistPatch s:
                    foreach (var item in s.Items)
                        if (!_stoplist.TryGetValue(item.ItemId, out var cur) || cur.Stamp < s.Stamp) _stoplist[item.ItemId] = (s.Stamp, item);
                    break;
                case WaiterPresence p: _presences[p.UserSub] = p; break;
                case OrderAcceptClaim c: _claims[c.OrderId] = c; break;
                case ReservationSnap r: _reservations = r; break;
                case PiiShare pii: PiiStore.Put(pii); break;
            }
        }
        switch (frame)
        {
            case HallPatch h: HallPatchReceived?.Invoke(h); break;
            case StoplistPatch s: StoplistPatchReceived?.Invoke(s); break;
            case WaiterPresence p: WaiterPresenceReceived?.Invoke(p); break;
            case OrderAcceptClaim c: OrderAcceptClaimReceived?.Invoke(c); break;
            case ReservationSnap r: ReservationSnapReceived?.Invoke(r); break;
            case TicketDelta t: TicketDeltaReceived?.Invoke(t); break;
            case ChatMsg m: ChatMsgReceived?.Invoke(m); break;
            case PiiShare pii: PiiShareReceived?.Invoke(pii); break;
        }
    }

    private Task SetSuspended(bool suspended)
    {
        using (_lock.EnterScope()) _suspended = suspended;
        Changed?.Invoke();
        return Task.CompletedTask;
    }
}
