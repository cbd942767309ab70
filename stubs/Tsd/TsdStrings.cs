// Stand-in for Garvora.Tsd.Strings: the warehouse terminal's texts, from the English catalog
// Strings.tsd.en.json (see GarvoraStringTable).
using Garvora.UI.Localization;

namespace Garvora.Tsd.Strings;

public static class TsdShellStrings
{
    private static readonly GarvoraStringTable Table = new(typeof(TsdShellStrings).Assembly, "Garvora.Tsd.Strings", "tsd");

    public static string ModeTitle => Table.Get("ModeTitle");
    public static string ModeDesc => Table.Get("ModeDesc");
    public static string OpenWarehouse => Table.Get("OpenWarehouse");
    public static string SwitchMode => Table.Get("SwitchMode");
    internal static string Exit => Table.Get("Exit");
    internal static string NoTasks => Table.Get("NoTasks");
    internal static string TaskNotHere(string task) => Table.Format("TaskNotHere", ("task", task));
    internal static string Scanned(string code) => Table.Format("Scanned", ("code", code));
}
