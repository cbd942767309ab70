namespace WeldeFen.Incoming;

/// <summary>Звук новых онлайн-заказов: один раз, повторять или выключен.</summary>
public enum IncomingSoundMode { Once, Repeat, Off }
