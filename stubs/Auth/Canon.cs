// Stand-in for Garvora.Auth.Canon: the payment flow's pure parts: cash tender and change, the
// cash shift a payment goes to, and the progress of a payment up to the canon's confirmation
// (the order's paid state as the point's list shows it). Working replacement.
using System.Globalization;

namespace Garvora.Auth.Canon;

/// <summary>Whether the point's list shows the payment.</summary>
public enum CanonOutcome { Confirmed, Unconfirmed }

/// <summary>An open cash shift: who runs the till.</summary>
public sealed record CashShift(string Id, string CashierLabel, string? CashierSub);

public static class ShiftAttribution
{
    /// <summary>My own open shift, else the only one; null when there is a choice to make.</summary>
    public static string? InitialSelection(IReadOnlyList<CashShift> shifts, string? sub) =>
        shifts.FirstOrDefault(s => sub is not null && s.CashierSub == sub)?.Id ?? (shifts.Count == 1 ? shifts[0].Id : null);
}

public static class CashTender
{
    public sealed record Result(double Received, double Change, bool Enough);

    /// <summary>An amount typed with a dot or a comma; null when it is not a non-negative number.</summary>
    public static double? Parse(string? text) =>
        double.TryParse((text ?? "").Trim().Replace(" ", "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
        && v >= 0 ? Math.Round(v, 2) : null;

    public static string PlainAmount(double due) => due.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>The exact amount, then the next whole amounts a guest hands over.</summary>
    public static IReadOnlyList<double> QuickOptions(double due) =>
        new[] { 1, 5, 10, 50, 100 }.Select(step => Math.Ceiling(due / step) * step).Where(v => v > due)
            .Prepend(due).Distinct().Take(4).ToList();

    /// <summary>What was received (the exact due when nothing is typed) and the change.</summary>
    public static Result Resolve(string? text, double total)
    {
        var received = string.IsNullOrWhiteSpace(text) ? total : Parse(text) ?? 0;
        return new Result(received, Math.Max(0, Math.Round(received - total, 2)), received + 0.005 >= total);
    }
}

/// <summary>Where a payment stands: sending, failed, done; the canon's word comes as a stage.</summary>
public abstract record PaymentProgress
{
    public sealed record Sending : PaymentProgress;

    public sealed record Failed(string Error) : PaymentProgress;

    /// <summary>Paid; Canon stays null until the point's list is read back.</summary>
    public sealed record Done(double Total, string Method, double Tip, bool? ReceiptRecorded, bool? FiscalOk, string? FiscalText,
        CanonOutcome? Canon) : PaymentProgress;

    /// <summary>The point's list was read back after paying.</summary>
    public sealed record Confirmation(CanonOutcome Outcome) : PaymentProgress;

    /// <summary>The next state: a confirmation completes a done payment; any other stage replaces the state.</summary>
    public static PaymentProgress Reduce(PaymentProgress? progress, PaymentProgress stage) => (progress, stage) switch
    {
        (Done d, Confirmation c) => d with { Canon = c.Outcome },
        (not null, Confirmation) => progress,
        _ => stage,
    };
}
