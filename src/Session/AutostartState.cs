using Microsoft.Win32;
using Windows.ApplicationModel;

namespace WeldeFen.Session;

/// <summary>
/// «Запускаться вместе с Windows» — the per-user autostart toggle from the Kotlin WORK sidebar. Two delivery
/// shapes, two *different* APIs, because the difference is real and the choice is observable to the operator:
/// a packaged port answers to the Store toggle (Settings → Apps → Startup: visible, user-controlled, Store
/// review's preferred route), an unpackaged one writes the user's own <c>Run</c> key. Mixing the two would leave
/// a stale switch the user can no longer flip off.
/// </summary>
public sealed record AutostartState(bool Enabled, bool CanChange, bool Packaged);
