/*
 * Shows three clickable mode cards (waiter, monitor and handheld terminal) in a column capped at
 * 520 wide, inside a branded picker scaffold. Each card reports its WorkMode through the onPick
 * callback.
 */
using Garvora.UI.Controls;
using WeldeFen.Strings;
using WeldeFen.Ui;
using System.Windows;
using System.Windows.Controls;
using Garvora.Tsd.Strings;

namespace WeldeFen.Screens;

/// <summary>Card-style choice between the waiter, monitor and handheld terminal shells.</summary>
public sealed class ModePickerScreen : UserControl
{
    public const string Brand = "Garvora";

    public ModePickerScreen(Action<WorkMode> onPick)
    {
        var column = new StackPanel { MaxWidth = 520 };
        // Only the waiter card is highlighted. Each card carries a test id naming its mode.
        var waiter = new ModeCard { Title = WorkStrings.ModeWaiter, Description = WorkStrings.ModeWaiterDesc, Highlighted = true }.TestId("mode-pick-waiter");
        waiter.Click += (_, _) => onPick(WorkMode.Waiter);
        var monitor = new ModeCard { Title = WorkStrings.ModeMonitor, Description = WorkStrings.ModeMonitorDesc }.TestId("mode-pick-monitor");
        monitor.Click += (_, _) => onPick(WorkMode.Monitor);
        var tsd = new ModeCard { Title = TsdShellStrings.ModeTitle, Description = TsdShellStrings.ModeDesc }.TestId("mode-pick-tsd");
        tsd.Click += (_, _) => onPick(WorkMode.Tsd);
        column.Children.Add(waiter);
        column.Children.Add(monitor);
        column.Children.Add(tsd);
        // The scaffold gets the brand constant, the picker title as subtitle, and the card column
        // as its content.
        Content = new ModePickerScaffold { Brand = Brand, Subtitle = WorkStrings.ModePickerTitle, Content = column };
    }
}
