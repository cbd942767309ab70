// Stand-in for Garvora.UI.Preferences: the languages the UI offers.
namespace Garvora.UI.Preferences;

public static class GarvoraLanguages
{
    public static readonly Garvora.UI.Localization.GarvoraLanguage.Language[] All =
    [
        new("en", "English"),
        new("ru", "Русский"),
    ];
}
