namespace WeldeFen.Voice;

using Garvora.UI.Localization;
using Garvora.Voice;

/// <summary>What the waiter has in front for the voice assistant: the open order and its location from the monitor, and the client
/// capabilities of this device.</summary>
public sealed class WorkVoiceContext(WorkVoice? voice = null) : IVoiceContextProvider
{
    /// <summary>
    /// Without a voice, every monitor-backed answer below is null.
    /// </summary>
    private WorkVoice? _voice = voice;

    public string Locale() => GarvoraLanguage.Current;

    /// <summary>This app has no menu panel: an empty list.</summary>
    public IReadOnlyList<CategoryCompact> MenuData() => [];

    public IReadOnlyList<LocationCompact> Locations() => [];

    public string CurrentPage() => "orders";

    public string AppContext() => "waiter";

    /// <summary>The open order's location wins over the filter, then the first known location.</summary>
    public string? LocationId() =>
        _voice?.Monitor.Detail.Order?.LocationId ?? _voice?.Monitor.Orders.LocationFilter ?? _voice?.Monitor.Orders.Locations.FirstOrDefault()?.Id;

    public VoiceOpenEntity? OpenEntity() =>
        _voice?.Monitor.Detail.Order?.OrderId is { Length: > 0 } id ? new VoiceOpenEntity { Kind = "order", Id = id } : null;

    public IReadOnlyList<WindowContextEntry>? Windows() =>
        _voice?.Monitor.Detail.Order?.OrderId is { Length: > 0 } id
            ? [new() { Key = "order-detail", Id = id }]
            : null;

    public bool AnswerLinks() => true;

    public string? BrandAdminWebBase() => _voice?.Work.Auth.Sessions.Brand.AdminWebBase;

    public ClientCapabilities ClientCaps() => AssistantClientCaps.WindowsWaiter();
}
