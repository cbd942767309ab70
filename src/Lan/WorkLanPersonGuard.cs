/*
 * Keeps the LAN files under a data root tied to one signed-in person, and wipes the previous
 * person's data when the person changes. EnsurePersonScope reads the person marker file and
 * compares it ordinally with the current key. If the key differs, it calls WipeSharedFiles, then
 * rewrites the marker. RecordScope and RecordPiiSecretKey collect secret key names in a sorted,
 * deduplicated key list file. WipeSharedFiles hands that list to LanRuntime.WipePersistedPii, then
 * deletes the list, the outboxes and the replica files. Most IO and access errors are swallowed.
 */
using Garvora.Core.Platform;
using Garvora.Sync;

namespace WeldeFen.Lan;

/// <summary>
/// Keeps the Work waiter LAN files scoped to one person: when a different person signs in, the
/// previous person's PII, outboxes and replica files are wiped.
/// </summary>
public static class WorkLanPersonGuard
{
    public const string PersonMarkerFileName = "lan-person-key";
    public const string PiiKeysMarkerFileName = "lan-pii-keys";
    public const string ChatOutboxFileName = "waiter-chat-outbox.json";
    public const string ReservationOutboxFileName = "waiter-rsv-outbox.json";
    /// <summary>
    /// Only keys with this prefix are stored or read back, so a key from LanRuntime.PiiSecretKey
    /// without it is silently skipped.
    /// </summary>
    private const string PiiKeyPrefix = "lan-pii-";
    public static void RecordScope(string dataRoot, string scopeKey)
    {
        if (string.IsNullOrWhiteSpace(dataRoot) || string.IsNullOrWhiteSpace(scopeKey))
        {
            return;
        }
        RecordPiiSecretKey(dataRoot, LanRuntime.PiiSecretKey(scopeKey));
    }
    public static void RecordPiiSecretKey(string dataRoot, string piiKey)
    {
        if (string.IsNullOrWhiteSpace(dataRoot) || string.IsNullOrWhiteSpace(piiKey))
        {
            return;
        }
        if (!piiKey.StartsWith(PiiKeyPrefix, StringComparison.Ordinal))
        {
            return;
        }
        var path = Path.Combine(dataRoot, PiiKeysMarkerFileName);
        try
        {
            // The file is rewritten only when the key is new, and in ordinal order, so recording
            // the same key twice leaves it untouched.
            var seen = new HashSet<string>(ReadRecordedPiiKeys(dataRoot), StringComparer.Ordinal);
            if (!seen.Add(piiKey))
            {
                return;
            }
            Directory.CreateDirectory(dataRoot);
            File.WriteAllLines(path, seen.OrderBy(static k => k, StringComparer.Ordinal));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
    public static bool EnsurePersonScope(string dataRoot, string currentPersonKey, string? replicaDir = null,
        ISecretStore? secrets = null, string? secretsDir = null)
    {
        if (string.IsNullOrWhiteSpace(dataRoot) || string.IsNullOrWhiteSpace(currentPersonKey))
        {
            return false;
        }
        var marker = Path.Combine(dataRoot, PersonMarkerFileName);
        // A missing or empty marker counts as no previous person, so a first sign-in never wipes.
        // Marker "a" with current "a" returns false; marker "b" with current "a" wipes and returns
        // true.
        string? previous = null;
        try
        {
            if (File.Exists(marker))
            {
                previous = File.ReadAllText(marker).Trim();
            }
        }
        catch (IOException) { }
        var personChanged = !string.IsNullOrEmpty(previous) &&
                            !string.Equals(previous, currentPersonKey, StringComparison.Ordinal);
        if (personChanged)
        {
            // The marker is kept here because it is overwritten with the new key just below.
            WipeSharedFiles(dataRoot, replicaDir, clearMarker: false, secrets, secretsDir);
        }
        try
        {
            Directory.CreateDirectory(dataRoot);
            File.WriteAllText(marker, currentPersonKey);
        }
        catch (Exception) { }
        return personChanged;
    }
    public static void WipeSharedFiles(string dataRoot, string? replicaDir = null, bool clearMarker = false,
        ISecretStore? secrets = null, string? secretsDir = null)
    {
        if (string.IsNullOrWhiteSpace(dataRoot))
        {
            return;
        }
        // With no replica directory given, the "lan" folder under the data root is used.
        var replica = string.IsNullOrWhiteSpace(replicaDir) ? Path.Combine(dataRoot, "lan") : replicaDir!;

        var pii = new HashSet<string>(ReadRecordedPiiKeys(dataRoot), StringComparer.Ordinal);
        try
        {
            var markerPath = Path.Combine(dataRoot, PersonMarkerFileName);
            if (File.Exists(markerPath))
            {
                var scope = File.ReadAllText(markerPath).Trim();
                // The marker's own derived secret key is added only when the marker holds at least
                // four colons. For example, "a:b:c:d:e" qualifies and "a:b" does not.
                if (!string.IsNullOrEmpty(scope) && scope.Count(static c => c == ':') is >= 4)
                {
                    pii.Add(LanRuntime.PiiSecretKey(scope));
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        // This must run before the key list file is deleted on the next line, since that list is
        // the only record of which secret keys to remove.
        LanRuntime.WipePersistedPii(dataRoot, replica, secrets, secretsDir, pii);

        TryDeleteFile(Path.Combine(dataRoot, PiiKeysMarkerFileName));
        TryDeleteFile(Path.Combine(dataRoot, ChatOutboxFileName));
        TryDeleteFile(Path.Combine(dataRoot, ReservationOutboxFileName));
        if (clearMarker)
        {
            TryDeleteFile(Path.Combine(dataRoot, PersonMarkerFileName));
        }
        try
        {
            if (Directory.Exists(replica))
            {
                // Only top-level files are deleted; subdirectories and their contents stay.
                foreach (var file in Directory.GetFiles(replica))
                {
                    TryDeleteFile(file);
                }
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
    private static IReadOnlyList<string> ReadRecordedPiiKeys(string dataRoot)
    {
        var path = Path.Combine(dataRoot, PiiKeysMarkerFileName);
        try
        {
            if (!File.Exists(path))
            {
                return Array.Empty<string>();
            }
            // Lines are trimmed and any line lacking the prefix is dropped, so blank or foreign
            // lines in the file are ignored.
            return File.ReadAllLines(path)
                .Select(static l => l.Trim())
                .Where(static l => l.StartsWith(PiiKeyPrefix, StringComparison.Ordinal))
                .ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Array.Empty<string>();
        }
    }
    private static void TryDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}
