namespace WeldeFen.Lan;

/// <summary>Вид бейджа точки в сетевой карте.
/// CloudAndLan — связь с облаком и по LAN, LanOnly — только по LAN, Warning — нет связи или ошибка.</summary>
public enum PointNetworkBadgeKind { CloudAndLan, LanOnly, Warning }
