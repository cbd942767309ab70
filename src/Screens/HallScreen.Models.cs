using Garvora.Orders.Hall;

namespace WeldeFen.Screens;

/// <summary>Место на плане зала FloorPlan: метка стола и его представление на плане (HEAD-101).</summary>
internal sealed record FloorPlace(
    string Description,
    TableFloorView View,
    /// <summary>Бейдж ключа брони поверх плана ("🔑 Гость 19:00") — HEAD-108.</summary>
    string? ReservationBadge = null,
    /// <summary>Инициалы официанта из meta — аватарка-точка на плитке (#176-3).</summary>
    string? WaiterInitials = null,
    /// <summary>Подпись таймера удержания стола («занято 12 мин») на плитке удержанного (#184).</summary>
    string? HoldLabel = null);
