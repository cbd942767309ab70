using System;
using System.Windows;
using System.Windows.Input;
using Garvora.Mail.UI.Core;
using Garvora.Mail.UI.Host;
using Garvora.Mail.UI.Screens;
using Garvora.Platform;
using WeldeFen.Session;
using Garvora.UI.Controls;
using Microsoft.Win32;

namespace WeldeFen.Screens;

/// <summary>
/// Почта сотрудника в правах его компании: один раздел почты на сеанс, вход в раздел из меню
/// режимов и боковой панели, окно почты и её настройки.
/// </summary>
public static class WorkMail
{
    /// <summary>Один сеанс — один раздел почты, пока сеанс жив.</summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<WorkSession, MailSection> Sections = new();

    /// <summary>Раздел почты сеанса; создаётся при первом обращении.</summary>
    public static MailSection For(WorkWindow window, WorkSession session)
    {
        // The table holds the session weakly, so each session gets one section and the entry goes
        // away when the session is collected.
        return Sections.GetValue(session, s => Create(window, s));
    }

    /// <summary>Раздел, только если он уже создан для этого сеанса.</summary>
    public static MailSection? Existing(WorkSession session)
    {
        // A null session yields null here instead of reaching TryGetValue, which throws on a null
        // key.
        return session is not null && Sections.TryGetValue(session, out MailSection section) ? section : null;
    }

    private static MailSection Create(WorkWindow window, WorkSession session)
    {
        MailSection section = new(new MailSectionConfig
        {
            Sessions = session.Auth.Sessions,
            Layout = window.Layout,
            Secrets = DpapiSecretStore.For(window.Layout, "work-mail"),
            App = "work",
            WebUrl = (box, msg, part) => MailWebLink.Url(session.Auth.Sessions.Brand.AdminWebBase, session.Locale, box, msg, part),
            NotifyThisDeviceDefault = MailDeviceNotify.Default(
                cassa: true,
                businessInstalled: BusinessInstalled()),
            SystemNotificationsOff = () => window.SystemNotificationsOff,
            Log = window.Log,
        }, window.Dispatcher);
        // Start runs before the section is returned, so every caller of For gets a started
        // section.
        section.Start(window);
        return section;
    }

    /// <summary>Раздел почты в меню режимов; <c>null</c>, если ящика нет.</summary>
    public static UIElement? Entry(WorkWindow window, WorkSession session)
    {
        MailSection section = For(window, session);
        // The section is created even when this returns null. HasMailboxes is read only at the
        // moment of the call.
        return section.HasMailboxes ? MailEntry.Create(section, () => Open(window, session)) : null;
    }

    /// <summary>Строка «Почта» для боковой панели.</summary>
    public static UIElement? Row(WorkWindow window, WorkSession session)
    {
        return MailEntry.Row(For(window, session), () => Open(window, session));
    }

    /// <summary>Перерисовывает экран, когда у раздела появляются или пропадают ящики, пока экран загружен.</summary>
    public static void HeaderWatch(FrameworkElement screen, WorkWindow window, WorkSession session, System.Action rerender)
    {
        MailSection section = For(window, session);
        // This is a snapshot. Only a flip of HasMailboxes triggers rerender, and other summary
        // changes are ignored.
        bool had = section.HasMailboxes;
        void Changed()
        {
            if (section.HasMailboxes == had)
            {
                return;
            }
            had = section.HasMailboxes;
            rerender();
        }

        screen.Loaded += (_, _) =>
        {
            // Removing the handler first keeps repeated Loaded events from attaching it twice.
            section.SummaryChanged -= Changed;
            section.SummaryChanged += Changed;
            // This catches a change that happened while the screen was unloaded.
            Changed();
        };
        screen.Unloaded += (_, _) => section.SummaryChanged -= Changed;
    }

    /// <summary>Открывает окно почты; если оно уже открыто — переходит к цели, если она задана.</summary>
    public static void Open(WorkWindow window, WorkSession session, MailPushTarget? target = null)
    {
        MailSection section = For(window, session);
        // Only the mail screen itself counts. With the settings screen on top, a new mail screen
        // is pushed.
        if (window.Content is ScreenScaffold { Content: MailScreen })
        {
            // Уже открыта — второе нажатие не открывает вторую, а переходит к цели.
            if (target is not null)
            {
                // Navigation runs without being awaited.
                _ = section.OpenAsync(target);
            }
            return;
        }
        ScreenScaffold scaffold = new() { ShowHeader = false };
        MailScreen screen = section.CreateScreen(() => window.Pop(), () => OpenSettings(window, section), target);
        scaffold.Content = screen;
        scaffold.BackCommand = new MailBack(() =>
        {
            // Назад внутри раздела закрывает то, что открыто; из корня — снимает экран почты.
            if (!screen.HandleBack())
            {
                window.Pop();
            }
        });
        window.Push(scaffold, "mail");
    }

    private static void OpenSettings(WorkWindow window, MailSection section)
    {
        ScreenScaffold scaffold = new() { ShowHeader = false };
        scaffold.Content = new MailSettingsView(section, () => window.Pop());
        scaffold.BackCommand = new MailBack(() => window.Pop());
        window.Push(scaffold, "mail-settings");
    }

    public static void SignOut(WorkSession session)
    {
        MailSection? section = Existing(session);
        if (section is null)
        {
            return;
        }
        section.SignOut();
        section.Dispose();
    }

    /// <summary>
    /// Denied access or I/O errors while reading the registry count as "not installed".
    /// </summary>
    private static bool BusinessInstalled()
    {
        try
        {
            using RegistryKey? key = Registry.ClassesRoot.OpenSubKey("garvora-business");
            return key is not null;
        }
        catch (Exception exception) when (exception is System.Security.SecurityException
                                                     or UnauthorizedAccessException
                                                     or System.IO.IOException)
        {
            return false;
        }
    }

    /// <summary>Команда «Назад» окна для экранов почты.</summary>
    private sealed class MailBack(System.Action run) : ICommand
    {
        /// <summary>
        /// CanExecute is always true, so there is never a change to announce and the accessors do
        /// nothing.
        /// </summary>
        public event System.EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => run();
    }
}
