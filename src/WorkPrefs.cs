using System.Text.Json;
using System.Text.Json.Serialization;
using Garvora.Orders.Shift;
using WeldeFen.Incoming;

namespace WeldeFen;

/// <summary>
/// This device's preferences, kept in <c>work-prefs.json</c> under the data root. Every set is
/// written at once; a missing or unreadable file gives the defaults.
/// </summary>
public sealed class WorkPrefs : IShiftPrefs
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
        WriteIndented = true,
    };

    private readonly string _path;
    private readonly Lock _lock = new();
    private State _state;

    public WorkPrefs(string path)
    {
        _path = path;
        _state = Load(path);
    }

    /// <summary>The work mode; null until one is picked.</summary>
    public WorkMode? Mode { get => _state.Mode; set => Save(_state with { Mode = value }); }

    /// <summary>The tables board shows only my tables.</summary>
    public bool TablesMineOnly { get => _state.TablesMineOnly; set => Save(_state with { TablesMineOnly = value }); }

    /// <summary>Attention covers every table, not only mine.</summary>
    public bool NotifyAll { get => _state.NotifyAll; set => Save(_state with { NotifyAll = value }); }

    /// <summary>How an incoming online order sounds.</summary>
    public IncomingSoundMode IncomingSound { get => _state.IncomingSound; set => Save(_state with { IncomingSound = value }); }

    /// <summary>The day the clock-in reminder was dismissed; it stays away until tomorrow.</summary>
    public DateOnly? ShiftReminderDismissedOn
    {
        get => _state.ShiftReminderDismissedOn;
        set => Save(_state with { ShiftReminderDismissedOn = value });
    }

    private void Save(State next)
    {
        using (_lock.EnterScope())
        {
            _state = next;
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, JsonSerializer.Serialize(next, Json));
        }
    }

    private static State Load(string path)
    {
        try
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<State>(File.ReadAllText(path), Json) ?? new() : new();
        }
        catch (Exception e) when (e is JsonException or IOException or UnauthorizedAccessException)
        {
            return new();
        }
    }

    private sealed record State(
        WorkMode? Mode = null,
        bool TablesMineOnly = false,
        bool NotifyAll = false,
        IncomingSoundMode IncomingSound = IncomingSoundMode.Once,
        DateOnly? ShiftReminderDismissedOn = null);
}
