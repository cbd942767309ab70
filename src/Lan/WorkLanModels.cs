/*
 * Turns LAN hall data into view models on a waiter device and builds LAN payloads from local
 * state. Incoming hall patches become an overlay of table assignments and breaks, which is then
 * merged over the cloud waiter list. Stoplist entries, reservation snapshots, status observations
 * and pending status operations are layered over cloud data at read time only.
 * LanFastChannel.ReconcileEphemeral compares stamps to decide whether the LAN side or the cloud
 * side wins. Guest PII is filled in, stripped or withheld according to a rights flag, and
 * PublishReservationsGuarded sends PII only after the snapshot itself was published.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Sync;

namespace WeldeFen.Lan;

/// <summary>
/// Эфемерный слой сети зала на устройстве официанта: столики/официанты/
/// перерывы/резервации и PII брони. Применение LAN-кадров
/// (<see cref="LanWaiterFrames"/>) к облачным данным и сборка JSON-полезных нагрузок.
/// </summary>
public static class WorkLanModels {
    // ---- столики и перерывы (hall.patch) ----

    /// <summary>hall.patch → снимок оверлея: назначения столиков и перерывы.
    /// Записи, которые не являются объектами, пропускаются.</summary>
    public static LanHallOverlay ParseHallPatch(LanWaiterFrames.HallPatch patch, long arrivedAtMs) {
        // Keys are table codes compared ordinally. Each value keeps only string-typed sub, name
        // and assignedAt, so a numeric or missing value becomes null.
        var assignments = new Dictionary<string, TableWaiterAssignment>(StringComparer.Ordinal);
        var assignmentsObj = patch.Assignments;
        if (assignmentsObj != null)
            foreach (var kv in assignmentsObj) {
                if (kv.Value is not JsonObject o) continue;
                assignments[kv.Key] = new TableWaiterAssignment {
                    Sub = Str(o, "sub"),
                    Name = Str(o, "name"),
                    AssignedAt = Str(o, "assignedAt"),
                };
            }
        var breaks = new Dictionary<string, LanHallBreak>(StringComparer.Ordinal);
        // Breaks are read from the "breaks" object inside patch.Hall. A missing Hall, or a
        // "breaks" value that is not an object, gives an empty break map.
        var breaksObj = patch.Hall?["breaks"] as JsonObject;
        if (breaksObj != null)
            foreach (var kv in breaksObj) {
                if (kv.Value is not JsonObject o) continue;
                var codes = new List<string>();
                // Only non-empty string elements are kept, so ["T1", 5, ""] yields ["T1"]; a
                // codeIds value that is not an array leaves the list empty.
                if (o["codeIds"] is JsonArray arr)
                    foreach (var n in arr)
                        if (n is JsonValue v && v.GetValueKind() == JsonValueKind.String
                            && v.GetValue<string>() is { Length: > 0 } code)
                            codes.Add(code);
                // The break is keyed by its own JSON key, which is also passed as the first
                // constructor argument. A missing name becomes "", and the cover fields are
                // trimmed, with blank values turned into null by NonEmpty.
                breaks[kv.Key] = new LanHallBreak(kv.Key, Str(o, "name") ?? "", Str(o, "since"),
                    codes, NonEmpty(Str(o, "coverSub")), NonEmpty(Str(o, "coverName")));
            }
        // The local arrival time is stored next to the sender's stamp so that later reconciliation
        // can use both.
        return new LanHallOverlay(patch.Loc, assignments, breaks, patch.Stamp, arrivedAtMs);
    }

    /// <summary>
    /// Слияние LAN-оверлея с облачным списком официантов: если облако по штампу
    /// свежее оверлея — возвращается облако без слияния; иначе назначения оверлея
    /// перекрывают облачные по ключу столика.
    /// </summary>
    public static TableWaitersFile MergeTableWaiters(TableWaitersFile cloud, long cloudAtMs,
        LanHallOverlay? lan, long nowMs, bool cloudOnline) {
        // With no overlay, the cloud file is returned unchanged, with no reconciliation.
        if (lan == null) return cloud;
        // The cloud side's time is its own UpdatedAt when that parses; otherwise the caller's
        // cloudAtMs is used.
        long cloudMs = ParseIsoMs(cloud.UpdatedAt) ?? cloudAtMs;
        // The cloud stamp is passed with revision 0 and arrival 0, so only its timestamp competes
        // with the overlay's revision, time and arrival.
        var d = LanFastChannel.ReconcileEphemeral(cloudOnline, nowMs,
            new LanFastChannel.EphemeralStamp(lan.Stamp.Rev, lan.Stamp.At, lan.ArrivedAtMs),
            new LanFastChannel.EphemeralStamp(0, cloudMs, 0));
        if (d.UseSource == "cloud") return cloud;
        // The cloud assignments are copied so the cloud dictionary is not mutated. Overlay entries
        // replace cloud entries per table, and cloud-only tables stay: cloud {T1:A, T2:B} with
        // overlay {T2:C} gives {T1:A, T2:C}.
        var merged = new Dictionary<string, TableWaiterAssignment>(cloud.Assignments, StringComparer.Ordinal);
        foreach (var kv in lan.Assignments) merged[kv.Key] = kv.Value;
        return cloud with { Assignments = merged };
    }

    /// <summary>Мои столы (по оверлею): назначенные мне + столы перерывов, которые я
    /// подменяю.</summary>
    public static HashSet<string> EffectiveMyTableCodes(string mySub, TableWaitersFile waiters,
        IReadOnlyDictionary<string, LanHallBreak> breaks) {
        var mine = new HashSet<string>(StringComparer.Ordinal);
        // A blank sub returns an empty set rather than matching entries.
        if (string.IsNullOrWhiteSpace(mySub)) return mine;
        foreach (var kv in waiters.Assignments)
            if (string.Equals(kv.Value.Sub, mySub, StringComparison.Ordinal)) mine.Add(kv.Key);
        foreach (var b in breaks.Values)
            if (string.Equals(b.CoverSub, mySub, StringComparison.Ordinal)) {
                foreach (var c in b.Codes) mine.Add(c);
                foreach (var kv in waiters.Assignments)
                    if (string.Equals(kv.Value.Sub, b.Sub, StringComparison.Ordinal)) mine.Add(kv.Key);
            }
        return mine;
    }

    /// <summary>hall.patch-полезная нагрузка: столики локации + перерывы.
    /// breaksHint пуст, когда перерывов нет.</summary>
    public static (JsonObject tablesHint, JsonObject breaksHint) BuildHallPatchPayload(
        string locationId, IReadOnlyList<TableCode> tableCodes, TableWaitersFile waiters,
        IReadOnlyDictionary<string, LanHallBreak>? breaks = null) {
        // These are the ids of the table codes that belong to the requested location.
        var locIds = tableCodes.Where(c => c.LocationId == locationId)
            .Select(c => c.Id).ToHashSet(StringComparer.Ordinal);
        var tablesHint = new JsonObject();
        foreach (var kv in waiters.Assignments) {
            // When the location has no table codes, the filter is off and every assignment is
            // sent. Otherwise, tables outside the location are skipped.
            if (locIds.Count > 0 && !locIds.Contains(kv.Key)) continue;
            var o = new JsonObject();
            // Empty fields are omitted; ParseHallPatch reads them back as null.
            if (!string.IsNullOrEmpty(kv.Value.Sub)) o["sub"] = kv.Value.Sub;
            if (!string.IsNullOrEmpty(kv.Value.Name)) o["name"] = kv.Value.Name;
            if (!string.IsNullOrEmpty(kv.Value.AssignedAt)) o["assignedAt"] = kv.Value.AssignedAt;
            tablesHint[kv.Key] = o;
        }
        // The result stays an empty object when there are no breaks. Otherwise it is {"breaks":
        // {...}}, the same shape that ParseHallPatch reads from Hall["breaks"].
        var breaksHint = new JsonObject();
        if (breaks != null && breaks.Count > 0) {
            var brs = new JsonObject();
            foreach (var kv in breaks) {
                var b = kv.Value;
                // The name is always written, even when empty, and codeIds is always an array.
                // Since and the cover fields are written only when non-empty.
                var o = new JsonObject { ["name"] = b.Name };
                if (!string.IsNullOrEmpty(b.Since)) o["since"] = b.Since;
                var codeIds = new JsonArray();
                foreach (var code in b.Codes) codeIds.Add(code);
                o["codeIds"] = codeIds;
                if (!string.IsNullOrEmpty(b.CoverSub)) o["coverSub"] = b.CoverSub;
                if (!string.IsNullOrEmpty(b.CoverName)) o["coverName"] = b.CoverName;
                brs[kv.Key] = o;
            }
            breaksHint["breaks"] = brs;
        }
        return (tablesHint, breaksHint);
    }

    // ---- стоп-лист ----

    /// <summary>Меню → его же копия с effective-стоп-листом (мягкое применение: есть флаг —
    /// стало, нет — без изменений).
    /// Возвращает ту же ссылку когда ничего не изменилось.</summary>
    public static CdnMenu ApplyStoplist(CdnMenu menu, IReadOnlyDictionary<string, bool> effectiveStoplist) {
        // With no entries, the same menu reference is returned.
        if (effectiveStoplist.Count == 0) return menu;
        bool changed = false;
        var cat = new List<CdnCategory>(menu.Categories.Count);
        foreach (var c in menu.Categories) {
            var items = new List<CdnMenuItem>(c.Items.Count);
            foreach (var it in c.Items) {
                // An item is copied only when its id is in the map and its flag differs. Items
                // that are absent from the map keep their own flag.
                if (effectiveStoplist.TryGetValue(it.Id, out var fresh) && it.Stoplist != fresh) {
                    items.Add(it with { Stoplist = fresh });
                    changed = true;
                } else {
                    items.Add(it);
                }
            }
            cat.Add(c with { Items = items });
        }
        var unc = new List<CdnMenuItem>(menu.Uncategorized.Count);
        foreach (var it in menu.Uncategorized) {
            if (effectiveStoplist.TryGetValue(it.Id, out var fresh) && it.Stoplist != fresh) {
                unc.Add(it with { Stoplist = fresh });
                changed = true;
            } else {
                unc.Add(it);
            }
        }
        return changed ? menu with { Categories = cat, Uncategorized = unc } : menu;
    }

    /// <summary>Облачное меню со слиянием LAN-оверлея на чтении, по правилу свежести
    /// (<see cref="LanFastChannel.ReconcileEphemeral"/>): запись, которую облако
    /// обогнало штампом, выкидывается. Штамп меню — больший из menuAtMs и
    /// updatedAt/generatedAt/publishedAt из unknownFields; без штампа меню
    /// LAN-записи применяются все.</summary>
    public static CdnMenu ApplyStoplist(CdnMenu menu, IReadOnlyDictionary<string, TrackedStoplistEntry> stoplistEntries,
        long menuAtMs, long nowMs, bool cloudOnline) {
        // With no LAN entries, the same menu instance comes back, and no stamp parsing is done.
        if (stoplistEntries.Count == 0) return menu;
        long menuMs = menuAtMs;
        // The menu stamp is the later of the caller's time and the declared time: menuAtMs 1000
        // with a declared 5000 gives 5000.
        var declared = ParseMenuUpdatedAtMs(menu);
        if (declared is { } dm && dm > menuMs) menuMs = dm;
        var effective = new Dictionary<string, bool>(stoplistEntries.Count, StringComparer.Ordinal);
        foreach (var (itemId, e) in stoplistEntries) {
            // When the menu stamp is zero or negative, no reconciliation is done and every LAN
            // entry applies.
            if (menuMs > 0) {
                var d = LanFastChannel.ReconcileEphemeral(cloudOnline, nowMs,
                    new LanFastChannel.EphemeralStamp(e.State.Stamp.Rev, e.State.Stamp.At, e.ArrivedAtMs),
                    new LanFastChannel.EphemeralStamp(0, menuMs, 0));
                // An entry that loses to the cloud is dropped, so that item keeps the flag already
                // in the menu.
                if (d.UseSource == "cloud") continue;
            }
            // The applied flag is computed for nowMs by IsEffectivelyStopped, rather than taken
            // from a raw stored value.
            effective[itemId] = LanWaiterFrames.IsEffectivelyStopped(e.State.Item, nowMs);
        }
        return ApplyStoplist(menu, effective);
    }

    /// <summary>
    /// Keys are tried in the order updatedAt, generatedAt, publishedAt, and the first one that
    /// parses wins. Non-string or unparseable values are skipped, so an invalid updatedAt falls
    /// through to generatedAt.
    /// </summary>
    private static long? ParseMenuUpdatedAtMs(CdnMenu menu) {
        if (menu.UnknownFields == null) return null;
        foreach (var key in new[] { "updatedAt", "generatedAt", "publishedAt" }) {
            if (menu.UnknownFields.TryGetValue(key, out var el) && el.ValueKind == JsonValueKind.String) {
                var ms = ParseIsoMs(el.GetString());
                if (ms != null) return ms.Value;
            }
        }
        return null;
    }

    // ---- канон порядка сообщений (reconnect) ----

    /// <summary>Каноническое состояние заказов из облачного кэша списка + открытой
    /// карточки. Ключи — в верхнем регистре.</summary>
    public static Dictionary<string, LanFastChannel.OrderCanonInput> BuildCanonOrderStateMap(
        IReadOnlyList<OrderSummary> orders, OrderFile? openDetail) {
        // The capacity leaves room for an open detail that is not in the list. Ids are
        // upper-cased, so ids that differ only in case share one entry, and the last summary wins.
        var result = new Dictionary<string, LanFastChannel.OrderCanonInput>(orders.Count + 1, StringComparer.Ordinal);
        foreach (var s in orders)
            result[s.OrderId.ToUpperInvariant()] = new LanFastChannel.OrderCanonInput(0, s.Status, Array.Empty<string>());
        // An open detail with a non-empty id overrides the list entry; a null detail or an empty
        // id is skipped.
        if (openDetail is { OrderId.Length: > 0 }) {
            var id = openDetail.OrderId.ToUpperInvariant();
            result.TryGetValue(id, out var prev);
            // The revision falls back from the detail to the list entry to 0, and the status from
            // the detail to the list entry. Applied operation ids come only from the detail.
            result[id] = new LanFastChannel.OrderCanonInput(
                openDetail.OrderRevision ?? prev?.OrderRevision ?? 0,
                openDetail.Status ?? prev?.Status,
                ExtractAppliedOperationIds(openDetail));
        }
        return result;
    }

    /// <summary>
    /// Reads appliedOperationIds from the order's unknown JSON fields. Missing or non-array values
    /// give an empty list, and non-string or empty elements are skipped.
    /// </summary>
    private static IReadOnlyCollection<string> ExtractAppliedOperationIds(OrderFile order) {
        if (order.UnknownFields == null
            || !order.UnknownFields.TryGetValue("appliedOperationIds", out var arr)
            || arr.ValueKind != JsonValueKind.Array) return Array.Empty<string>();
        var list = new List<string>();
        foreach (var el in arr.EnumerateArray())
            if (el.ValueKind == JsonValueKind.String && el.GetString() is { Length: > 0 } s)
                list.Add(s);
        return list;
    }

    // ---- PII гостя заказа ----

    /// <summary>Применяет LAN-PII к заказу. С правом — пустые поля клиента, доставки
    /// и имени счёта дополняются из LAN-PII. Без права заказ, пришедший только по LAN,
    /// лишается PII гостя (клиент, адрес и координаты доставки, имя счёта);
    /// остальные возвращаются как есть.</summary>
    public static OrderFile? ApplyOrderDetailPii(OrderFile? order, bool hasPiiRight,
        JsonObject? lanPii, bool fromLanOnly) {
        if (order == null) return null;
        if (!hasPiiRight) {
            // Without the right, orders that did not come only over LAN are returned untouched.
            if (!fromLanOnly) return order;
            // The with-expression and the new delivery copy leave the original order's objects
            // unchanged. A null delivery stays null.
            var stripped = order with { Customer = null };
            stripped.Delivery = order.Delivery is { } del
                ? del with { Address = null, Lat = null, Lng = null, PlaceId = null, Notes = null } : null;
            stripped.TabName = null;
            return stripped;
        }
        // With the right but no LAN PII, the order is returned as is.
        if (lanPii == null || lanPii.Count == 0) return order;
        var cObj = lanPii["customer"] as JsonObject;
        // The nested customer object is checked first, then the flat customerName and guestName
        // keys. Str on a null object returns null.
        var pName = Str(cObj, "name") ?? Str(lanPii, "customerName") ?? Str(lanPii, "guestName");
        var pPhone = Str(cObj, "phone") ?? Str(lanPii, "customerPhone") ?? Str(lanPii, "guestPhone");
        // phoneCountry is read only from the nested customer object.
        var pCountry = Str(cObj, "phoneCountry");
        var pEmail = Str(cObj, "email") ?? Str(lanPii, "customerEmail") ?? Str(lanPii, "guestEmail");
        OrderCustomer? customer = order.Customer;
        // A new customer is built only when a name, phone or email was found; a phone country
        // alone does not trigger this. Non-blank order values win and are trimmed: Name " Ann "
        // stays "Ann", while a blank Phone takes the LAN phone.
        if (pName != null || pPhone != null || pEmail != null) {
            customer = new OrderCustomer {
                Name = NonEmpty(order.Customer?.Name) ?? pName,
                Phone = NonEmpty(order.Customer?.Phone) ?? pPhone,
                PhoneCountry = NonEmpty(order.Customer?.PhoneCountry) ?? pCountry,
                Email = NonEmpty(order.Customer?.Email) ?? pEmail,
            };
        }
        var dObj = lanPii["delivery"] as JsonObject;
        var pAddress = Str(dObj, "address") ?? Str(lanPii, "deliveryAddress");
        var pNotes = Str(dObj, "notes") ?? Str(dObj, "comment");
        double? pLat = Dbl(dObj, "lat");
        double? pLng = Dbl(dObj, "lng");
        var pPlace = Str(dObj, "placeId");
        OrderDelivery? delivery = order.Delivery;
        // A placeId alone does not trigger the delivery merge.
        if (pAddress != null || pNotes != null || pLat != null || pLng != null) {
            // The with-copy keeps the assignments below from mutating the order's own delivery
            // object.
            delivery = (order.Delivery ?? new OrderDelivery()) with { };
            delivery.Address = NonEmpty(order.Delivery?.Address) ?? pAddress;
            delivery.Notes = NonEmpty(order.Delivery?.Notes) ?? pNotes;
            // Coordinates are not filtered through NonEmpty, so an existing value, including 0, is
            // kept.
            delivery.Lat = order.Delivery?.Lat ?? pLat;
            delivery.Lng = order.Delivery?.Lng ?? pLng;
            delivery.PlaceId = NonEmpty(order.Delivery?.PlaceId) ?? pPlace;
        }
        var tabName = NonEmpty(order.TabName) ?? Str(lanPii, "tabName");
        return order with { Customer = customer, Delivery = delivery, TabName = tabName };
    }

    /// <summary>Скрыта ли PII гостя заказа на устройстве без права: если в detail
    /// имя, телефон или адрес видны — нет; иначе да, когда по заказу есть
    /// redacted-наблюдения LAN или это доставка/самовывоз.</summary>
    public static bool IsOrderGuestPiiHidden(string orderId, OrderSummary? summary,
        OrderFile? detail, IReadOnlyList<LanEntry> lanEntries, bool hasPiiRight) {
        if (hasPiiRight) return false;
        // Any visible name, phone or address in the detail means the PII is not hidden.
        if (!string.IsNullOrWhiteSpace(detail?.Customer?.Name)
            || !string.IsNullOrWhiteSpace(detail?.Customer?.Phone)
            || !string.IsNullOrWhiteSpace(detail?.Delivery?.Address)) return false;
        var targetEntity = "order:" + orderId;
        // The entity match is case-insensitive against "order:" plus the id.
        var hasRedacted = lanEntries.Any(e => e.Redacted
            && string.Equals(e.Entity, targetEntity, StringComparison.OrdinalIgnoreCase));
        // The type comes from the detail, or else from the summary, trimmed and lower-cased, so "
        // Delivery " counts as delivery.
        var orderType = (detail?.OrderType ?? summary?.OrderType)?.Trim().ToLowerInvariant();
        return hasRedacted || orderType is "delivery" or "pickup";
    }

    // ---- резервации ----

    /// <summary>Резервации = облако ⊕ снапшот бронирования с LAN ⊕ наблюдения
    /// reservation.status.set ⊕ неподтверждённые pend-статусы. Слияние только на
    /// чтении — облачный список не меняется. Снапшот применяется, только если он
    /// свежее облака (<see cref="LanFastChannel.ReconcileEphemeral"/>); переигранные
    /// LAN-записи, которые облако обогнало и которым не меньше 15 с, отбрасываются.
    /// PII брони из LAN — только при праве.</summary>
    public static List<Reservation> MergeReservationsWithLan(string locationId,
        IReadOnlyList<Reservation> cloud, long cloudAtMs,
        LanWaiterFrames.ReservationSnap? snap, long snapArrivedAtMs,
        IReadOnlyList<LanEntry> lanEntries, IReadOnlyList<PendingReservationStatusOp> pendingOps,
        bool hasPiiRight, Func<string, JsonObject?> piiLookup, string hiddenGuestLabel,
        long nowMs, bool cloudOnline) {
        // Cloud reservations with duplicate ids keep the last one.
        var byId = new Dictionary<string, Reservation>(StringComparer.Ordinal);
        long cloudMs = cloudAtMs;
        foreach (var r in cloud) {
            byId[r.Id] = r;
            // cloudMs becomes the later of cloudAtMs and the newest parseable UpdatedAt, and it
            // serves as the cloud stamp for the rest of the merge.
            if (ParseIsoMs(r.UpdatedAt) is { } updatedMs && updatedMs > cloudMs) cloudMs = updatedMs;
        }
        // Снапшот бронирования с LAN (снапшот старше облака не побеждает).
        if (snap != null && snap.Loc == locationId
            && (cloudMs <= 0
                || LanFastChannel.ReconcileEphemeral(cloudOnline, nowMs,
                       new LanFastChannel.EphemeralStamp(snap.Stamp.Rev, snap.Stamp.At, snapArrivedAtMs),
                       new LanFastChannel.EphemeralStamp(0, cloudMs, 0)).UseSource == "lan")) {
            // The snapshot applies only when its location matches and either the cloud has no
            // stamp or reconciliation picks "lan".
            foreach (var m in snap.Items) {
                var id = Str(m, "id");
                if (string.IsNullOrEmpty(id)) continue;
                // A missing status defaults to "pending", and a missing updatedAt to "".
                var status = Str(m, "status") ?? "pending";
                var updatedAt = Str(m, "updatedAt") ?? "";
                // Ids unknown to the cloud are added as new reservations built from the snapshot.
                if (!byId.TryGetValue(id, out var existing)) {
                    // piiLookup is called only when the right is present.
                    var piiSnap = hasPiiRight ? piiLookup(id) : null;
                    // без права имени нет
                    var name = hasPiiRight
                        ? (NonEmpty(Str(piiSnap, "name")) ?? NonEmpty(Str(piiSnap, "guestName")) ?? "")
                        : hiddenGuestLabel;
                    // Missing fields get defaults: start "", 120 minutes, party of 2.
                    byId[id] = new Reservation {
                        Id = id,
                        LocationId = Str(m, "locationId") ?? locationId,
                        TableId = Str(m, "tableId"),
                        HallId = Str(m, "hallId"),
                        CodeId = Str(m, "codeId"),
                        TableLabel = Str(m, "tableLabel"),
                        ServiceItemId = Str(m, "serviceItemId"),
                        ResourceId = Str(m, "resourceId"),
                        Start = Str(m, "start") ?? "",
                        DurationMinutes = Int(m, "durationMinutes") ?? 120,
                        PartySize = Int(m, "partySize") ?? 2,
                        Name = name,
                        Phone = hasPiiRight ? (Str(piiSnap, "phone") ?? Str(piiSnap, "guestPhone")) : null,
                        Comment = hasPiiRight ? (Str(piiSnap, "comment") ?? Str(piiSnap, "notes")) : null,
                        Status = status,
                        UpdatedAt = updatedAt,
                    };
                    continue;
                }
                // Статус сливается через MergeReservation, поля стола — из снапшота поверх.
                var coalesced = LanWaiterFrames.MergeReservation(
                    new LanWaiterFrames.ReservationState(existing.Status),
                    new LanWaiterFrames.ReservationStatusOp("snap:" + id, status, Str(m, "arrivedAt")));
                // The status is coalesced by MergeReservation with operation id "snap:" plus the
                // id. Table fields are replaced only when the snapshot has them. UpdatedAt keeps
                // the ordinally larger string, so an empty snapshot value does not replace a
                // non-empty one.
                byId[id] = existing with {
                    Status = coalesced.Status,
                    TableId = Str(m, "tableId") ?? existing.TableId,
                    CodeId = Str(m, "codeId") ?? existing.CodeId,
                    TableLabel = Str(m, "tableLabel") ?? existing.TableLabel,
                    UpdatedAt = string.CompareOrdinal(updatedAt, existing.UpdatedAt) > 0 ? updatedAt : existing.UpdatedAt,
                };
            }
        }
        // Свежие наблюдения reservation.status.set (∪ rsv-signal:) поверх облака.
        foreach (var e in lanEntries) {
            // Dead entries are ignored.
            if (e.State == LanEntryState.Dead) continue;
            // Entries without a location apply to every location.
            if (!string.IsNullOrEmpty(e.LocationId) && !string.Equals(e.LocationId, locationId, StringComparison.Ordinal))
                continue;
            // Both the reservation.status.set type and routes with the rsv-signal: prefix count as
            // status observations.
            var isReservationStatus = e.Type == "reservation.status.set" || e.Route.StartsWith("rsv-signal:", StringComparison.Ordinal);
            if (!isReservationStatus) continue;
            // A replayed entry is skipped only if the cloud has a stamp, the entry is not newer
            // than it, and the entry is at least 15 s old. Example: cloudMs 100000, created 90000,
            // now 120000 gives an age of 30000 and the entry is skipped; at now 100000 the age is
            // 10000 and it is kept.
            if (e.State == LanEntryState.Replayed && cloudMs > 0 && e.CreatedAtMs <= cloudMs && nowMs - e.CreatedAtMs >= 15000)
                continue; // стейл: облако уже обогнало — доверяем облаку
            JsonObject? obj = null;
            // An unparseable payload leaves obj null, so the id can then come only from an entity
            // with the "rsv:" prefix.
            try { obj = JsonNode.Parse(e.PayloadJson) as JsonObject; } catch (JsonException) { }
            var id = Str(obj, "reservationId") ?? Str(obj, "id")
                ?? (e.Entity != null && e.Entity.StartsWith("rsv:", StringComparison.Ordinal) ? e.Entity[4..] : null);
            // Observations do not create reservations; ids that are not already present are
            // ignored.
            if (string.IsNullOrEmpty(id) || !byId.TryGetValue(id, out var r)) continue;
            var st = Str(obj, "status");
            if (!string.IsNullOrEmpty(st)) {
                var coalesced = LanWaiterFrames.MergeReservation(
                    new LanWaiterFrames.ReservationState(r.Status),
                    new LanWaiterFrames.ReservationStatusOp(e.OperationId, st, Str(obj, "arrivedAt")));
                r = r with { Status = coalesced.Status };
            }
            // Table fields from an observation are applied even when it has no status.
            var tid = Str(obj, "tableId");
            var tlab = Str(obj, "tableLabel");
            if (tid != null || tlab != null)
                r = r with { TableId = tid ?? r.TableId, TableLabel = tlab ?? r.TableLabel };
            byId[id] = r;
        }
        // Неподтверждённые pend-статусы поверх.
        var locPend = pendingOps.Where(p => p.LocationId == locationId);
        foreach (var p in locPend) {
            if (!byId.TryGetValue(p.ReservationId, out var r)) continue;
            var coalesced = LanWaiterFrames.MergeReservation(
                new LanWaiterFrames.ReservationState(r.Status),
                new LanWaiterFrames.ReservationStatusOp(p.OperationId, p.Status, p.ArrivedAt));
            byId[p.ReservationId] = r with { Status = coalesced.Status,
                TableId = p.TableId ?? r.TableId, TableLabel = p.TableLabel ?? r.TableLabel };
        }
        // PII брони из LAN дополняет пустые поля — только при праве.
        if (hasPiiRight) {
            // The keys are copied first because the dictionary is written inside the loop.
            foreach (var id in byId.Keys.ToList()) {
                var r = byId[id];
                // The lookup happens only when the name or the phone is blank.
                if (!string.IsNullOrWhiteSpace(r.Name) && !string.IsNullOrWhiteSpace(r.Phone)) continue;
                var p = piiLookup(id);
                // The name falls back to "", so it does not end up null. Existing trimmed values
                // win over the looked-up PII.
                if (p != null) byId[id] = r with {
                    Name = NonEmpty(r.Name) ?? NonEmpty(Str(p, "name")) ?? NonEmpty(Str(p, "guestName")) ?? "",
                    Phone = NonEmpty(r.Phone) ?? NonEmpty(Str(p, "phone")) ?? NonEmpty(Str(p, "guestPhone")),
                    Comment = NonEmpty(r.Comment) ?? NonEmpty(Str(p, "comment")) ?? NonEmpty(Str(p, "notes")),
                };
            }
        }
        return byId.Values.ToList();
    }

    // Окно снапшота брони: назад 4 ч, вперёд 36 ч; не больше 300 записей.
    private const long RsvSnapBackMs = 4L * 60 * 60 * 1000;
    /// <summary>
    /// The forward window is 36 × 3,600,000 = 129,600,000 ms; the backward window is 14,400,000 ms.
    /// </summary>
    private const long RsvSnapAheadMs = 36L * 60 * 60 * 1000;

    /// <summary>
    /// Builds snapshot items from reservations in input order. Name, phone and comment are not
    /// placed in the object here.
    /// </summary>
    public static List<JsonObject> BuildReservationSnapItems(IReadOnlyList<Reservation> reservations, long nowMs) {
        long minMs = nowMs - RsvSnapBackMs;
        long maxMs = nowMs + RsvSnapAheadMs;
        var items = new List<JsonObject>();
        foreach (var r in reservations) {
            // The cap is checked before the window, so the result holds the first 300 reservations
            // that fall inside the window.
            if (items.Count >= 300) break;
            // A reservation is skipped only when its start parses and lies outside the window; a
            // start 5 h in the past is dropped. A missing or unparseable start is kept.
            if (ParseIsoMs(r.Start) is { } ms && (ms < minMs || ms > maxMs)) continue;
            var o = new JsonObject {
                ["id"] = r.Id,
                ["start"] = r.Start,
                ["durationMinutes"] = r.DurationMinutes,
                ["partySize"] = r.PartySize,
                ["status"] = r.Status,
            };
            if (!string.IsNullOrEmpty(r.LocationId)) o["locationId"] = r.LocationId;
            if (!string.IsNullOrEmpty(r.TableId)) o["tableId"] = r.TableId;
            if (!string.IsNullOrEmpty(r.CodeId)) o["codeId"] = r.CodeId;
            if (!string.IsNullOrEmpty(r.TableLabel)) o["tableLabel"] = r.TableLabel;
            if (!string.IsNullOrEmpty(r.HallId)) o["hallId"] = r.HallId;
            if (!string.IsNullOrEmpty(r.ResourceId)) o["resourceId"] = r.ResourceId;
            if (!string.IsNullOrEmpty(r.ServiceItemId)) o["serviceItemId"] = r.ServiceItemId;
            if (!string.IsNullOrEmpty(r.UpdatedAt)) o["updatedAt"] = r.UpdatedAt;
            // Each item goes through LanPii.ProjectReservationSnapItem before it is added.
            items.Add(LanPii.ProjectReservationSnapItem(o));
        }
        return items;
    }

    /// <summary>PII-срез брони — лишь непустые значения. null — отдавать нечего
    /// (бронь терминальна или PII нет).</summary>
    public static JsonObject? ExtractReservationPii(Reservation r) {
        // Terminal reservations give null even when they have PII.
        if (LanPii.IsReservationTerminal(r.Status)) return null;
        var o = new JsonObject();
        if (!string.IsNullOrWhiteSpace(r.Name)) o["name"] = r.Name;
        if (!string.IsNullOrWhiteSpace(r.Phone)) o["phone"] = r.Phone;
        if (!string.IsNullOrWhiteSpace(r.Comment)) o["comment"] = r.Comment;
        // An object with no non-blank field becomes null.
        return o.Count > 0 ? o : null;
    }

    /// <summary>Публикация снапшота брони: только когда привязанная локация задана и
    /// совпадает с текущей. После успешной публикации снапшота при праве отдельно
    /// публикуется PII броней, попавших в снапшот.</summary>
    public static bool PublishReservationsGuarded(string? boundLocationId, string? locationId,
        IReadOnlyList<Reservation> reservations, bool hasPiiRight,
        string selfOrigin, long seq, long nowMs,
        Func<LanWaiterFrames.ReservationSnap, bool> publishSnap,
        Action<string, string, JsonObject> publishPii) {
        // A missing bound or current location, a mismatch between them, or an empty list means
        // nothing is published.
        if (string.IsNullOrEmpty(boundLocationId) || string.IsNullOrEmpty(locationId)
            || !string.Equals(boundLocationId, locationId, StringComparison.Ordinal)
            || reservations.Count == 0) return false;
        // Reservations without a LocationId are included with those of the current location.
        var locRes = reservations.Where(r =>
            string.IsNullOrEmpty(r.LocationId) || string.Equals(r.LocationId, locationId, StringComparison.Ordinal)).ToList();
        if (locRes.Count == 0) return false;
        var items = BuildReservationSnapItems(locRes, nowMs);
        if (items.Count == 0) return false;
        // The snapshot stamp uses revision 0 and nowMs.
        var snap = new LanWaiterFrames.ReservationSnap(locationId, 0, nowMs, selfOrigin, seq, items);
        // When publishSnap returns false, no PII is sent.
        if (!publishSnap(snap)) return false;
        if (hasPiiRight) {
            // PII goes out only for ids that made it into the snapshot, after the window and the
            // 300 cap.
            var idSet = new HashSet<string>(StringComparer.Ordinal);
            foreach (var o in items) { var s = Str(o, "id"); if (!string.IsNullOrEmpty(s)) idSet.Add(s); }
            foreach (var r in locRes) {
                if (!idSet.Contains(r.Id)) continue;
                if (ExtractReservationPii(r) is { } pii) publishPii("reservations", r.Id, pii);
            }
        }
        return true;
    }

    /// <summary>Строка-подсказка столика: кто из других официантов у столика и
    /// перерыв (с подменой, если есть). null — подсказать нечего.</summary>
    public static string? FormatTableLanMeta(string codeId,
        IReadOnlyList<LanWaiterFrames.WaiterPresence> presences,
        IReadOnlyDictionary<string, LanHallBreak> breaks, string mySub, PointNetworkStrings s) {
        var parts = new List<string>(2);
        // Other waiters are matched to the table case-insensitively in the "at_table" state. Each
        // is shown by name, or by sub when the name is blank, and duplicates are removed.
        var at = presences
            .Where(p => string.Equals(p.TableId, codeId, StringComparison.OrdinalIgnoreCase)
                        && p.State == "at_table" && !string.Equals(p.Sub, mySub, StringComparison.Ordinal))
            .Select(p => string.IsNullOrWhiteSpace(p.Name) ? p.Sub : p.Name)
            .Distinct(StringComparer.Ordinal).ToList();
        // The localized template's {name} placeholder receives a comma-joined list of the waiters.
        if (at.Count > 0) parts.Add(s.PresenceAtTable.Replace("{name}", string.Join(", ", at)));
        foreach (var b in breaks.Values) {
            // Only the first break that lists this table is shown. The cover name is preferred,
            // then the break name with the generic text, then the generic text alone.
            if (!b.Codes.Contains(codeId, StringComparer.OrdinalIgnoreCase)) continue;
            if (!string.IsNullOrWhiteSpace(b.CoverName))
                parts.Add(s.BreakCoveredBy.Replace("{name}", b.CoverName!));
            else if (!string.IsNullOrWhiteSpace(b.Name))
                parts.Add(b.Name + ": " + s.BreakOn);
            else
                parts.Add(s.BreakOn);
            break;
        }
        // The parts are joined with " · "; a table with neither presence nor a break gives null.
        return parts.Count > 0 ? string.Join(" · ", parts) : null;
    }

    /// <summary>
    /// Blank or unparseable input gives null. A string without an offset is taken as UTC, and the
    /// result is Unix milliseconds.
    /// </summary>
    public static long? ParseIsoMs(string? iso) {
        if (string.IsNullOrWhiteSpace(iso)) return null;
        return DateTimeOffset.TryParse(iso.Trim(), System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var d)
            ? d.ToUnixTimeMilliseconds() : null;
    }

    /// <summary>
    /// Only string-kind values are returned, so a number gives null, while an empty string is
    /// returned as is.
    /// </summary>
    private static string? Str(JsonObject? o, string key) =>
        o?[key] is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;

    /// <summary>
    /// Returns the value only when it is a JSON value readable as an int, and null otherwise.
    /// </summary>
    private static int? Int(JsonObject? o, string key) =>
        o?[key] is JsonValue v && v.TryGetValue<int>(out int n) ? n : null;

    private static double? Dbl(JsonObject? o, string key) =>
        o?[key] is JsonValue v && v.TryGetValue<double>(out double n) ? n : null;

    /// <summary>
    /// Blank strings become null, and other strings are trimmed.
    /// </summary>
    private static string? NonEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
