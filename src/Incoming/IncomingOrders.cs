using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Garvora.Core.Models;
using Garvora.Orders.Logic;

namespace WeldeFen.Incoming
{
    /// <summary>Чистая логика экрана «Заказы» — без UI.</summary>
    public static class IncomingOrders
    {
        /// <summary>Заказы, которые сотрудник сейчас может принять или отклонить.</summary>
        public static IReadOnlyList<IncomingRow> Rows(
            IEnumerable<OrderSummary> orders,
            IReadOnlyDictionary<string, AcceptanceVerdict> marks)
        {
            var rows = new List<IncomingRow>();
            foreach (var o in orders)
            {
                // Only orders whose verdict applies, is visible to this employee and allows
                // accepting become rows. An order missing from marks is dropped, so every row has
                // CanAccept true.
                if (!marks.TryGetValue(o.OrderId, out var v) || !v.Applies || !v.Sees || !v.CanAccept) continue;
                // The placement time prefers AcceptanceFacts.PlacedAt and falls back to CreatedAt.
                // If neither parses, PlacedAtMs is null.
                rows.Add(new IncomingRow(
                    o,
                    v.Channel,
                    Ms(o.AcceptanceFacts?.PlacedAt) ?? Ms(o.CreatedAt),
                    // Пока стол ждёт официанта, отсчёт идёт от момента звонка.
                    WaitsForTableWaiter(v) ? Ms(v.RingAt) : null,
                    v.CanAccept,
                    v.CanReject));
            }

            // Сначала кого ждут дольше; без времени — в конце; при равенстве — по номеру заказа.
            return rows
                .OrderBy(r => r.PlacedAtMs ?? long.MaxValue)
                .ThenBy(r => r.Order.OrderNumber)
                .ToList();
        }

        /// <summary>Стол ещё ждёт официанта.</summary>
        public static bool WaitsForTableWaiter(AcceptanceVerdict v) =>
            v.Reason == "waiting_table_waiter";

        /// <summary>Идентификаторы заказов, которые звонят прямо сейчас.</summary>
        public static IReadOnlyList<string> Ringing(
            IEnumerable<OrderSummary> orders,
            IReadOnlyDictionary<string, AcceptanceVerdict> marks) =>
            orders.Where(o => marks.TryGetValue(o.OrderId, out var v) && v.Applies && v.Rings && v.CanAccept)
                  .Select(o => o.OrderId)
                  .ToList();

        /// <summary>«5:07» под часом, «1:05:07» — если перевалило за час.</summary>
        public static string Clock(long ms)
        {
            // Negative spans clamp to zero, so an expired countdown shows "0:00", and partial
            // seconds are cut off. For example, 3 907 999 ms is 3907 s, which is 1 h 5 min 7 s and
            // shows as "1:05:07".
            var s = Math.Max(0, ms) / 1000;
            var h = s / 3600;
            var m = (s % 3600) / 60;
            var sec = s % 60;
            return h > 0
                ? string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", h, m, sec)
                : string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", m, sec);
        }

        /// <summary>Текст таймера: ожидание официанта до момента звонка или время с момента заказа.
        /// Времени нет — вернём <c>null</c>.</summary>
        public static string? TimerText(IncomingRow row, long nowMs, IncomingOrdersStrings s)
        {
            // A ring moment takes priority over the placement time. The countdown is until minus
            // now, so once the ring moment passes it stays at "0:00".
            if (row.WaitsUntilMs is { } until)
            {
                return s.WaitingTableWaiter.Replace("{time}", Clock(until - nowMs));
            }

            // This is the time elapsed since placement. A placement time in the future also clamps
            // to "0:00".
            return row.PlacedAtMs is { } placed
                ? s.WaitingFor.Replace("{time}", Clock(nowMs - placed))
                : null;
        }

        /// <summary>
        /// Channel codes match case-sensitively, so any unknown or differently cased code gets
        /// ChannelOther.
        /// </summary>
        public static string ChannelLabel(string channel, IncomingOrdersStrings s) => channel switch
        {
            "table" => s.ChannelTable,
            "pickup" => s.ChannelPickup,
            "delivery" => s.ChannelDelivery,
            "site" => s.ChannelSite,
            "kiosk" => s.ChannelKiosk,
            "phone" => s.ChannelPhone,
            "aggregator" => s.ChannelAggregator,
            _ => s.ChannelOther
        };

        /// <summary>Фасет (стол/гость/площадка): «Стол · Стол 4». Без имени — голый канал.</summary>
        public static string Place(IncomingRow row, IncomingOrdersStrings s)
        {
            var o = row.Order;
            var channel = ChannelLabel(row.Channel, s);
            // For tables the QR code name wins over the tab name, and blank values count as
            // missing.
            string? detail = row.Channel switch
            {
                "table" => Blank(o.QrCodeName) ?? Blank(o.TabName),
                // Площадку различают по названию — иначе «Aggregator» ничего не скажет.
                "aggregator" => Blank(o.Source) is { } src ? PlatformTitle(src) : null,
                _ => Blank(o.CustomerName)
            };

            // A detail equal to the label, ignoring case, is dropped, so "Стол" with detail "стол"
            // renders as just "Стол".
            return detail is not null && !string.Equals(detail, channel, StringComparison.OrdinalIgnoreCase)
                ? channel + " · " + detail
                : channel;
        }

        /// <summary>
        /// Sources match after trimming and lowercasing, so " Wolt " gives "Wolt". Unknown
        /// platforms are shown trimmed, with their own casing.
        /// </summary>
        static string PlatformTitle(string source) => source.Trim().ToLowerInvariant() switch
        {
            "wolt" => "Wolt",
            "glovo" => "Glovo",
            "yandexeda" => "Яндекс Еда",
            "deliveroo" => "Deliveroo",
            _ => source.Trim()
        };

        /// <summary>Подпись снятого звонка: другой сотрудник по имени или без имени.</summary>
        public static string AcceptedByText(AcceptedBy? by, IncomingOrdersStrings s)
        {
            var name = Blank(by?.Name);
            return name is null ? s.AcceptedByOtherNoName : s.AcceptedByOther.Replace("{name}", name);
        }

        /// <summary>Причина серого состояния «Принимающие». <c>null</c> — причина неизвестна,
        /// писать нечего.</summary>
        public static string? OffReasonText(string? reason, IncomingOrdersStrings s) => reason?.Trim() switch
        {
            "on_break" => s.OffOnBreak,
            "no_pulse" => s.OffNoPulse,
            "day_end" => s.OffDayEnd,
            "signed_out" => s.OffSignedOut,
            "other_device" => s.OffOtherDevice,
            "not_assigned" or "out_of_scope" or "no_orders_access" => s.OffNotAssigned,
            "waiter_app_off" => s.OffWaiterAppOff,
            _ => null,
        };

        /// <summary>Точки, к которым сотрудник назначен по правилу приёма.</summary>
        public static IReadOnlyList<string> AssignedLocations(
            IReadOnlyList<LocationInfo> locations,
            AcceptanceStaff? me)
        {
            // Without a staff profile, no location is assigned.
            if (me is null) return Array.Empty<string>();
            // Each location is checked against its own settings, which are looked up in the full
            // list.
            return locations
                .Where(l => OrderAcceptanceRule.Assigned(
                    OrderAcceptanceInputs.SettingsFor(locations, l.Id), me, l.Id).assigned)
                .Select(l => l.Id)
                .ToList();
        }

        /// <summary>Точки, к которым относится выключение: все обслуживаемые или одна —
        /// если <paramref name="locationFilter"/> есть среди них.</summary>
        public static IReadOnlyList<string> TargetLocations(IReadOnlyList<string> assigned, string? locationFilter)
        {
            // No filter means every assigned location.
            if (locationFilter is null) return assigned;
            var one = assigned.Where(a => string.Equals(a, locationFilter, StringComparison.OrdinalIgnoreCase)).ToList();
            // A filter that matches none of the assigned locations falls back to all of them. A
            // match returns the assigned spelling, not the filter's.
            return one.Count > 0 ? one : assigned;
        }

        // Сервис мог отдать ISO без смещения — считаем такие метки UTC.
        internal static long? Ms(string? iso)
        {
            if (OrderAcceptanceRule.ParseTime(iso) is { } offset)
            {
                return offset.ToUnixTimeMilliseconds();
            }

            // In this fallback parse, a string without an offset is taken as UTC. Null or
            // unparseable input gives null.
            return DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var utc)
                ? utc.ToUnixTimeMilliseconds()
                : null;
        }

        /// <summary>
        /// A whitespace-only value counts as absent; any other value comes back trimmed.
        /// </summary>
        internal static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
    }
}
