// Stand-in for Garvora.Mail.UI.Screens: the mail section's screens and entries, small plain WPF
// controls. Plain stand-in for the maker's mail: with no mail service there are no threads, so the
// screen shows its title and an empty list, and a tapped mail's target is not found in it.
using System.Windows;
using System.Windows.Controls;
using Garvora.Mail.UI.Core;
using Garvora.Mail.UI.Host;

namespace Garvora.Mail.UI.Screens;

public static class MailDeviceNotify
{
    /// <summary>Whether this device notifies of mail by default: a shared till leaves it to the
    /// business app when that is installed; any other device notifies.</summary>
    public static bool Default(bool cassa, bool businessInstalled) => !(cassa && businessInstalled);
}

public static class MailEntry
{
    /// <summary>The header's mail button.</summary>
    public static UIElement Create(MailSection section, Action open) => Opening(new Button
    {
        Content = "\uE715",
        FontFamily = new System.Windows.Media.FontFamily("Segoe MDL2 Assets"),
        ToolTip = MailStrings.Title,
    }, open);

    /// <summary>The "Mail" row of a side panel or settings.</summary>
    public static UIElement Row(MailSection section, Action open) =>
        Opening(new Button { Content = MailStrings.Title, HorizontalAlignment = HorizontalAlignment.Left }, open);

    private static Button Opening(Button button, Action open)
    {
        button.Padding = new Thickness(12, 6, 12, 6);
        button.Click += (_, _) => open();
        return button;
    }
}

public sealed class MailScreen : UserControl
{
    private readonly TextBlock _status = new() { Margin = new Thickness(16, 0, 16, 8), TextWrapping = TextWrapping.Wrap };

    internal MailScreen(Action back, Action openSettings, MailPushTarget? target)
    {
        var bar = new DockPanel { Margin = new Thickness(8) };
        var backButton = new Button { Content = "←", Padding = new Thickness(12, 4, 12, 4) };
        backButton.Click += (_, _) => back();
        var settings = new Button { Content = MailStrings.Settings, Padding = new Thickness(12, 4, 12, 4) };
        settings.Click += (_, _) => openSettings();
        DockPanel.SetDock(backButton, Dock.Left);
        DockPanel.SetDock(settings, Dock.Right);
        bar.Children.Add(backButton);
        bar.Children.Add(settings);
        bar.Children.Add(new TextBlock { Text = MailStrings.Title, FontSize = 20, Margin = new Thickness(12, 0, 12, 0), VerticalAlignment = VerticalAlignment.Center });
        var body = new StackPanel();
        body.Children.Add(bar);
        body.Children.Add(_status);
        body.Children.Add(new TextBlock { Text = MailStrings.Empty, Margin = new Thickness(16), Opacity = 0.7 });
        Content = body;
        if (target is not null) Show(target);
    }

    /// <summary>Back inside the section closes what is open in it: a thread never is.</summary>
    public bool HandleBack() => false;

    internal void Show(MailPushTarget target) => _status.Text = MailStrings.NotHere;
}

public sealed class MailSettingsView : UserControl
{
    public MailSettingsView(MailSection section, Action back)
    {
        var panel = new StackPanel { Margin = new Thickness(16), MaxWidth = 560, HorizontalAlignment = HorizontalAlignment.Left };
        panel.Children.Add(new TextBlock { Text = MailStrings.Settings, FontSize = 20, Margin = new Thickness(0, 0, 0, 12) });
        var notify = new CheckBox { Content = MailStrings.NotifyThisDevice, IsChecked = section.NotifyThisDevice };
        notify.Click += (_, _) => section.NotifyThisDevice = notify.IsChecked == true;
        panel.Children.Add(notify);
        // Windows would drop the toasts anyway: said under the switch.
        if (section.SystemNotificationsOff)
            panel.Children.Add(new TextBlock { Text = MailStrings.SystemOff, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0), Opacity = 0.7 });
        var done = new Button { Content = MailStrings.Done, Padding = new Thickness(12, 4, 12, 4), Margin = new Thickness(0, 16, 0, 0), HorizontalAlignment = HorizontalAlignment.Left };
        done.Click += (_, _) => back();
        panel.Children.Add(done);
        Content = panel;
    }
}
