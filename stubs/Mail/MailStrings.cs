// Stand-in for Garvora.Mail.UI's texts: the mail screens' string table, from the English catalog
// Strings.mail.en.json (see GarvoraStringTable).
using Garvora.UI.Localization;

namespace Garvora.Mail.UI;

internal static class MailStrings
{
    private static readonly GarvoraStringTable Table = new(typeof(MailStrings).Assembly, "Garvora.Mail.UI.Strings", "mail");

    public static string Title => Table.Get("MailTitle");
    public static string Empty => Table.Get("MailEmpty");
    public static string NotHere => Table.Get("MailNotHere");
    public static string Settings => Table.Get("MailSettings");
    public static string NotifyThisDevice => Table.Get("MailNotifyThisDevice");
    public static string SystemOff => Table.Get("MailSystemNotificationsOff");
    public static string Done => Table.Get("MailDone");
    public static string NewMail => Table.Get("MailNew");
}
