/*
 * Builds the sync UI strings for a locale by starting from SyncStrings.En and replacing eleven of
 * its texts with entries from the WorkStrings table. SyncStrings.For supplies the language to the
 * lambda, and any member not listed here keeps its English value.
 */
using Garvora.Sync;
using WeldeFen.Strings;

namespace WeldeFen.Session;

/// <summary>Όλα τα Work κείμενα sync στον κατάλογο.</summary>
public static class WorkSyncStrings
{
    public static SyncStrings For(string locale) =>
        SyncStrings.For(locale, lang => SyncStrings.En with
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
            LoadFailed = Get("SyncLoadFailed", lang, SyncStrings.En.LoadFailed)
        });

    private static string Get(string key, string lang, string fallback)
    {
        string v = WorkStrings.Table.Get(key, lang);
        // A lookup that returns empty or returns the key itself counts as missing, so the English
        // default is used instead of the raw key.
        return !string.IsNullOrEmpty(v) && v != key ? v : fallback;
    }
}
