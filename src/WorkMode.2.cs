namespace WeldeFen;

/// <summary>Рабочий режим: официант, монитор или ТСД.</summary>
public enum WorkMode { Waiter, Monitor, Tsd }
