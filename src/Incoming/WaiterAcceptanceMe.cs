using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Garvora.Core.Staff;
using Garvora.Orders.Logic;

namespace WeldeFen.Incoming
{
    /// <summary>
    /// «Я» сотрудника для маршрутизации приёма заказов и для списка «Принимающие»:
    /// строится из ответа <c>/staff/me</c> и сессии.
    /// </summary>
    public static class WaiterAcceptanceMe
    {
        /// <summary>
        /// Пресеты с доступом к заказам — на случай, если в <c>roleDoc</c> нет явных разделов.
        /// </summary>
        public static readonly IReadOnlySet<string> PresetsWithOrders = new HashSet<string>(StringComparer.Ordinal)
        {
            "manager", "waiter", "cook", "admin", "cashier", "seller", "host", "bartender",
            "reputation-manager", "line-server", "consultant", "b2b-sales", "receptionist",
            "night-auditor", "school-admin", "support", "pickup-operator",
        };

        /// <summary>Пресеты из каталога сервера без заказов; вне обоих списков — новее этих сборок.</summary>
        static readonly HashSet<string> NoOrdersPresets = new(StringComparer.Ordinal)
        {
            "courier", "master", "accountant", "purchaser", "stockman", "hr", "marketer", "payroll-clerk",
            "kb-editor", "blog-author", "housekeeper", "housekeeping-supervisor", "doctor", "instructor",
            "teacher", "tech", "phone",
        };

        /// <summary><c>/staff/me</c> + сессия → <see cref="AcceptanceStaff"/>; <c>null</c> — нет сессии,
        /// ответа или ответ не про этого сотрудника.</summary>
        /// <param name="canVoid">
        /// Может ли должность отменять заказы. <c>null</c> — отменять нельзя.
        /// </param>
        public static AcceptanceStaff? Of(string? staffMeBody, string? sessionSub, string? name, bool isOwner,
            Func<string, bool>? canVoid)
        {
            // Without a session subject there is no profile, even for the owner.
            if (string.IsNullOrWhiteSpace(sessionSub)) return null;
            var sub = sessionSub.Trim();

            // Владелец принимает и отменяет всё.
            var owner = new AcceptanceStaff { Sub = sub, Name = name, App = "waiter", Owner = true, HasOrders = true, CanCancel = true };
            // The owner is resolved before the body is read, so the owner needs no /staff/me
            // answer.
            if (isOwner) return owner;
            if (staffMeBody is null) return null;

            JsonElement me;
            try
            {
                using JsonDocument doc = JsonDocument.Parse(staffMeBody);
                if (doc.RootElement.ValueKind != JsonValueKind.Object) return null;
                // Clone lets the element outlive the JsonDocument, which is disposed at the end of
                // this block.
                me = doc.RootElement.Clone();
            }
            catch (JsonException)
            {
                return null;
            }

            // Unless isEmployee is literally true, the answer is treated as the owner's, with full
            // access. This covers a missing, false or non-boolean value.
            if (!me.TryGetProperty("isEmployee", out var employee) || employee.ValueKind != JsonValueKind.True) return owner;
            if (Str(me, "role") == "owner") return owner;

            // Ответ должен относиться к сотруднику сессии: по sub или loginSub.
            var mySub = Str(me, "sub");
            // On a match by loginSub, the profile still stores the response's sub, not the session
            // one.
            if (mySub is null || (mySub != sub && Str(me, "loginSub") != sub)) return null;

            var roleId = Str(me, "roleId");
            var preset = Str(me, "role");
            var kind = roleId ?? preset;

            // Разделы: явный sections в roleDoc, иначе по пресету.
            var sections = me.TryGetProperty("roleDoc", out var roleDoc) && roleDoc.ValueKind == JsonValueKind.Object
                && roleDoc.TryGetProperty("sections", out var list) && list.ValueKind == JsonValueKind.Array
                    ? list.EnumerateArray()
                        .Where(x => x.ValueKind == JsonValueKind.String)
                        .Select(x => x.GetString()!.Trim().ToLowerInvariant())
                        .ToList()
                    : null;
            // A non-empty sections list decides on its own; entries are trimmed and lowercased, so
            // " Orders" counts. An empty list decides only for roleId "phone", giving false.
            // Otherwise a roleId found in either preset list decides, and an unknown roleId falls
            // back to the role preset. For example, roleId "custom-1" with role "waiter" gives
            // true, and roleId "tech" gives false.
            var hasOrders = sections is not null && (sections.Count > 0 || roleId == "phone")
                ? sections.Contains("orders")
                : roleId != null && KnownPreset(roleId) ? PresetsWithOrders.Contains(roleId)
                : preset is not null && PresetsWithOrders.Contains(preset);

            // Точки сотрудника; нет данных — пустой список.
            var locations = StaffLocations.Allowed(StaffMe.Parse(staffMeBody)) ?? Array.Empty<string>();

            // Cancelling needs both a position and a canVoid callback; if either is missing, the
            // result is false.
            return new AcceptanceStaff
            {
                Sub = mySub,
                Name = Str(me, "name") ?? name,
                App = "waiter",
                Owner = false,
                // Должность: roleId, иначе пресет.
                PositionId = kind,
                Locations = locations,
                HasOrders = hasOrders,
                CanCancel = kind != null && canVoid is not null && canVoid(kind),
            };
        }

        /// <summary>Пресет — осознанно без заказов, а не «конфиг старее этой сборки».</summary>
        static bool KnownPreset(string kind) =>
            PresetsWithOrders.Contains(kind) || NoOrdersPresets.Contains(kind);

        /// <summary>
        /// Non-string or blank values read as null; strings come back trimmed.
        /// </summary>
        static string? Str(JsonElement o, string key) =>
            o.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String && v.GetString()?.Trim() is { Length: > 0 } s
                ? s
                : null;
    }

    /// <summary>
    /// Может ли должность отменять заказы: владелец — всегда, менеджер — по умолчанию,
    /// настраиваемые роли — по <c>roles.{id}.canVoid</c> в конфигурации.
    /// </summary>
    public static class PosCanVoid
    {
        // Роли, для которых canVoid задаётся в настройках.
        static readonly HashSet<string> Configurable = new(StringComparer.Ordinal)
        {
            "manager", "waiter", "cook", "courier", "master",
        };

        /// <summary><paramref name="permissionsJson"/> — объект с разделом <c>roles</c>.</summary>
        public static bool Of(string? permissionsJson, string? role)
        {
            // A null role becomes empty. Matching is trimmed and lowercase, so " Manager" counts
            // as a manager.
            var r = (role ?? "").Trim().ToLowerInvariant();
            if (r == "owner") return true;

            // By default, only a manager may void.
            var builtIn = r == "manager";
            // Roles outside the configurable list, and calls with missing permissions, always get
            // the default.
            if (!Configurable.Contains(r) || string.IsNullOrWhiteSpace(permissionsJson)) return builtIn;

            try
            {
                using var doc = JsonDocument.Parse(permissionsJson);
                // Only an explicit boolean at roles.{role}.canVoid overrides the default; any
                // other shape keeps it. For example, a waiter with canVoid true gets true, and a
                // manager with canVoid false gets false.
                return doc.RootElement is { ValueKind: JsonValueKind.Object } root
                       && root.TryGetProperty("roles", out var roles) && roles.ValueKind == JsonValueKind.Object
                       && roles.TryGetProperty(r, out var one) && one.ValueKind == JsonValueKind.Object
                       && one.TryGetProperty("canVoid", out var cv)
                       && cv.ValueKind is JsonValueKind.True or JsonValueKind.False
                           ? cv.ValueKind == JsonValueKind.True
                           : builtIn;
            }
            catch (JsonException)
            {
                // Malformed permissions JSON keeps the default.
                return builtIn;
            }
        }
    }
}
