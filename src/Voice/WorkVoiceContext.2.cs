using Garvora.UI.Localization;
using Garvora.Voice;

namespace WeldeFen.Voice;

/// <summary>
/// Feeds the voice engine the waiter app's locale and page context — no menu grammar (the waiter
/// drives an existing order; it does not rename products).
/// </summary>
public sealed class WorkVoiceContext : IVoiceContextProvider
{
    public string Locale() => GarvoraLanguage.Current;

    /// <summary>
    /// Empty menu and locations keep the shared parser from offering menu-editing or location
    /// intents in the waiter app.
    /// </summary>
    public IReadOnlyList<CategoryCompact> MenuData() => Array.Empty<CategoryCompact>();

    public IReadOnlyList<LocationCompact> Locations() => Array.Empty<LocationCompact>();

    /// <summary>
    /// Fixed page context: the waiter app has only the orders view as far as the parser is
    /// concerned.
    /// </summary>
    public string CurrentPage() => "orders";

    /// <summary>Selects the waiter intent layer in the shared parser.</summary>
    public string AppContext() => "waiter";
}
