/*
 * Keeps hands-free settings as one JSON object on disk, with no in-memory copy: each getter reads
 * and parses the file again, and each setter reads it, applies one change and rewrites the whole
 * object. The lock serializes these steps within this instance, and Changed fires after every
 * write attempt, even one that failed to save.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Voice;

namespace WeldeFen.Voice;

/// <summary>
/// The waiter's hands-free settings in one <c>work-voice.json</c>:
/// announcements with sound, do-not-disturb, volume, the spoken
/// companion toggle and key bindings.
/// </summary>
public sealed class WorkVoicePrefs(string path) {
    public const string FileName = "work-voice.json";
    /// <summary>
    /// Write holds this lock and then calls Read, which enters it again on the same thread.
    /// </summary>
    readonly Lock _lock = new();
    string _path = path;

    public bool VoiceMode {
        get => Read()["voiceMode"]?.GetValue<bool>() ?? false;
        set => Write(o => o["voiceMode"] = value);
    }

    public bool Dnd {
        get => Read()["announceDnd"]?.GetValue<bool>() ?? false;
        set => Write(o => o["announceDnd"] = value);
    }

    public float Volume {
        // A missing or non-numeric value reads as full volume, and a stored 1.7 reads as 1.
        get => Read()["announceVolume"] is JsonValue v && v.TryGetValue<double>(out double d)
            ? (float)Math.Clamp(d, 0, 1)
            : 1f;
        set => Write(o => o["announceVolume"] = Math.Clamp(value, 0f, 1f));
    }

    public bool SpeakerEnabled {
        // Unlike the other flags, this defaults to on.
        get => Read()["speakerEnabled"]?.GetValue<bool>() ?? true;
        set => Write(o => o["speakerEnabled"] = value);
    }

    public IReadOnlyDictionary<string, VoiceKeyAction> Bindings {
        // Without an array, callers get a case-insensitive copy of the defaults; null entries
        // become empty strings before parsing.
        get => Read()["keyBindings"] is JsonArray a
            ? VoiceKeyBindings.Parse(a.Select(n => n?.GetValue<string>() ?? ""))
            : new Dictionary<string, VoiceKeyAction>(VoiceKeyBindings.Defaults, StringComparer.OrdinalIgnoreCase);
        set => Write(o => o["keyBindings"] = new JsonArray(
            VoiceKeyBindings.Serialize(value).Select(s => (JsonNode?)s).ToArray()));
    }

    public event Action? Changed;

    JsonObject Read() {
        using var _ = _lock.EnterScope();
        try {
            // A missing or unreadable file, bad JSON or a non-object root all give an empty
            // object, so getters fall back to their defaults.
            if (File.Exists(_path) && JsonNode.Parse(File.ReadAllText(_path)) is JsonObject o) return o;
        } catch (IOException) {
            // Lenient by design.
        } catch (JsonException) {
            // Lenient by design.
        } catch (InvalidOperationException) {
            // Non-object root.
        }
        return [];
    }

    void Write(Action<JsonObject> change) {
        using (_lock.EnterScope()) {
            var o = Read();
            change(o);
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
                // Writing a temporary file and moving it over the target keeps readers from seeing
                // a half-written file.
                string tmp = _path + ".tmp";
                File.WriteAllText(tmp, o.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                File.Move(tmp, _path, true);
            } catch (IOException) {
                // Best effort.
            }
        }
        // Raised outside the lock, so handlers can read properties freely.
        Changed?.Invoke();
    }
}
