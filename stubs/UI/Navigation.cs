// Stand-in for Garvora.UI.Navigation: the entries of a navigation bar. Working replacement.
namespace Garvora.UI.Navigation;

/// <summary>One bar entry: its automation id (also how it is selected), label and icon name.</summary>
public sealed record NavItem(string TestId, string Label, string Icon);
