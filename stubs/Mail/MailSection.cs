// Stand-in for Garvora.Mail.UI.Host: the maker's mail, hosted as a section of the app. Plain
// stand-in: the mail service is the maker's other product and is not here, so the section holds no
// mailbox and no unread mail (sign-out is never held back); its screens open and show that. The
// section keeps its one device choice (notify on this device) in its secret store.
using System.Windows;
using System.Windows.Threading;
using Garvora.Auth.Session;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.Mail.UI.Core;
using Garvora.Mail.UI.Screens;

namespace Garvora.Mail.UI.Host;

public sealed class MailSectionConfig
{
    public SessionManager Sessions { get; init; } = null!;
    public AppDataLayout Layout { get; init; } = null!;
    public ISecretStore Secrets { get; init; } = null!;
    public string App { get; init; } = "";
    /// <summary>The mail's web address for a mailbox, message and part.</summary>
    public Func<string?, string?, string?, string> WebUrl { get; init; } = null!;
    public bool NotifyThisDeviceDefault { get; init; }
    public Func<bool> SystemNotificationsOff { get; init; } = () => false;
    public ICoreLog Log { get; init; } = NullCoreLog.Instance;
}

public sealed class MailSection(MailSectionConfig config, Dispatcher dispatcher) : IDisposable
{
    private const string NotifyKey = "notify-this-device";
    private MailScreen? _screen;

    /// <summary>The mail service is not here: no mailbox is ever set up on this device.</summary>
    public bool HasMailboxes => false;

    /// <summary>The summary (mailboxes, unread) never changes without a mail service.</summary>
    public event Action? SummaryChanged { add { } remove { } }

    public void Start(Window owner) => config.Log.Info("mail", config.App + ": no mailboxes (the mail service is not here)");

    public MailScreen CreateScreen(Action back, Action openSettings, MailPushTarget? target) =>
        _screen = new MailScreen(back, openSettings, target);

    /// <summary>Shows the target on the open mail screen.</summary>
    public Task OpenAsync(MailPushTarget target) => dispatcher.InvokeAsync(() => _screen?.Show(target)).Task;

    /// <summary>The toast for a mail push: none while the app is in front or this device isn't to be notified.</summary>
    public MailToast? OnPush(MailPushEvent mail, bool foreground) => foreground || !NotifyThisDevice
        ? null
        : new(mail.From ?? MailStrings.NewMail, mail.Subject, MailPushModel.CollapseKey(mail), MailPushModel.LaunchData(mail));

    internal bool NotifyThisDevice
    {
        get => bool.TryParse(config.Secrets.Get(NotifyKey), out var on) ? on : config.NotifyThisDeviceDefault;
        set => config.Secrets.Set(NotifyKey, value.ToString());
    }

    internal bool SystemNotificationsOff => config.SystemNotificationsOff();

    /// <summary>Forgets what this device keeps for mail.</summary>
    public void SignOut()
    {
        config.Secrets.Delete(NotifyKey);
        config.Log.Info("mail", config.App + ": signed out of mail");
    }

    public void Dispose() => _screen = null;
}

public static class MailSignOut
{
    /// <summary>Unread mail would hold sign-out for a confirmation; there is none here.</summary>
    public static Task<bool> ConfirmAsync(Window owner, MailSection? existing, string signOut) => Task.FromResult(true);
}

public static class MailWebLink
{
    /// <summary>The admin web's mail page for a mailbox, message and part.</summary>
    public static string Url(string adminWebBase, string locale, string? box, string? msg, string? part) =>
        string.Join("/", new[] { adminWebBase.TrimEnd('/'), locale, "mail", box, msg, part }
            .TakeWhile(s => !string.IsNullOrEmpty(s)).Select((s, i) => i == 0 ? s : Uri.EscapeDataString(s!)));
}
