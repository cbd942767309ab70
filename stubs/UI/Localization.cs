// Stand-in for Garvora.UI.Localization: the string tables and the current UI language.
// A table holds the texts of a manifest resource named "{baseName}.{catalog}.{lang}.json" when
// the assembly carries one (English ships for every table), else English's, and answers the key
// itself for a text neither holds.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Garvora.UI.Localization;

/// <summary>The UI language: an explicit choice, else the system's.</summary>
public static class GarvoraLanguage
{
    private static string? _chosen;

    public static string Current => _chosen ?? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

    public static event EventHandler? Changed;

    /// <summary>Sets the language; null follows the system again.</summary>
    public static void Set(string? code)
    {
        code = string.IsNullOrWhiteSpace(code) ? null : code.Trim().ToLowerInvariant();
        if (code == _chosen) return;
        _chosen = code;
        Changed?.Invoke(null, EventArgs.Empty);
    }

    public static Garvora.UI.Models.UiLanguage? Of(string? code) =>
        Garvora.UI.Preferences.GarvoraLanguages.All.FirstOrDefault(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase));
}

/// <summary>The tables registered by the assemblies that carry texts.</summary>
public static class GarvoraStrings
{
    private static readonly List<GarvoraStringTable> Tables = [];

    public static void Register(GarvoraStringTable table)
    {
        lock (Tables) if (!Tables.Contains(table)) Tables.Add(table);
    }
}

/// <summary>One catalog of texts by key and language.</summary>
public sealed class GarvoraStringTable
{
    private readonly Assembly _assembly;
    private readonly string _baseName;
    private readonly string _catalog;
    private readonly ConcurrentDictionary<string, IReadOnlyDictionary<string, string>> _byLang = new();

    public GarvoraStringTable(Assembly assembly, string baseName, string catalog)
    {
        _assembly = assembly;
        _baseName = baseName;
        _catalog = catalog;
    }

    public string this[string key] => Get(key);

    public string Get(string key) => Get(key, GarvoraLanguage.Current);

    public string Get(string key, string lang) =>
        Texts(lang).TryGetValue(key, out var text) || Texts("en").TryGetValue(key, out text) ? text : key;

    /// <summary>Fills the {name} placeholders of the key's text.</summary>
    public string Format(string key, params (string Name, object? Value)[] values)
    {
        var text = Get(key);
        foreach (var (name, value) in values)
            text = text.Replace("{" + name + "}", Convert.ToString(value, CultureInfo.CurrentCulture));
        return text;
    }

    /// <summary>Fills the {0}, {1}… placeholders of the key's text.</summary>
    public string FormatPositional(string key, params object?[] values) =>
        Regex.Replace(Get(key), @"\{(\d+)\}", m => int.Parse(m.Groups[1].Value) is var i && i < values.Length
            ? Convert.ToString(values[i], CultureInfo.CurrentCulture) ?? "" : m.Value);

    private IReadOnlyDictionary<string, string> Texts(string lang) => _byLang.GetOrAdd(lang, l =>
    {
        using var stream = _assembly.GetManifestResourceStream($"{_baseName}.{_catalog}.{l}.json");
        return stream is null
            ? new Dictionary<string, string>()
            : JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? new Dictionary<string, string>();
    });
}
