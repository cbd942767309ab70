using System;
using System.Windows;
using System.Windows.Controls;
using Garvora.Tsd.Strings;
using Garvora.UI.Controls;
using WeldeFen.Strings;

namespace WeldeFen.Screens;

/// <summary>Выбор режима работы на устройстве: официант / монитор / ТСД.
/// Декорации и компоновка — в <see cref="ModePickerScaffold"/>; здесь только состав карточек режимов.</summary>
public sealed class ModePickerScreen : UserControl
{
    /// <summary>
    /// The brand is a constant rather than a localized string, so it reads the same in every
    /// language.
    /// </summary>
    public const string Brand = "Garvora";                       // имя приложения — латиницей в любой локали

    public ModePickerScreen(Action<WorkMode> onPick)
    {
        var modes = new StackPanel { MaxWidth = 520 };          // компактный блок вместо широких карточек на весь экран
        // Only the waiter card is highlighted, as the default choice; the test ids are what UI
        // tests look for.
        var waiter = new ModeCard { Title = WorkStrings.ModeWaiter, Description = WorkStrings.ModeWaiterDesc, Highlighted = true }.TestId("mode-pick-waiter");
        waiter.Click += (_, _) => onPick(WorkMode.Waiter);
        var monitor = new ModeCard { Title = WorkStrings.ModeMonitor, Description = WorkStrings.ModeMonitorDesc }.TestId("mode-pick-monitor");
        monitor.Click += (_, _) => onPick(WorkMode.Monitor);
        // The TSD card takes its text from the TSD string set, not from WorkStrings.
        var tsd = new ModeCard { Title = TsdShellStrings.ModeTitle, Description = TsdShellStrings.ModeDesc }.TestId("mode-pick-tsd");
        tsd.Click += (_, _) => onPick(WorkMode.Tsd);
        modes.Children.Add(waiter);
        modes.Children.Add(monitor);
        modes.Children.Add(tsd);
        Content = new ModePickerScaffold { Brand = Brand, Subtitle = WorkStrings.ModePickerTitle, Content = modes };
    }
}
