// Stand-in for Garvora.UI.Preferences: the languages the UI offers and the device's appearance
// choices (theme, size, language), kept in one JSON file. Working replacement.
using Garvora.Core.Json;
using Garvora.UI.Models;
using Garvora.UI.Theme;

namespace Garvora.UI.Preferences;

public static class GarvoraLanguages
{
    public static readonly UiLanguage[] All =
    [
        new("en", "English"),
        new("ru", "Русский"),
    ];
}

/// <summary>The UI size: Larger enlarges the text styles.</summary>
public enum UiDensity { Normal, Larger }

/// <summary>The appearance choice; a null language follows the system.</summary>
public sealed record UiPreferences(ThemeChoice Theme, UiDensity Density, string? Language);

/// <summary>The appearance choice of this device, in one file.</summary>
public sealed class UiPreferencesStore(string path)
{
    /// <summary>The saved choice; a missing or unreadable file gives the system defaults.</summary>
    public UiPreferences Load()
    {
        try
        {
            if (File.Exists(path) && GarvoraJson.TryDeserialize<UiPreferences>(File.ReadAllText(path), out var saved))
                return saved;
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        return new UiPreferences(ThemeChoice.System, UiDensity.Normal, null);
    }

    public void Save(UiPreferences choice)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        // Written beside and moved over, so a crash mid-write leaves the old choice readable.
        var temp = path + ".tmp";
        File.WriteAllText(temp, GarvoraJson.Serialize(choice));
        File.Move(temp, path, overwrite: true);
    }
}
