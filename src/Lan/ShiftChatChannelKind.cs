namespace WeldeFen.Lan;

/// <summary>Тип канала чата: location | company | dm | group.</summary>
public enum ShiftChatChannelKind { Location, Company, Dm, Group }
