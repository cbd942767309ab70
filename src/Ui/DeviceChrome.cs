using System.Windows;
using System.Windows.Controls;

namespace WeldeFen.Ui;

/// <summary>
/// Look of a button made through Ux.Button.
/// </summary>
public enum ButtonKind { Normal, Primary, Danger }

/// <summary>
/// Tabs of the waiter home screen.
/// </summary>
public enum WaiterHomeTab { Tables, Orders }
