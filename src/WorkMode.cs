namespace WeldeFen;

/// <summary>
/// Режим работы приложения.
/// Waiter — экран официанта; Monitor — монитор повара; Tsd — терминал склада.
/// </summary>
public enum WorkMode { Waiter, Monitor, Tsd }
