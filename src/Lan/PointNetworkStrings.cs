/*
 * Holds the user-facing text for the point-network screen in three locales and maps machine status
 * codes to that text. En takes every property's English initializer, and Ru and Ka override them
 * through object initializers. ForLocale picks one of the three instances from a locale code. The
 * instance methods turn reason codes, roles, surface and transport names, peer counts and
 * timestamps into display strings, substituting "{n}" where needed. Because the type is a record
 * with init-only properties, a caller can derive a variant with a `with` expression without
 * changing the shared static instances.
 */
using System;
using Garvora.Sync;

namespace WeldeFen.Lan;

/// <summary>
/// Locale strings for the "point network" (venue Wi‑Fi sync) screen.
/// </summary>
public sealed record PointNetworkStrings
{
    /// <summary>
    /// Uses only the property initializers below, so this instance is the English baseline; any
    /// property a locale leaves out of its initializer also keeps this English text.
    /// </summary>
    public static PointNetworkStrings En { get; } = new();
    /// <summary>
    /// Static instance reused by every caller that asks for Russian; ForLocale returns it for any
    /// code starting with "ru" after trimming and lower-casing. Placeholder tokens such as {n},
    /// {id} and {name} must stay literal, since substitution matches them exactly.
    /// </summary>
    public static PointNetworkStrings Ru { get; } = new()
    {
        Title = "Сеть точки",
        Back = "Назад",
        SettingsHintCloudAndLan = "Облако + сеть · соседей: {n}",
        SettingsHintLanOnly = "Только сеть · соседей: {n}",
        SettingsHintNoPeers = "Нет соседей рядом",
        SettingsHintIsolated = "Wi-Fi изолирует устройства друг от друга",
        SettingsHintDisabled = "Выключена владельцем точки",
        SettingsHintDefault = "Прямой обмен с коллегами по Wi-Fi заведения",
        BadgeCloudAndLan = "Облако + сеть",
        BadgeLanOnly = "Только сеть",
        BadgeNoPeers = "Нет соседей",
        ReasonCloudAndLan = "Обмен по Wi-Fi заведения и связь с облаком работают",
        ReasonLanOnly = "Работаем по Wi-Fi без интернета — данные уйдут в облако при возврате связи",
        ReasonSoloDevice = "Других устройств точки рядом пока нет",
        ReasonNotOnWifi = "Подключитесь к Wi-Fi заведения для прямого обмена с коллегами",
        ReasonPermissionDenied = "Разрешите доступ к локальной сети в настройках устройства",
        ReasonDisabledByOwner = "Обмен по Wi-Fi выключен владельцем точки",
        ReasonNoGrant = "Нет действующего допуска точки — один раз войдите с интернетом",
        ReasonSearching = "Ищем соседние устройства в Wi-Fi заведения…",
        ReasonWifiIsolated = "Wi-Fi изолирует устройства друг от друга — выключите изоляцию клиентов (AP/Client Isolation) на роутере или поставьте Garvora Bridge на проводе",
        SectionStatus = "Состояние",
        RoleLabel = "Это устройство",
        RoleLeader = "Ведущий",
        RoleFollower = "Ведомый",
        RoleSearching = "Поиск",
        RoleStopped = "Остановлена",
        LeaderLabel = "Ведущий",
        LeaderThisDevice = "Это устройство ({id})",
        LeaderNone = "Пока не выбран",
        BridgeLabel = "Мост",
        BridgeConnected = "Подключён ({id})",
        BridgeVia = "Через мост ({id})",
        BridgeNone = "Не подключён (устройства договариваются сами)",
        LastExchangeLabel = "Последний обмен",
        LastExchangeNever = "Ещё не было",
        TransportLabel = "Сеть",
        TransportWifi = "Wi-Fi",
        TransportEthernet = "Проводная сеть",
        TransportCellular = "Мобильная сеть",
        TransportNone = "Нет сети",
        TransportUnknown = "Неизвестно",
        CloudLabel = "Облако",
        CloudOnline = "В сети",
        CloudOffline = "Нет связи",
        PiiLabel = "Данные гостя",
        PiiAllowed = "Доступны",
        GuestPiiHidden = "Данные гостя скрыты",
        QueueLabel = "Ожидают в журнале точки",
        PeersTitle = "Соседи ({n})",
        NoPeersHint = "Подключённых устройств пока нет. Обмен поднимается сам в общем Wi-Fi заведения — настройка не нужна.",
        SurfaceWaiter = "Официант",
        SurfacePos = "Касса",
        SurfaceKds = "Кухня",
        SurfaceBridge = "Мост",
        SurfaceOther = "Устройство",
        AgoJustNow = "только что",
        AgoSec = "{n} с назад",
        AgoMin = "{n} мин назад",
        AgoHours = "{n} ч назад",
        BreakOn = "На перерыве",
        BreakCoveredBy = "Подменяет {name}",
        PresenceAtTable = "У стола: {name}",
        ClaimBy = "Принимает {name}…",
        WorkChatTitle = "Рабочий чат",
        WorkChatEmpty = "Сообщений пока нет",
        WorkChatPlaceholder = "Сообщение…",
        WorkChatSend = "Отправить",
        WorkChatDeliveredLan = "доставлено по сети",
        WorkChatPendingCloud = "ждёт интернета",
        WorkChatChannelGeneral = "Общий",
        WorkChatChannelLocation = "Точка",
        WorkChatOfflineBanner = "Нет интернета — сообщения идут по Wi-Fi точки и дошлются в облако позже",
    };
    /// <summary>
    /// Georgian set, returned by ForLocale for codes starting with "ka"; like Ru it overrides the
    /// English initializers and must keep the placeholder tokens unchanged.
    /// </summary>
    public static PointNetworkStrings Ka { get; } = new()
    {
        Title = "ობიექტის ქსელი",
        Back = "უკან",
        SettingsHintCloudAndLan = "ღრუბელი + ქსელი · მეზობლები: {n}",
        SettingsHintLanOnly = "მხოლოდ ქსელი · მეზობლები: {n}",
        SettingsHintNoPeers = "მეზობლები არ არის",
        SettingsHintIsolated = "Wi-Fi მოწყობილობებს ერთმანეთისგან იზოლირებს",
        SettingsHintDisabled = "გამორთულია მფლობელის მიერ",
        SettingsHintDefault = "პირდაპირი გაცვლა კოლეგებთან Wi-Fi-ით",
        BadgeCloudAndLan = "ღრუბელი + ქსელი",
        BadgeLanOnly = "მხოლოდ ქსელი",
        BadgeNoPeers = "მეზობლები არ არის",
        ReasonCloudAndLan = "დაწესებულების Wi-Fi გაცვლა და ღრუბელი მუშაობს",
        ReasonLanOnly = "ვმუშაობთ Wi-Fi-ით ინტერნეტის გარეშე — მონაცემები ღრუბელში კავშირის აღდგენისას გაიგზავნება",
        ReasonSoloDevice = "ახლოს სხვა მოწყობილობები არ ჩანს",
        ReasonNotOnWifi = "დაუკავშირდით დაწესებულების Wi-Fi-ს კოლეგებთან პირდაპირი გაცვლისთვის",
        ReasonPermissionDenied = "დართეთ ლოკალური ქსელის წვდომა მოწყობილობის პარამეტრებში",
        ReasonDisabledByOwner = "Wi-Fi გაცვლა გამორთულია ობიექტის მფლობელის მიერ",
        ReasonNoGrant = "ობიექტის მოქმედი დაშვება არ არის — ერთხელ შედით ინტერნეტით",
        ReasonSearching = "ვეძებთ მეზობელ მოწყობილობებს Wi-Fi-ში…",
        ReasonWifiIsolated = "Wi-Fi იზოლირებს მოწყობილობებს ერთმანეთისგან — გამორთეთ AP/Client Isolation როუტერზე ან დააყენეთ სადენიანი Garvora Bridge",
        SectionStatus = "მდგომარეობა",
        RoleLabel = "ეს მოწყობილობა",
        RoleLeader = "წამყვანი",
        RoleFollower = "მიმდევარი",
        RoleSearching = "ძიება",
        RoleStopped = "შეჩერებულია",
        LeaderLabel = "წამყვანი",
        LeaderThisDevice = "ეს მოწყობილობა ({id})",
        LeaderNone = "ჯერ არ არის არჩეული",
        BridgeLabel = "ხიდი",
        BridgeConnected = "დაკავშირებულია ({id})",
        BridgeVia = "ხიდით ({id})",
        BridgeNone = "არ არის დაკავშირებული (მოწყობილობები თვითონ უკავშირდებიან)",
        LastExchangeLabel = "ბოლო გაცვლა",
        LastExchangeNever = "ჯერ არ ყოფილა",
        TransportLabel = "ქსელი",
        TransportWifi = "Wi-Fi",
        TransportEthernet = "სადენიანი ქსელი",
        TransportCellular = "მობილური ქსელი",
        TransportNone = "ქსელი არ არის",
        TransportUnknown = "უცნობია",
        CloudLabel = "ღრუბელი",
        CloudOnline = "ქსელშია",
        CloudOffline = "კავშირი არ არის",
        PiiLabel = "სტუმრის მონაცემები",
        PiiAllowed = "ხელმისაწვდომია",
        GuestPiiHidden = "სტუმრის მონაცემები დამალულია",
        QueueLabel = "მოლოდინშია ობიექტის ჟურნალში",
        PeersTitle = "მეზობლები ({n})",
        NoPeersHint = "დაკავშირებული მოწყობილობები ჯერ არ არის. გაცვლა ავტომატურად ირთვება საერთო Wi-Fi-ში — დაყენება საჭირო არ არის.",
        SurfaceWaiter = "მიმტანი",
        SurfacePos = "სალარო",
        SurfaceKds = "სამზარეულო",
        SurfaceBridge = "ხიდი",
        SurfaceOther = "მოწყობილობა",
        AgoJustNow = "ახლახან",
        AgoSec = "{n} წმ წინ",
        AgoMin = "{n} წთ წინ",
        AgoHours = "{n} სთ წინ",
        BreakOn = "შესვენებაზეა",
        BreakCoveredBy = "ანაცვლებს {name}",
        PresenceAtTable = "მაგიდასთან: {name}",
        ClaimBy = "იღებს {name}…",
        WorkChatTitle = "სამუშაო ჩატი",
        WorkChatEmpty = "შეტყობინებები ჯერ არ არის",
        WorkChatPlaceholder = "შეტყობინება…",
        WorkChatSend = "გაგზავნა",
        WorkChatDeliveredLan = "მიწოდებულია ქსელით",
        WorkChatPendingCloud = "ელოდება ინტერნეტს",
        WorkChatChannelGeneral = "საერთო",
        WorkChatChannelLocation = "ობიექტი",
        WorkChatOfflineBanner = "ინტერნეტი არ არის — შეტყობინებები მიდის ობიექტის Wi-Fi-ით და მოგვიანებით სინქრონიზდება",
    };

    /// <summary>
    /// Only the two exact, case-sensitive "ok_" codes get a healthy kind; null, unknown codes and
    /// every failure code (for example "wifi_isolated") fall to Warning.
    /// </summary>
    public static PointNetworkBadgeKind BadgeKindOf(string? reason) => reason switch
    {
        "ok_cloud_and_lan" => PointNetworkBadgeKind.CloudAndLan,
        "ok_lan_only" => PointNetworkBadgeKind.LanOnly,
        _ => PointNetworkBadgeKind.Warning,
    };

    /// <summary>
    /// Builds on BadgeKindOf, so any Warning reason shows BadgeNoPeers. For example,
    /// "disabled_by_owner" is labelled "No peers" even though peers may exist.
    /// </summary>
    public string BadgeLabel(string? reason) => BadgeKindOf(reason) switch
    {
        PointNetworkBadgeKind.CloudAndLan => BadgeCloudAndLan,
        PointNetworkBadgeKind.LanOnly => BadgeLanOnly,
        _ => BadgeNoPeers,
    };

    /// <summary>
    /// Reason codes match exactly and case-sensitively, unlike the title methods below, which
    /// lower-case their input. Null or any unlisted code, such as a casing variant like
    /// "OK_LAN_ONLY", shows ReasonSearching.
    /// </summary>
    public string ReasonHint(string? reason) => reason switch
    {
        "ok_cloud_and_lan" => ReasonCloudAndLan,
        "ok_lan_only" => ReasonLanOnly,
        "solo_device" => ReasonSoloDevice,
        "not_on_wifi" => ReasonNotOnWifi,
        "permission_denied" => ReasonPermissionDenied,
        "disabled_by_owner" => ReasonDisabledByOwner,
        "no_grant_or_expired" => ReasonNoGrant,
        "wifi_isolated" => ReasonWifiIsolated,
        _ => ReasonSearching,
    };

    /// <summary>
    /// Any LanRole value other than the three named here, and any value outside the enum, is shown
    /// as RoleStopped.
    /// </summary>
    public string RoleTitle(LanRole role) => role switch
    {
        LanRole.Leader => RoleLeader,
        LanRole.Follower => RoleFollower,
        LanRole.Searching => RoleSearching,
        _ => RoleStopped,
    };

    /// <summary>
    /// String overload of RoleTitle for role names that arrive as text. Input is lower-cased first,
    /// so "Leader" and "LEADER" both match. Null makes the switch value null, which falls through
    /// to RoleStopped.
    /// </summary>
    public string RoleTitle(string? wire) => wire?.ToLowerInvariant() switch
    {
        "leader" => RoleLeader,
        "follower" => RoleFollower,
        "searching" => RoleSearching,
        _ => RoleStopped,
    };

    /// <summary>
    /// "waiter" and "work" share one label; null or unrecognised surface names show the generic
    /// SurfaceOther.
    /// </summary>
    public string SurfaceTitle(string? surface) => surface?.ToLowerInvariant() switch
    {
        "waiter" or "work" => SurfaceWaiter,
        "pos" => SurfacePos,
        "kds" => SurfaceKds,
        "bridge" => SurfaceBridge,
        _ => SurfaceOther,
    };

    /// <summary>
    /// Case-insensitive through ToLowerInvariant. Note the difference between "none", which means a
    /// known offline state, and null or anything unlisted, which shows TransportUnknown.
    /// </summary>
    public string TransportTitle(string? wire) => wire?.ToLowerInvariant() switch
    {
        "wifi" => TransportWifi,
        "ethernet" => TransportEthernet,
        "cellular" => TransportCellular,
        "none" => TransportNone,
        _ => TransportUnknown,
    };

    /// <summary>
    /// Both arguments are millisecond timestamps on the same clock. Returns the last-exchange
    /// wording directly when there is no timestamp, otherwise a relative age in whole seconds,
    /// minutes or hours.
    /// </summary>
    public string FormatAgo(long tsMs, long nowMs)
    {
        // Zero or negative means no exchange has happened, so this returns the "never" text rather
        // than an age.
        if (tsMs <= 0) return LastExchangeNever;
        // Converts the gap to whole seconds with integer division, then clamps at zero so a
        // timestamp ahead of nowMs reads as "just now" instead of a negative age. Example: ts
        // 1000, now 131000 gives 130 s.
        var delta = Math.Max(0L, (nowMs - tsMs) / 1000L);
        // Gaps under five seconds, including every clamped future timestamp, collapse to one
        // phrase so the label does not flicker every second.
        if (delta < 5) return AgoJustNow;
        // Seconds are shown as-is for 5 to 59, e.g. 42 becomes "42 s ago".
        if (delta < 60) return AgoSec.Replace("{n}", delta.ToString());
        // Minutes truncate: 130 s gives 130 / 60 = 2, so "2 min ago"; 3599 s still gives 59.
        if (delta < 3600) return AgoMin.Replace("{n}", (delta / 60L).ToString());
        // No day unit exists, so a gap of 90000 s shows as "25 h ago".
        return AgoHours.Replace("{n}", (delta / 3600L).ToString());
    }

    /// <summary>
    /// Only the two "ok_" codes insert the peer count, e.g. ("ok_lan_only", 3) gives "Wi-Fi only ·
    /// peers: 3". Other codes, including "solo_device" and null, fall to the default arm. There,
    /// zero peers means SettingsHintNoPeers, while any non-zero count, negative included, shows
    /// SettingsHintDefault.
    /// </summary>
    public string SettingsHint(string? reason, int peerCount) => reason switch
    {
        "ok_cloud_and_lan" => SettingsHintCloudAndLan.Replace("{n}", peerCount.ToString()),
        "ok_lan_only" => SettingsHintLanOnly.Replace("{n}", peerCount.ToString()),
        "wifi_isolated" => SettingsHintIsolated,
        "disabled_by_owner" => SettingsHintDisabled,
        _ => peerCount != 0 ? SettingsHintDefault : SettingsHintNoPeers,
    };

    /// <summary>Pick the locale set for a locale code.</summary>
    public static PointNetworkStrings ForLocale(string? locale)
    {
        // Null becomes an empty string and surrounding spaces are removed before lower-casing, so
        // " RU-ru " is handled the same as "ru".
        var l = (locale ?? "").Trim().ToLowerInvariant();
        // A prefix test, so region-tagged codes like "ru-RU" or "ru_UA" select Russian; the
        // comparison is ordinal because the text is already lower-cased.
        if (l.StartsWith("ru", StringComparison.Ordinal)) return Ru;
        if (l.StartsWith("ka", StringComparison.Ordinal)) return Ka;
        // Empty, null and any unsupported locale all fall back to English.
        return En;
    }

    /// <summary>
    /// Every default below is the English text and is also the value any locale instance keeps when
    /// its initializer omits the property.
    /// </summary>
    public string Title { get; init; } = "Point network";
    public string Back { get; init; } = "Back";
    /// <summary>
    /// "{n}" is replaced by SettingsHint with the peer count; keep the token spelled exactly.
    /// </summary>
    public string SettingsHintCloudAndLan { get; init; } = "Cloud + Wi-Fi · peers: {n}";
    public string SettingsHintLanOnly { get; init; } = "Wi-Fi only · peers: {n}";
    public string SettingsHintNoPeers { get; init; } = "No peers nearby";
    public string SettingsHintIsolated { get; init; } = "Wi-Fi blocks devices from seeing each other";
    public string SettingsHintDisabled { get; init; } = "Turned off by venue owner";
    public string SettingsHintDefault { get; init; } = "Direct Wi-Fi exchange with colleagues";

    /// <summary>
    /// Selected through BadgeLabel from the badge kind, not directly from the reason code.
    /// </summary>
    public string BadgeCloudAndLan { get; init; } = "Cloud + LAN";
    public string BadgeLanOnly { get; init; } = "LAN only";
    public string BadgeNoPeers { get; init; } = "No peers";

    /// <summary>
    /// Each Reason* property is returned by ReasonHint for one exact reason code; ReasonSearching
    /// is the fallback for all others.
    /// </summary>
    public string ReasonCloudAndLan { get; init; } = "Cloud and venue Wi-Fi exchange are active";
    public string ReasonLanOnly { get; init; } = "Working over venue Wi-Fi without internet — updates will sync to cloud once online";
    public string ReasonSoloDevice { get; init; } = "No other venue devices nearby right now";
    public string ReasonNotOnWifi { get; init; } = "Connect to the venue Wi-Fi to exchange directly with colleagues";
    public string ReasonPermissionDenied { get; init; } = "Allow Local Network access in device settings";
    public string ReasonDisabledByOwner { get; init; } = "Venue Wi-Fi exchange is turned off by the owner";
    public string ReasonNoGrant { get; init; } = "No active venue grant — sign in with internet once";
    public string ReasonSearching { get; init; } = "Looking for nearby venue devices on Wi-Fi…";
    public string ReasonWifiIsolated { get; init; } = "Wi-Fi isolates devices from each other — disable AP/Client Isolation on the router or install a wired Garvora Bridge";

    public string SectionStatus { get; init; } = "Status";
    public string RoleLabel { get; init; } = "This device";
    public string RoleLeader { get; init; } = "Leader";
    public string RoleFollower { get; init; } = "Follower";
    public string RoleSearching { get; init; } = "Searching";
    public string RoleStopped { get; init; } = "Stopped";
    public string LeaderLabel { get; init; } = "Leader";
    /// <summary>
    /// "{id}" here and in the bridge strings is never substituted by this type; the caller must
    /// replace it.
    /// </summary>
    public string LeaderThisDevice { get; init; } = "This device ({id})";
    public string LeaderNone { get; init; } = "Not elected yet";
    public string BridgeLabel { get; init; } = "Bridge";
    public string BridgeConnected { get; init; } = "Connected ({id})";
    public string BridgeVia { get; init; } = "Via bridge ({id})";
    public string BridgeNone { get; init; } = "Not connected (devices coordinate directly)";
    public string LastExchangeLabel { get; init; } = "Last exchange";
    public string LastExchangeNever { get; init; } = "No exchange yet";
    public string TransportLabel { get; init; } = "Network";
    public string TransportWifi { get; init; } = "Wi-Fi";
    public string TransportEthernet { get; init; } = "Ethernet";
    public string TransportCellular { get; init; } = "Mobile data";
    public string TransportNone { get; init; } = "Offline";
    public string TransportUnknown { get; init; } = "Unknown";
    public string CloudLabel { get; init; } = "Cloud";
    public string CloudOnline { get; init; } = "Online";
    public string CloudOffline { get; init; } = "Offline";
    public string PiiLabel { get; init; } = "Guest details";
    public string PiiAllowed { get; init; } = "Allowed";
    public string GuestPiiHidden { get; init; } = "Guest details are hidden";
    public string QueueLabel { get; init; } = "Pending venue updates";
    /// <summary>
    /// This "{n}" is not filled in by any method here, unlike the settings and age strings, so the
    /// caller supplies the peer count.
    /// </summary>
    public string PeersTitle { get; init; } = "Peers ({n})";
    public string NoPeersHint { get; init; } = "No connected devices yet. Everything connects automatically on the same venue Wi-Fi — no setup needed.";
    public string SurfaceWaiter { get; init; } = "Waiter";
    public string SurfacePos { get; init; } = "POS";
    public string SurfaceKds { get; init; } = "Kitchen";
    public string SurfaceBridge { get; init; } = "Bridge";
    public string SurfaceOther { get; init; } = "Device";
    /// <summary>
    /// The four Ago* strings are used only by FormatAgo; the three numeric ones need the "{n}"
    /// token for the number to appear.
    /// </summary>
    public string AgoJustNow { get; init; } = "just now";
    public string AgoSec { get; init; } = "{n} s ago";
    public string AgoMin { get; init; } = "{n} min ago";
    public string AgoHours { get; init; } = "{n} h ago";
    public string BreakOn { get; init; } = "On break";
    /// <summary>
    /// "{name}" in this and the next two strings is left for the caller to replace; no method in
    /// this type touches it.
    /// </summary>
    public string BreakCoveredBy { get; init; } = "Covered by {name}";
    public string PresenceAtTable { get; init; } = "At table: {name}";
    public string ClaimBy { get; init; } = "Claimed by {name}…";
    public string WorkChatTitle { get; init; } = "Team chat";
    public string WorkChatEmpty { get; init; } = "No messages yet";
    public string WorkChatPlaceholder { get; init; } = "Message…";
    public string WorkChatSend { get; init; } = "Send";
    public string WorkChatDeliveredLan { get; init; } = "delivered over network";
    public string WorkChatPendingCloud { get; init; } = "waiting for internet";
    public string WorkChatChannelGeneral { get; init; } = "General";
    public string WorkChatChannelLocation { get; init; } = "Venue";
    /// <summary>
    /// Last of the init-only properties; adding a new string means adding a property with its
    /// English default here and, where translated, an entry in the Ru and Ka initializers.
    /// </summary>
    public string WorkChatOfflineBanner { get; init; } = "Offline — messages go over venue Wi-Fi and sync to cloud later";
}
