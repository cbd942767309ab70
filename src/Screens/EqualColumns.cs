using System.Windows;
using System.Windows.Controls;

namespace WeldeFen.Screens;

/// <summary>
/// A Grid that gives every added element its own equal-width star column, with a small gap before
/// every column but the first.
/// </summary>
internal sealed class EqualColumns
{
    public Grid Panel { get; } = new();

    public void Add(FrameworkElement e)
    {
        // The new element's index equals the column count before adding, so columns fill left to
        // right in call order.
        int column = Panel.ColumnDefinitions.Count;
        Panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // The left gap replaces any margin the element already had.
        e.Margin = new Thickness(column == 0 ? 0 : 4, 0, 0, 0);
        e.HorizontalAlignment = HorizontalAlignment.Stretch;
        Grid.SetColumn(e, column);
        Panel.Children.Add(e);
    }
}
