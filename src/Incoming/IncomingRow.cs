namespace WeldeFen.Incoming;

/// <summary>
/// Одна строка вкладки «Входящие»: заказ, канал, время поступления, срок ожидания
/// и доступные действия.
/// </summary>
public sealed record IncomingRow(
    Garvora.Core.Models.OrderSummary Order,
    string Channel,
    long? PlacedAtMs,
    long? WaitsUntilMs,
    bool CanAccept,
    bool CanReject)
{
    public string OrderId => Order.OrderId;

    /// <summary>Заказ пришёл через агрегатор.</summary>
    public bool Aggregator => Channel == "aggregator";
}

/// <summary>Режимы звука входящих заказов: разбор и запись слова.</summary>
public static class IncomingSoundModes
{
    /// <summary>Разбор слова режима; неизвестное слово — <see cref="IncomingSoundMode.Once"/>.</summary>
    public static IncomingSoundMode Parse(string? s)
        => s?.Trim().ToLowerInvariant() switch
        {
            "repeat" => IncomingSoundMode.Repeat,
            "off" => IncomingSoundMode.Off,
            _ => IncomingSoundMode.Once,
        };

    /// <summary>
    /// Every value other than Repeat and Off, Once included, is written as "once". Parse trims and
    /// lowercases, so " Repeat " reads back as Repeat; null, empty or unknown words give Once.
    /// </summary>
    public static string Wire(this IncomingSoundMode m) => m switch
    {
        IncomingSoundMode.Repeat => "repeat",
        IncomingSoundMode.Off => "off",
        _ => "once",
    };
}
