using Garvora.Sync;
using WeldeFen.Strings;

namespace WeldeFen.Session;

/// <summary>
/// Строки слоя синхронизации WORK под выбранный язык. База — SyncStrings.En;
/// если ключа в таблице нет или он вернул себя же, остаётся база.
/// </summary>
public static class WorkSyncStrings
{
    /// <summary>Строки под выбранный язык: каждое поле берётся из таблицы строк
    /// по своему ключу.</summary>
    public static SyncStrings For(string locale) => SyncStrings.For(locale, lang => SyncStrings.En with
    {
        PaymentUncertain = Get("SyncPaymentUncertain", lang, SyncStrings.En.PaymentUncertain),
        JournalWriteFailed = Get("SyncJournalWriteFailed", lang, SyncStrings.En.JournalWriteFailed),
        CheckingPayment = Get("SyncCheckingPayment", lang, SyncStrings.En.CheckingPayment),
        Failed = Get("SyncFailed", lang, SyncStrings.En.Failed),
        Acknowledge = Get("SyncAcknowledge", lang, SyncStrings.En.Acknowledge),
        Discard = Get("SyncDiscard", lang, SyncStrings.En.Discard),
        DiscardConfirm = Get("SyncDiscardConfirm", lang, SyncStrings.En.DiscardConfirm),
        Keep = Get("SyncKeep", lang, SyncStrings.En.Keep),
        EditPending = Get("SyncEditPending", lang, SyncStrings.En.EditPending),
        CopyFrom = Get("SyncCopyFrom", lang, SyncStrings.En.CopyFrom),
        LoadFailed = Get("SyncLoadFailed", lang, SyncStrings.En.LoadFailed),
    });

    /// <summary>Строка ключа: перевод выбранного языка или остаётся база.</summary>
    private static string Get(string key, string lang, string fallback)
    {
        // Lookup runs once per field for the language passed by SyncStrings.For, so every field
        // falls back on its own.
        var text = WorkStrings.Table.Get(key, lang);
        // A key that comes back as the key itself, or an empty text, counts as untranslated, so
        // the English base text stays instead of a raw key reaching the screen.
        return !string.IsNullOrEmpty(text) && text != key ? text : fallback;
    }
}
