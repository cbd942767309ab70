// Stand-in for Garvora.Sync's status model: the offline queue as the screens show it. Working
// replacement: counts, items and the banner come from the command journal.
using System.ComponentModel;

namespace Garvora.Sync;

public enum SyncBannerTone { Warning, Stuck }

/// <summary>
/// Journal: an ordinary command, retried on request. Writer: refused for want of write access,
/// which a retry can't mend. Tab: money on a guest's tab, never retried in bulk.
/// </summary>
public enum SyncQueueKind { Journal, Writer, Tab }

public sealed record SyncBanner(SyncBannerTone Tone, string Text);

public sealed record SyncQueueItem(CommandRecord Record, SyncQueueKind Kind);

/// <param name="Waiting">Commands not sent yet.</param>
/// <param name="Failed">Commands refused or set aside.</param>
public sealed record SyncQueueStatus(int Waiting, int Failed);

/// <summary>The sync texts; <see cref="For"/> builds a locale's set over <see cref="En"/>.</summary>
public sealed record SyncStrings
{
    public static SyncStrings En { get; } = new();

    public static SyncStrings For(string locale, Func<string, SyncStrings> build) =>
        build(string.IsNullOrWhiteSpace(locale) ? "en" : locale.Split('-', '_')[0].Trim().ToLowerInvariant());

    public string Waiting { get; init; } = "Waiting to sync";
    public string PaymentUncertain { get; init; } = "Payment not confirmed yet: check before charging again";
    public string JournalWriteFailed { get; init; } = "Could not save the change on this device";
    public string CheckingPayment { get; init; } = "Checking the payment…";
    public string Failed { get; init; } = "Some changes were not accepted";
    public string Acknowledge { get; init; } = "OK";
    public string Discard { get; init; } = "Discard";
    public string DiscardConfirm { get; init; } = "Discard this change?";
    public string Keep { get; init; } = "Keep";
    public string EditPending { get; init; } = "Edit";
    public string CopyFrom { get; init; } = "Copy";
    public string LoadFailed { get; init; } = "The offline queue could not be opened";
}

public sealed class SyncStatusModel : INotifyPropertyChanged, IDisposable
{
    private readonly SyncRuntime _sync;
    private readonly SyncStrings _strings;

    public SyncStatusModel(SyncRuntime sync, SyncStrings strings)
    {
        _sync = sync;
        _strings = strings;
        if (sync.Journal is { } journal)
        {
            journal.Changed += OnChanged;
            OnChanged();
        }
        else Banner = new SyncBanner(SyncBannerTone.Stuck, strings.LoadFailed);
    }

    public SyncBanner? Banner { get; private set; }

    public IReadOnlyList<SyncQueueItem> Items { get; private set; } = [];

    public SyncQueueStatus Status { get; private set; } = new(0, 0);

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Puts a refused or set-aside command back in the queue and asks for a pass.</summary>
    public async Task RetryAsync(SyncQueueItem item)
    {
        if (_sync.Journal is not { } journal) return;
        await journal.UpdateAsync(item.Record.OperationId, r => r.IsSettled && r.State is not (CommandState.Success or CommandState.Deduped)
            ? r with { State = CommandState.Pending, Error = null } : r).ConfigureAwait(false);
        journal.RequestPass();
    }

    public void Dispose()
    {
        if (_sync.Journal is { } journal) journal.Changed -= OnChanged;
    }

    private async void OnChanged()
    {
        var records = await _sync.Journal!.SnapshotAsync().ConfigureAwait(false);
        var open = records.Where(r => r.State is not (CommandState.Success or CommandState.Deduped)).ToList();
        Items = open.Select(r => new SyncQueueItem(r,
            r.Financial ? SyncQueueKind.Tab : r.Error == "writer_access_missing" ? SyncQueueKind.Writer : SyncQueueKind.Journal)).ToList();
        var waiting = open.Where(r => !r.IsSettled).ToList();
        Status = new SyncQueueStatus(waiting.Count, open.Count - waiting.Count);
        Banner = Status.Failed > 0 ? new SyncBanner(SyncBannerTone.Stuck, _strings.Failed)
            : waiting.Any(r => r.Financial && r.Attempts > 0) ? new SyncBanner(SyncBannerTone.Stuck, _strings.PaymentUncertain)
            : waiting.Any(r => r.Financial) ? new SyncBanner(SyncBannerTone.Warning, _strings.CheckingPayment)
            : waiting.Count > 0 ? new SyncBanner(SyncBannerTone.Warning, _strings.Waiting)
            : null;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }
}
