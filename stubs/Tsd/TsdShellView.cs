// Stand-in for Garvora.Tsd.UI.Shell: the warehouse shell's screen and its UI modules, a small plain
// WPF control. Plain stand-in for the maker's warehouse terminal: the screen shows its title, an
// exit, the empty task list and the last scan.
using System.Windows;
using System.Windows.Controls;
using Garvora.Tsd.Shell;
using Garvora.Tsd.Strings;

namespace Garvora.Tsd.UI.Shell;

public sealed record TsdShellViewOptions(Action OnExit);

public static class TsdUiModules
{
    /// <summary>The warehouse's operation modules are the maker's product: none is here to register.</summary>
    public static void RegisterAll(OperationRegistry registry) { }
}

public sealed class TsdShellView : UserControl
{
    public TsdShellView(TsdShellController shell, TsdShellViewOptions options)
    {
        var exit = new Button { Content = TsdShellStrings.Exit, Padding = new Thickness(12, 4, 12, 4) };
        exit.Click += (_, _) => options.OnExit();
        var bar = new DockPanel { Margin = new Thickness(8) };
        DockPanel.SetDock(exit, Dock.Right);
        bar.Children.Add(exit);
        bar.Children.Add(new TextBlock { Text = TsdShellStrings.ModeTitle, FontSize = 20, VerticalAlignment = VerticalAlignment.Center });
        var scan = new TextBlock { Margin = new Thickness(16, 0, 16, 8) };
        var body = new StackPanel();
        body.Children.Add(bar);
        if (shell.OfferedTask is { } task)
            body.Children.Add(new TextBlock { Text = TsdShellStrings.TaskNotHere(task), Margin = new Thickness(16, 0, 16, 8), TextWrapping = TextWrapping.Wrap });
        body.Children.Add(new TextBlock { Text = TsdShellStrings.NoTasks, Margin = new Thickness(16), Opacity = 0.7 });
        body.Children.Add(scan);
        void Show() => Dispatcher.BeginInvoke(() => scan.Text = shell.LastScan is { } code ? TsdShellStrings.Scanned(code) : "");
        Loaded += (_, _) => { shell.Changed += Show; Show(); };
        Unloaded += (_, _) => shell.Changed -= Show;
        Content = body;
    }
}
