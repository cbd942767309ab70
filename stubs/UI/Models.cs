// Stand-in for Garvora.UI.Models: the plain records the UI parts hand to the screens.
namespace Garvora.UI.Models;

/// <summary>A language the UI offers: its code and its name in that language.</summary>
public sealed record UiLanguage(string Code, string Name);
