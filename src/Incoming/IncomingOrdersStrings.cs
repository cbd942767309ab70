/*
 * Holds every user-facing text of the incoming online orders feature as init-only string
 * properties whose initializers are the English texts. En is built with no overrides, while Ru and
 * Ka override properties through object initializers. ForLocale trims and lowercases the code,
 * then compares only its first two characters: "ru-RU" gives Ru, " KA " gives Ka, and null, "",
 * "r" or "en-US" give En. The placeholders {time}, {name} and {n} are kept verbatim in every
 * language, so a caller replaces the same token whichever instance it gets. Being a record, a
 * caller can also derive a variant with a `with` expression.
 */
namespace WeldeFen.Incoming;

/// <summary>
/// Строки фичи «Поступающие заказы» на английском (по умолчанию), русском и грузинском.
/// </summary>
public sealed record IncomingOrdersStrings
{
    /// <summary>
    /// Created with no initializer, so every property keeps its English default. This is the
    /// instance ForLocale falls back to.
    /// </summary>
    public static readonly IncomingOrdersStrings En = new();

    /// <summary>
    /// Each static instance is built once and shared by every ForLocale call. Init-only properties
    /// cannot be reassigned afterwards, so sharing cannot leak changes between callers. A property
    /// left out of this initializer would silently show its English default.
    /// </summary>
    public static readonly IncomingOrdersStrings Ru = new()
    {
        BlockTitle = "Новые онлайн-заказы",
        Accept = "Принять",
        Reject = "Отклонить",
        WaitingTableWaiter = "Ждёт официанта стола · {time}",
        WaitingFor = "ждёт {time}",
        ChannelTable = "Стол",
        ChannelPickup = "Самовывоз",
        ChannelDelivery = "Доставка",
        ChannelSite = "Сайт",
        ChannelKiosk = "Киоск",
        ChannelPhone = "Телефон",
        ChannelAggregator = "Площадка",
        ChannelOther = "Онлайн",
        AcceptedByOther = "Уже принял(а) {name}",
        AcceptedByOtherNoName = "Уже принят",
        AcceptingTitle = "Принимаю заказы",
        AcceptingOnHint = "Вам звонят о каждом новом онлайн-заказе",
        AcceptingOffHint = "Включите, чтобы получать новые онлайн-заказы",
        AcceptingFailed = "Не удалось переключить — проверьте связь",
        OffOnBreak = "Выключено: вы на перерыве",
        OffNoPulse = "Выключено: не было связи 20 минут",
        OffDayEnd = "Выключено в полночь",
        OffSignedOut = "Выключено: выход из учётной записи",
        OffOtherDevice = "Включено на другом устройстве",
        OffNotAssigned = "Вас нет в списке принимающих заказы",
        OffWaiterAppOff = "Приём в приложении на этой точке выключен",
        ChannelName = "Новые онлайн-заказы",
        ChannelDesc = "Заказы гостей, которые ждут вашего приёма",
        NotifTitle = "Новый онлайн-заказ · #{n}",
        NotifBody = "Откройте, чтобы принять",
        SoundTitle = "Звук новых онлайн-заказов",
        SoundHint = "Звучит, пока приложение открыто и вы принимаете заказы",
        SoundOnce = "Один раз",
        SoundRepeat = "Пока не откроют",
        SoundOff = "Выкл.",
    };

    /// <summary>
    /// Mirrors Ru property for property. The {time}, {name} and {n} tokens must stay untranslated
    /// here, or substitution would miss them.
    /// </summary>
    public static readonly IncomingOrdersStrings Ka = new()
    {
        BlockTitle = "ახალი ონლაინ შეკვეთები",
        Accept = "მიღება",
        Reject = "უარყოფა",
        WaitingTableWaiter = "ელოდება მაგიდის მიმტანს · {time}",
        WaitingFor = "ელოდება {time}",
        ChannelTable = "მაგიდა",
        ChannelPickup = "თვითგატანა",
        ChannelDelivery = "მიტანა",
        ChannelSite = "ვებსაიტი",
        ChannelKiosk = "კიოსკი",
        ChannelPhone = "ტელეფონი",
        ChannelAggregator = "მიტანის პლატფორმა",
        ChannelOther = "ონლაინ",
        AcceptedByOther = "უკვე მიიღო: {name}",
        AcceptedByOtherNoName = "უკვე მიღებულია",
        AcceptingTitle = "ვიღებ შეკვეთებს",
        AcceptingOnHint = "ყოველ ახალ ონლაინ შეკვეთაზე შეტყობინებას მიიღებთ",
        AcceptingOffHint = "ჩართეთ, რომ მიიღოთ ახალი ონლაინ შეკვეთები",
        AcceptingFailed = "ვერ გადაირთო — შეამოწმეთ კავშირი",
        OffOnBreak = "გამორთულია: შესვენებაზე ხართ",
        OffNoPulse = "გამორთულია: 20 წუთი კავშირი არ იყო",
        OffDayEnd = "გამორთულია შუაღამისას",
        OffSignedOut = "გამორთულია: ანგარიშიდან გასვლა",
        OffOtherDevice = "ჩართულია სხვა მოწყობილობაზე",
        OffNotAssigned = "შეკვეთების მიმღებთა სიაში არ ხართ",
        OffWaiterAppOff = "ამ წერტილში აპით მიღება გამორთულია",
        ChannelName = "ახალი ონლაინ შეკვეთები",
        ChannelDesc = "სტუმრების შეკვეთები, რომლებიც თქვენს მიღებას ელოდება",
        NotifTitle = "ახალი ონლაინ შეკვეთა · #{n}",
        NotifBody = "გახსენით მისაღებად",
        SoundTitle = "ახალი ონლაინ შეკვეთების ხმა",
        SoundHint = "ჟღერს, სანამ აპი ღიაა და შეკვეთებს იღებთ",
        SoundOnce = "ერთხელ",
        SoundRepeat = "გახსნამდე",
        SoundOff = "გამორთ.",
    };

    /// <summary>Неизвестные коды — английский запас.</summary>
    public static IncomingOrdersStrings ForLocale(string? locale)
        => (locale ?? "").Trim().ToLowerInvariant() switch
        {
            { Length: >= 2 } l when l[..2] == "ru" => Ru,
            { Length: >= 2 } l when l[..2] == "ka" => Ka,
            _ => En,
        };

    /// <summary>
    /// These initializers double as the En texts and as the fallback for any property that Ru or Ka
    /// does not set. A new property therefore needs a matching entry in both initializers to be
    /// translated.
    /// </summary>
    public string BlockTitle { get; init; } = "New online orders";
    public string Accept { get; init; } = "Accept";
    public string Reject { get; init; } = "Reject";
    /// <summary>Таймер ожидания: {time} — прошедшее время.</summary>
    public string WaitingTableWaiter { get; init; } = "Waiting for the table's waiter · {time}";
    /// <summary>
    /// The {time} token is the same one used by WaitingTableWaiter.
    /// </summary>
    public string WaitingFor { get; init; } = "waiting {time}";

    /// <summary>
    /// There are eight order source labels. Adding a source means adding a property here and an
    /// entry in Ru and Ka.
    /// </summary>
    public string ChannelTable { get; init; } = "Table";
    public string ChannelPickup { get; init; } = "Pickup";
    public string ChannelDelivery { get; init; } = "Delivery";
    public string ChannelSite { get; init; } = "Website";
    public string ChannelKiosk { get; init; } = "Kiosk";
    public string ChannelPhone { get; init; } = "Phone";
    public string ChannelAggregator { get; init; } = "Delivery platform";
    public string ChannelOther { get; init; } = "Online";

    /// <summary>{name} = имя принявшего; пустое имя — просто «принят».</summary>
    public string AcceptedByOther { get; init; } = "Already accepted by {name}";
    /// <summary>
    /// Carries no {name} token, so it needs no substitution.
    /// </summary>
    public string AcceptedByOtherNoName { get; init; } = "Already accepted";

    public string AcceptingTitle { get; init; } = "Accepting orders";
    public string AcceptingOnHint { get; init; } = "You get a call about every new online order";
    public string AcceptingOffHint { get; init; } = "Turn on to get new online orders";
    public string AcceptingFailed { get; init; } = "Couldn't switch — check the connection";

    // Причины выключения приёма.
    public string OffOnBreak { get; init; } = "Turned off: you're on a break";
    /// <summary>
    /// The 20 minutes is literal text in all three languages and is not computed from any value
    /// here. If that timeout changes, this wording must be edited in each locale.
    /// </summary>
    public string OffNoPulse { get; init; } = "Turned off: no connection for 20 minutes";
    public string OffDayEnd { get; init; } = "Turned off at midnight";
    public string OffSignedOut { get; init; } = "Turned off: signed out";
    public string OffOtherDevice { get; init; } = "Turned on on another device";
    public string OffNotAssigned { get; init; } = "You're not on the list of those who accept orders";
    public string OffWaiterAppOff { get; init; } = "Accepting in the app is off at this location";

    public string ChannelName { get; init; } = "New online orders";
    public string ChannelDesc { get; init; } = "Guest orders waiting for you to accept";
    /// <summary>
    /// The {n} token is replaced with the order number. The text is written the same way in every
    /// locale, so substitution cannot depend on the language.
    /// </summary>
    public string NotifTitle { get; init; } = "New online order · #{n}";
    public string NotifBody { get; init; } = "Open to accept";

    /// <summary>
    /// The three option labels below have the same names as the three IncomingSoundMode members:
    /// Once, Repeat and Off.
    /// </summary>
    public string SoundTitle { get; init; } = "Sound for new online orders";
    public string SoundHint { get; init; } = "Plays while the app is open and you're accepting orders";
    public string SoundOnce { get; init; } = "Once";
    public string SoundRepeat { get; init; } = "Until opened";
    public string SoundOff { get; init; } = "Off";
}
