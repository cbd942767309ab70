// Stand-in for Garvora.Orders.Shift: my shift (clock in and out, breaks) and its totals from the
// orders. Working replacement: the shift document users/{owner}/staff/shifts/{sub}.json
// ({"status":"off|on_shift|on_break", ...}) is changed by the point's /staff/shift routes.
using System.Globalization;
using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Core.Staff;
using Garvora.Orders.State;

namespace Garvora.Orders.Shift;

/// <summary>The four clock actions; their wire names are the lower-cased member names.</summary>
public enum ClockAction { Clock_in, Start_break, End_break, End_shift }

/// <summary>What fixes a clock error.</summary>
public enum ClockFix { Retry, Location, Scan, Refresh, ClockOutAnyway }

/// <summary>Whether clocking needs a scan of the point's terminal code first.</summary>
public enum ClockGate { Open, NeedsTerminal }

/// <summary>The current shift: its id, start, the break under way and what the review flagged.</summary>
public sealed record ShiftInfo(string Id, DateTimeOffset StartedAt, DateTimeOffset? BreakSince, IReadOnlyList<string> Review);

public abstract record ShiftStatus
{
    public sealed record Off : ShiftStatus;

    public sealed record OnShift(ShiftInfo Shift, DateTimeOffset Since) : ShiftStatus;

    /// <summary>On a break; Since is the shift's start (the break's is in Shift).</summary>
    public sealed record OnBreak(ShiftInfo Shift, DateTimeOffset Since) : ShiftStatus;
}

/// <summary>A scanned terminal code, valid for a few minutes.</summary>
public sealed record TerminalProof(string Code, long AtMs);

public sealed record ShiftTotals(int Orders, int OpenTables, double Revenue, double Tips, int ClosedOrders, double AverageCheck,
    bool MayBeIncomplete);

public sealed record MyShiftUi
{
    private static readonly long ProofMs = (long)TimeSpan.FromMinutes(10).TotalMilliseconds;

    public ShiftStatus Status { get; init; } = new ShiftStatus.Off();
    public bool Loading { get; init; }
    public bool Loaded { get; init; }
    public bool LoadFailed { get; init; }
    public bool IsOwner { get; init; }
    public ClockAction? Busy { get; init; }
    public ClockAction? Done { get; init; }
    public ClockAction? LastAttempt { get; init; }
    /// <summary>The error code of the last clock action.</summary>
    public string? Error { get; init; }
    public ClockGate Gate { get; init; }
    public TerminalProof? TerminalProof { get; init; }
    /// <summary>Set when the point asks for the location to clock (its reason).</summary>
    public string? GeoAsk { get; init; }
    public int? RadiusM { get; init; }
    /// <summary>Today's planned hours ("09:00–17:00"), when planned.</summary>
    public string? PlannedToday { get; init; }
    public string? Today { get; init; }
    /// <summary>The location's time zone id.</summary>
    public string? Zone { get; init; }
    public string Currency { get; init; } = "GEL";
    public ShiftTotals Totals { get; init; } = new(0, 0, 0, 0, 0, 0, false);
    /// <summary>Remind to start the shift: loaded, off shift, not the owner, not dismissed today.</summary>
    public bool Reminder { get; init; }

    public TerminalProof? ActiveProof(long nowMs) => TerminalProof is { } p && nowMs - p.AtMs < ProofMs ? p : null;
}

/// <summary>The shift routes of the staff API.</summary>
public sealed class ShiftApi(StaffApi staffApi)
{
    internal Task<Auth.Net.AuthReply> GetAsync(CancellationToken ct) => staffApi.SendAsync(HttpMethod.Get, "/staff/shift", null, ct);

    internal Task<Auth.Net.AuthReply> ClockAsync(ClockAction action, string? locationId, string? proof, CancellationToken ct) =>
        staffApi.SendAsync(HttpMethod.Post, "/staff/shift/clock", new JsonObject
        {
            ["action"] = action.ToString().ToLowerInvariant(), ["locationId"] = locationId, ["terminalProof"] = proof,
        }, ct);
}

/// <summary>The device's own choices the shift keeps: the day the clock-in reminder was dismissed.</summary>
public interface IShiftPrefs
{
    DateOnly? ShiftReminderDismissedOn { get; set; }
}

public sealed class ShiftController(ShiftApi shiftApi, Func<StaffIdentity?> me, Func<OrdersUi> orders,
    Func<string, CancellationToken, Task<string>> timezoneOf, IShiftPrefs prefs)
{
    private readonly Lock _lock = new();
    private MyShiftUi _ui = new();

    public MyShiftUi Ui { get { using (_lock.EnterScope()) return _ui; } }

    public event Action? Changed;

    /// <summary>No reminder again today.</summary>
    public Action DismissReminderToday => () =>
    {
        prefs.ShiftReminderDismissedOn = DateOnly.FromDateTime(DateTime.Now);
        Set(u => u);
    };

    public void OnStaffChangedAsync() => _ = RefreshAsync();

    public async Task RefreshAsync()
    {
        Set(u => u with { Loading = true });
        try
        {
            var reply = await shiftApi.GetAsync(CancellationToken.None).ConfigureAwait(false);
            if (!reply.IsSuccess) throw new HttpRequestException("shift " + reply.Status);
            var doc = JsonNode.Parse(reply.Text)!.AsObject();
            var loc = Location();
            string? zone = null;
            if (loc is not null)
            {
                try { zone = await timezoneOf(loc, CancellationToken.None).ConfigureAwait(false); }
                catch (Exception e) when (e is not OperationCanceledException) { zone = null; }
            }
            Set(u => Read(doc, u) with { Loading = false, Loaded = true, LoadFailed = false, Zone = zone ?? u.Zone });
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Set(u => u with { Loading = false, LoadFailed = true });
        }
    }

    public async Task RequestClockAsync(ClockAction action)
    {
        Set(u => u with { Busy = action, LastAttempt = action, Error = null, Done = null });
        try
        {
            var reply = await shiftApi.ClockAsync(action, Location(), Ui.ActiveProof(Now())?.Code, CancellationToken.None).ConfigureAwait(false);
            var doc = JsonNode.Parse(reply.Text) as JsonObject ?? [];
            Set(u => reply.IsSuccess
                ? Read(doc, u) with { Busy = null, Done = action }
                : u with { Busy = null, Error = (string?)doc["error"] ?? "unknown", GeoAsk = (string?)doc["error"] == "location_required" ? "clock" : null });
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Set(u => u with { Busy = null, Error = Auth.Net.AuthHttp.IsNetwork(e) ? "network" : "unknown" });
        }
    }

    /// <summary>Clocks out although the point warned (open checks).</summary>
    public Task ConfirmClockOutAsync() => RequestClockAsync(ClockAction.End_shift);

    public void OnTerminalQr(string text) => Set(u => u with { TerminalProof = new TerminalProof(text, Now()) });

    /// <summary>The location was allowed: the last attempt goes again.</summary>
    public Task OnGeoDecidedAsync()
    {
        Set(u => u with { GeoAsk = null });
        return Ui.LastAttempt is { } a ? RequestClockAsync(a) : Task.CompletedTask;
    }

    public void DismissGeoAsk() => Set(u => u with { GeoAsk = null });

    public void ClearMessage() => Set(u => u with { Error = null, Done = null });

    /// <summary>Totals of my orders since the shift began (today when off shift).</summary>
    public void RecomputeDerived() => Set(u => u);

    private MyShiftUi Read(JsonObject doc, MyShiftUi u)
    {
        DateTimeOffset? Time(string k) => DateTimeOffset.TryParse((string?)doc[k], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t) ? t : null;
        var shift = new ShiftInfo((string?)doc["shiftId"] ?? "", Time("startedAt") ?? DateTimeOffset.UtcNow, Time("breakSince"),
            (doc["review"] as JsonArray ?? []).Select(n => (string?)n).OfType<string>().ToList());
        return u with
        {
            Status = (string?)doc["status"] switch
            {
                "on_shift" => new ShiftStatus.OnShift(shift, shift.StartedAt),
                "on_break" => new ShiftStatus.OnBreak(shift, shift.StartedAt),
                _ => new ShiftStatus.Off(),
            },
            IsOwner = (bool?)doc["isOwner"] ?? false,
            Gate = (string?)doc["gate"] == "terminal" ? ClockGate.NeedsTerminal : ClockGate.Open,
            RadiusM = (int?)doc["radiusM"],
            PlannedToday = (string?)doc["planned"],
            Today = DateTime.Now.ToString("d", CultureInfo.CurrentCulture),
        };
    }

    private void Set(Func<MyShiftUi, MyShiftUi> change)
    {
        using (_lock.EnterScope()) _ui = Derive(change(_ui));
        Changed?.Invoke();
    }

    private MyShiftUi Derive(MyShiftUi u)
    {
        var ui = orders();
        var sub = me()?.Sub;
        var from = u.Status switch
        {
            ShiftStatus.OnShift s => s.Since,
            ShiftStatus.OnBreak b => b.Since,
            _ => new DateTimeOffset(DateTime.Today),
        };
        var mine = ui.Orders.Where(o => sub is not null && o.WaiterSub == sub
            && Logic.Coursing.ParseIsoMs(o.CreatedAt) is { } at && at >= from.ToUnixTimeMilliseconds()).ToList();
        var closed = mine.Where(o => o.Status is "paid" or "completed").ToList();
        var revenue = closed.Sum(o => o.TotalAmount);
        return u with
        {
            Currency = ui.Locations.FirstOrDefault(l => l.Id == Location())?.Currency ?? u.Currency,
            Totals = new ShiftTotals(mine.Count,
                mine.Where(o => !Logic.OrderStatuses.Closed.Contains(o.Status) && o.QrCode is not null).Select(o => o.QrCode).Distinct().Count(),
                revenue, closed.Sum(o => o.TipAmount ?? 0), closed.Count, closed.Count > 0 ? Math.Round(revenue / closed.Count, 2) : 0,
                DateTimeOffset.UtcNow - from > TimeSpan.FromDays(1)),
            Reminder = u.Loaded && !u.IsOwner && u.Status is ShiftStatus.Off
                && prefs.ShiftReminderDismissedOn != DateOnly.FromDateTime(DateTime.Now),
        };
    }

    private string? Location() => orders() is var ui ? ui.LocationFilter ?? ui.Locations.FirstOrDefault()?.Id : null;

    private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
}

public static class ShiftLogic
{
    /// <summary>"HH:mm" in the location's zone (the machine's when unknown).</summary>
    public static string ClockTime(DateTimeOffset t, string? zone)
    {
        TimeZoneInfo tz;
        try { tz = zone is null ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(zone); }
        catch (Exception e) when (e is TimeZoneNotFoundException or InvalidTimeZoneException) { tz = TimeZoneInfo.Local; }
        return TimeZoneInfo.ConvertTime(t, tz).ToString("HH:mm", CultureInfo.InvariantCulture);
    }
}

/// <summary>The shift texts; <c>s</c> looks a text up by its field name ("statusOnShift").</summary>
public static class ShiftText
{
    public static string Status(Func<string, string> s, ShiftStatus status, string? zone, CultureInfo culture) => status switch
    {
        ShiftStatus.OnShift on => s("statusOnShift").Replace("{time}", ShiftLogic.ClockTime(on.Since, zone)),
        ShiftStatus.OnBreak b => s("statusOnBreak").Replace("{time}", ShiftLogic.ClockTime(b.Shift.BreakSince ?? b.Since, zone)),
        _ => s("statusNotStarted"),
    };

    public static string Planned(Func<string, string> s, string? planned) =>
        planned is null ? s("noPlanToday") : s("plannedToday").Replace("{range}", planned);

    /// <summary>What the shift's review flagged (late, early, outside...), or null.</summary>
    public static string? Review(Func<string, string> s, ShiftInfo? shift) =>
        shift is { Review.Count: > 0 } sh
            ? s("reviewPending").Replace("{reasons}", string.Join(", ", sh.Review.Select(r => s("reason" + char.ToUpperInvariant(r[0]) + r[1..]))))
            : null;

    public static string Done(Func<string, string> s, ClockAction done) => done switch
    {
        ClockAction.Clock_in => s("doneIn"),
        ClockAction.Start_break => s("doneBreakStart"),
        ClockAction.End_break => s("doneBreakEnd"),
        _ => s("doneOut"),
    };

    public static string GeoText(Func<string, string> s, int? radiusM) =>
        s("geoText").Replace("{radius}", radiusM?.ToString(CultureInfo.InvariantCulture) ?? "");

    /// <summary>The error's text and what fixes it.</summary>
    public static (string Text, ClockFix Fix) Error(Func<string, string> s, string err, string? today, int? radiusM, CultureInfo culture) => err switch
    {
        "already_in" => (s("errAlreadyIn"), ClockFix.Refresh),
        "not_in" => (s("errNotIn"), ClockFix.Refresh),
        "already_on_break" => (s("errAlreadyOnBreak"), ClockFix.Refresh),
        "not_on_break" => (s("errNotOnBreak"), ClockFix.Refresh),
        "employees_only" => (s("errEmployeesOnly"), ClockFix.Refresh),
        "terminal_required" => (s("errTerminalRequired"), ClockFix.Scan),
        "location_required" => (s("errOutsideNoGeo").Replace("{radius}", radiusM?.ToString(culture) ?? ""), ClockFix.Location),
        "open_checks" => (s("openChecksTitle"), ClockFix.ClockOutAnyway),
        "signed_out" or "not_signed_in" => (s("errSignedOut"), ClockFix.Refresh),
        "network" => (s("errNetwork"), ClockFix.Retry),
        _ => (s("errUnknown").Replace("{code}", err), ClockFix.Retry),
    };
}

/// <summary>The point's shift routes over the shift document of the caller.</summary>
internal static class ShiftRoutes
{
    [PointRoute("GET", "/staff/shift")]
    private static async Task<PointReply> Get(PointRequest r)
    {
        var doc = await Doc(r).ConfigureAwait(false);
        doc["isOwner"] = r.Caller.Role == "owner";
        return PointReply.Ok(doc);
    }

    /// <summary>clock_in, start_break, end_break, end_shift: each only from the status it leaves.</summary>
    [PointRoute("POST", "/staff/shift/clock")]
    private static async Task<PointReply> Clock(PointRequest r)
    {
        if (r.Caller.Role == "owner") return PointReply.Error(403, "employees_only");
        var doc = await Doc(r).ConfigureAwait(false);
        var status = (string?)doc["status"] ?? "off";
        var now = DateTimeOffset.UtcNow.ToString("O");
        var refused = ((string?)r.Body?["action"], status) switch
        {
            ("clock_in", "off") => null,
            ("clock_in", _) => "already_in",
            ("start_break", "on_shift") => null,
            ("start_break", "on_break") => "already_on_break",
            ("end_break", "on_break") => null,
            ("end_break", "on_shift") => "not_on_break",
            ("end_shift", "on_shift" or "on_break") => null,
            (null, _) => "bad_action",
            _ => "not_in",
        };
        if (refused is not null) return PointReply.Error(409, refused);
        switch ((string?)r.Body!["action"])
        {
            case "clock_in":
                doc = new JsonObject { ["status"] = "on_shift", ["shiftId"] = Guid.NewGuid().ToString("N"), ["startedAt"] = now,
                    ["locationId"] = (string?)r.Body["locationId"], ["breaks"] = new JsonArray() };
                break;
            case "start_break":
                doc["status"] = "on_break";
                doc["breakSince"] = now;
                break;
            case "end_break":
                (doc["breaks"] as JsonArray ?? []).Add(new JsonObject { ["from"] = (string?)doc["breakSince"], ["to"] = now });
                doc["status"] = "on_shift";
                doc.Remove("breakSince");
                break;
            default:
                doc["status"] = "off";
                doc["endedAt"] = now;
                break;
        }
        await r.Store.UploadTextAsync(r.Bucket, StaffRoutes.ShiftKey(r.Caller.Owner, r.Caller.Sub), doc.ToJsonString()).ConfigureAwait(false);
        return PointReply.Ok(doc);
    }

    private static async Task<JsonObject> Doc(PointRequest r) =>
        (await LocalPoint.ReadAsync(r.Store, r.Bucket, StaffRoutes.ShiftKey(r.Caller.Owner, r.Caller.Sub)).ConfigureAwait(false)) as JsonObject
        ?? new JsonObject { ["status"] = "off" };
}
