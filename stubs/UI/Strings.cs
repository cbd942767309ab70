// Stand-in for Garvora.UI.Strings: the framework's own UI texts, read through string tables from
// their English catalogs (UiStrings.ui.en.json, RecoveryStrings.recovery.en.json). Working replacement.
using Garvora.UI.Localization;

namespace Garvora.UI.Strings;

public static class UiStrings
{
    private static readonly GarvoraStringTable Table = new(typeof(UiStrings).Assembly, "Garvora.UI.Strings.UiStrings", "ui");

    public static string Back => Table.Get("Back");
    public static string LanguageHint => Table.Get("LanguageHint");
    public static string LanguageSystem => Table.Get("LanguageSystem");
    public static string LanguageTitle => Table.Get("LanguageTitle");
    public static string SizeLarger => Table.Get("SizeLarger");
    public static string SizeNormal => Table.Get("SizeNormal");
    public static string SizeTitle => Table.Get("SizeTitle");
    public static string StaffLocationsFailed => Table.Get("StaffLocationsFailed");
    public static string StaffNoLocations => Table.Get("StaffNoLocations");
    public static string ThemeDark => Table.Get("ThemeDark");
    public static string ThemeLight => Table.Get("ThemeLight");
    public static string ThemeSystem => Table.Get("ThemeSystem");
    public static string ThemeTitle => Table.Get("ThemeTitle");

    // Used by the controls here: dialog buttons, the retry of ErrorBox, the sign-in form.
    internal static string Ok => Table.Get("Ok");
    internal static string Cancel => Table.Get("Cancel");
    internal static string Retry => Table.Get("Retry");
    internal static string Email => Table.Get("Email");
    internal static string Password => Table.Get("Password");
    internal static string SignIn => Table.Get("SignIn");
}

/// <summary>Texts shown when the app recovers from a lost state.</summary>
public static class RecoveryStrings
{
    private static readonly GarvoraStringTable Table = new(typeof(RecoveryStrings).Assembly, "Garvora.UI.Strings.RecoveryStrings", "recovery");

    /// <summary>Why sign-in is asked again in the middle of work.</summary>
    public static string Session => Table.Get("Session");
}
