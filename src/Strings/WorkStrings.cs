/*
 * Looks up display text by key through one shared GarvoraStringTable, which is built from this
 * assembly, the literal name WeldeFen.Strings.WorkStrings and the tag "work". A module initializer
 * hands that table to GarvoraStrings.Register when the module loads; reading Table there also
 * forces the class's static fields to initialize. The parameterless properties call Table.Get with
 * a fixed key on every read. The methods pass their arguments to Table.Format as name-value pairs,
 * except QrNotConnected, which uses Table.FormatPositional. Each key literal is written out again
 * in the AllKeys array and as a constant in the nested Keys class, and no code checks that the
 * three copies agree.
 */
using System.Runtime.CompilerServices;
using Garvora.UI.Localization;

namespace WeldeFen.Strings;

/// <summary>
/// WeldeFen UI strings.
/// </summary>
public static class WorkStrings
{
    /// <summary>
    /// Created once during type initialization, before AllKeys, because static field initializers
    /// run in the order they are written. typeof(WorkStrings).Assembly pins the lookup to the
    /// assembly that defines this class, whichever assembly calls in. The second argument is a
    /// literal equal to the namespace plus the class name. Renaming either one leaves this string
    /// unchanged, so it has to be edited by hand to keep the two in step.
    /// </summary>
    public static readonly GarvoraStringTable Table = new(
        typeof(WorkStrings).Assembly,
        "WeldeFen.Strings.WorkStrings",
        "work");

    /// <summary>
    /// The runtime runs a [ModuleInitializer] method once, before other code in this module is
    /// reached. Such a method has to be static, parameterless, non-generic and return void, and it
    /// must be reachable from the module, which is why it is internal. Reading Table here triggers
    /// WorkStrings' static initialization, so the table exists when Register receives it. No code
    /// in the class calls this method. A manual call would pass the same instance to Register
    /// again, and what happens then is up to GarvoraStrings.
    /// </summary>
    [ModuleInitializer]
    internal static void RegisterTable() => GarvoraStrings.Register(Table);

    /// <summary>
    /// An expression-bodied property that calls Table.Get on every read and does not store the
    /// result, so callers see whatever Get returns at that moment. The literal "AppTitle" also
    /// appears in AllKeys and as Keys.AppTitle. Renaming the key means editing all three places,
    /// because nothing in the code links them.
    /// </summary>
    public static string AppTitle => Table.Get("AppTitle");
    /// <summary>
    /// SignIn and SignOut read separate keys. Changing the text stored under one does not affect
    /// the other, even though the two are used as a pair in name.
    /// </summary>
    public static string SignIn => Table.Get("SignIn");
    public static string SignOut => Table.Get("SignOut");
    /// <summary>
    /// Email and Password are plain Get lookups whose key matches the property name. When Get is
    /// given a key with no entry, its return value is decided inside GarvoraStringTable, not here.
    /// </summary>
    public static string Email => Table.Get("Email");
    public static string Password => Table.Get("Password");
    /// <summary>
    /// No argument is passed, so any variable detail has to be added by the caller, for example by
    /// concatenation. Use a Format-based member when a value needs to be placed inside the text.
    /// </summary>
    public static string InvalidCredentials => Table.Get("InvalidCredentials");
    /// <summary>
    /// SigningIn and SignIn differ only by two letters, and each reads its own key. Mixing them up
    /// at a call site still compiles and returns the other text.
    /// </summary>
    public static string SigningIn => Table.Get("SigningIn");
    /// <summary>
    /// NoOrders returns the text under the key "NoOrders". Any check for whether a list is empty
    /// belongs to the caller.
    /// </summary>
    public static string NoOrders => Table.Get("NoOrders");
    /// <summary>
    /// Refresh, Retry, TakingRetry, PosTakingRetry and PosOnlineRetry each read distinct keys, so
    /// each screen's label can be given different text without touching the others.
    /// </summary>
    public static string Refresh => Table.Get("Refresh");
    /// <summary>
    /// Live and Offline are two independent lookups. This class keeps no connection state and does
    /// not choose between them; the caller picks the property that fits its own state.
    /// </summary>
    public static string Live => Table.Get("Live");
    public static string Offline => Table.Get("Offline");
    public static string AuthFailed => Table.Get("AuthFailed");
    /// <summary>
    /// AllLocations and FilterAll read different keys, as does PosOnlineFilterAll further down.
    /// They are separate entries even where the texts might match.
    /// </summary>
    public static string AllLocations => Table.Get("AllLocations");
    public static string FilterAll => Table.Get("FilterAll");
    /// <summary>
    /// The Status-prefixed properties are one group of keys, separate from the State-prefixed group
    /// further down. For example, StatusPaid reads "StatusPaid" and StatePaid reads "StatePaid", so
    /// a status mapping must pick from the group it means.
    /// </summary>
    public static string StatusNew => Table.Get("StatusNew");
    public static string StatusInProgress => Table.Get("StatusInProgress");
    public static string StatusAwaitingPickup => Table.Get("StatusAwaitingPickup");
    public static string StatusPending => Table.Get("StatusPending");
    public static string StatusCompleted => Table.Get("StatusCompleted");
    public static string StatusCancelled => Table.Get("StatusCancelled");
    public static string StatusPaid => Table.Get("StatusPaid");
    /// <summary>
    /// MarkAsPaid is a separate key from StatusPaid, StatePaid, ActionMarkPaid, FlashMarkedPaid and
    /// PosMarkAsPaid. Changing the text for one of them leaves the others as they are.
    /// </summary>
    public static string MarkAsPaid => Table.Get("MarkAsPaid");
    public static string SendToKitchen => Table.Get("SendToKitchen");
    public static string MarkCompleted => Table.Get("MarkCompleted");
    public static string CancelOrder => Table.Get("CancelOrder");
    /// <summary>
    /// DismissWaiter, WaiterCalling and WaiterAcknowledged are fixed texts. Any table number or
    /// time must come from a Format-based member such as AnnounceWaiterCall.
    /// </summary>
    public static string DismissWaiter => Table.Get("DismissWaiter");
    public static string WaiterCalling => Table.Get("WaiterCalling");
    public static string WaiterAcknowledged => Table.Get("WaiterAcknowledged");
    public static string OutsideZone => Table.Get("OutsideZone");
    /// <summary>
    /// The Phone-prefixed properties take no arguments. Counts or totals shown next to them have to
    /// be formatted and placed by the caller.
    /// </summary>
    public static string PhoneNewCustomer => Table.Get("PhoneNewCustomer");
    public static string PhonePriorCompleted => Table.Get("PhonePriorCompleted");
    public static string PhoneLifetimeSpent => Table.Get("PhoneLifetimeSpent");
    public static string PhoneTotalAll => Table.Get("PhoneTotalAll");
    /// <summary>
    /// PaymentCash here and PosPaymentCash later read different keys. The same is true of
    /// PaymentOnline and PosPaymentOnline, so the two payment pickers can carry different wording.
    /// </summary>
    public static string PaymentCash => Table.Get("PaymentCash");
    public static string PaymentCardOnDelivery => Table.Get("PaymentCardOnDelivery");
    public static string PaymentOnline => Table.Get("PaymentOnline");
    public static string CourierNotesLabel => Table.Get("CourierNotesLabel");
    public static string CustomerNotesLabel => Table.Get("CustomerNotesLabel");
    public static string ScheduledForLabel => Table.Get("ScheduledForLabel");
    public static string AsapLabel => Table.Get("AsapLabel");
    public static string PickupSelfLabel => Table.Get("PickupSelfLabel");
    /// <summary>
    /// MinutesShort is a bare lookup with no number. Building a text such as 15 plus this unit is
    /// left to the caller, unlike TakingDishCookingTime, which passes the number into Format.
    /// </summary>
    public static string MinutesShort => Table.Get("MinutesShort");
    public static string OrderItems => Table.Get("OrderItems");
    public static string Total => Table.Get("Total");
    /// <summary>
    /// Unconfirmed reads a key of its own, separate from the PosPayCanonUnconfirmed and
    /// BillTransferUnconfirmed entries.
    /// </summary>
    public static string Unconfirmed => Table.Get("Unconfirmed");
    /// <summary>
    /// The property is named TableText, but it reads the key "Table". A property called Table would
    /// clash with the static field Table that every accessor here uses, because a class cannot
    /// declare two members with one name. AllKeys and Keys.Table keep the key spelled "Table".
    /// </summary>
    public static string TableText => Table.Get("Table");
    /// <summary>
    /// Confirm and Cancel are general-purpose keys. BillCancel, MyShiftCancel, PosCancel and
    /// PosTakingGuestAllergyCancel are separate entries, so changing this text does not relabel
    /// those buttons.
    /// </summary>
    public static string Confirm => Table.Get("Confirm");
    public static string Cancel => Table.Get("Cancel");
    /// <summary>
    /// ConfirmTitle, ConfirmCancelOrderMsg and ConfirmPaidMsg take no order details. Any order
    /// number a dialog shows has to be added by the caller.
    /// </summary>
    public static string ConfirmTitle => Table.Get("ConfirmTitle");
    public static string ConfirmCancelOrderMsg => Table.Get("ConfirmCancelOrderMsg");
    public static string ConfirmPaidMsg => Table.Get("ConfirmPaidMsg");
    /// <summary>
    /// The State-prefixed keys run from StateNew to StateCancelled and are matched by
    /// Action-prefixed keys from ActionAccept onward. Nothing here maps a state to its action; each
    /// property is a single lookup.
    /// </summary>
    public static string StateNew => Table.Get("StateNew");
    public static string StateAccepted => Table.Get("StateAccepted");
    public static string StatePreparing => Table.Get("StatePreparing");
    public static string StateReady => Table.Get("StateReady");
    public static string StateServed => Table.Get("StateServed");
    public static string StatePaid => Table.Get("StatePaid");
    public static string StateRejected => Table.Get("StateRejected");
    public static string StateCancelled => Table.Get("StateCancelled");
    public static string ActionAccept => Table.Get("ActionAccept");
    public static string ActionStartPreparing => Table.Get("ActionStartPreparing");
    public static string ActionMarkReady => Table.Get("ActionMarkReady");
    public static string ActionServe => Table.Get("ActionServe");
    public static string ActionMarkPaid => Table.Get("ActionMarkPaid");
    public static string ActionReject => Table.Get("ActionReject");
    public static string ActionCancel => Table.Get("ActionCancel");
    /// <summary>
    /// OrderNumber, LocationLabel and ItemsCount are label texts with no value. The number or count
    /// beside them is formatted elsewhere.
    /// </summary>
    public static string OrderNumber => Table.Get("OrderNumber");
    public static string LocationLabel => Table.Get("LocationLabel");
    public static string ItemsCount => Table.Get("ItemsCount");
    /// <summary>
    /// The Qr-prefixed properties from here to QrNotFound are plain lookups. QrNotConnected, which
    /// follows them, is the one that takes an argument.
    /// </summary>
    public static string SignInWithQr => Table.Get("SignInWithQr");
    public static string QrSignInTitle => Table.Get("QrSignInTitle");
    public static string QrCameraPermNeeded => Table.Get("QrCameraPermNeeded");
    public static string QrGrantPermission => Table.Get("QrGrantPermission");
    public static string QrEnterManually => Table.Get("QrEnterManually");
    public static string QrUseScanner => Table.Get("QrUseScanner");
    public static string QrEnterCodeTitle => Table.Get("QrEnterCodeTitle");
    public static string QrCodeLabel => Table.Get("QrCodeLabel");
    public static string QrPinLabel => Table.Get("QrPinLabel");
    public static string QrAlignHint => Table.Get("QrAlignHint");
    public static string QrPinRequired => Table.Get("QrPinRequired");
    public static string QrInvalidPin => Table.Get("QrInvalidPin");
    public static string QrExpired => Table.Get("QrExpired");
    public static string QrNotFound => Table.Get("QrNotFound");
    /// <summary>
    /// QrNotConnected is the only accessor in this class that calls FormatPositional rather than
    /// Format. It passes arg1 bare, with no name label. For example, QrNotConnected(5) becomes
    /// FormatPositional("QrNotConnected", 5) with the int boxed to object, so the resource text has
    /// to accept a positional value rather than a named one.
    /// </summary>
    public static string QrNotConnected(object arg1) => Table.FormatPositional("QrNotConnected", arg1);
    /// <summary>
    /// ErrorPrefix carries no error detail. Joining it to a message is up to the caller.
    /// </summary>
    public static string ErrorPrefix => Table.Get("ErrorPrefix");
    /// <summary>
    /// The Flash-prefixed properties are fixed texts. FlashItemPrefix, like ErrorPrefix, is a
    /// fragment that a caller combines with other text itself.
    /// </summary>
    public static string FlashSentToKitchen => Table.Get("FlashSentToKitchen");
    public static string FlashMarkedCompleted => Table.Get("FlashMarkedCompleted");
    public static string FlashMarkedPaid => Table.Get("FlashMarkedPaid");
    public static string FlashAwaitingPickup => Table.Get("FlashAwaitingPickup");
    public static string FlashOrderCancelled => Table.Get("FlashOrderCancelled");
    public static string FlashActionFailed => Table.Get("FlashActionFailed");
    public static string FlashPending => Table.Get("FlashPending");
    public static string FlashItemPrefix => Table.Get("FlashItemPrefix");
    /// <summary>
    /// ErrorFailedToLoadOrder, RefreshFailed and ErrorSignInFailed read separate keys. None of them
    /// takes an exception or code, so any detail has to be shown through another member.
    /// </summary>
    public static string ErrorFailedToLoadOrder => Table.Get("ErrorFailedToLoadOrder");
    public static string RefreshFailed => Table.Get("RefreshFailed");
    public static string Retry => Table.Get("Retry");
    public static string ErrorSignInFailed => Table.Get("ErrorSignInFailed");
    public static string ErrorNetwork => Table.Get("ErrorNetwork");
    public static string ErrorAdditionalStep => Table.Get("ErrorAdditionalStep");
    /// <summary>
    /// The Channel keys come in Name and Desc pairs: Service, Orders, Inventory, and later Calls
    /// and Ready. Each half is a separate lookup, so adding a channel means adding both properties
    /// and both keys in AllKeys and Keys.
    /// </summary>
    public static string ChannelServiceName => Table.Get("ChannelServiceName");
    public static string ChannelServiceDesc => Table.Get("ChannelServiceDesc");
    public static string ChannelOrdersName => Table.Get("ChannelOrdersName");
    public static string ChannelOrdersDesc => Table.Get("ChannelOrdersDesc");
    public static string ChannelInventoryName => Table.Get("ChannelInventoryName");
    public static string ChannelInventoryDesc => Table.Get("ChannelInventoryDesc");
    /// <summary>
    /// The Notif-prefixed properties in this block take no arguments. Titles that include a table
    /// or order number use NotifTableTitle and NotifOrderNumTitle further down.
    /// </summary>
    public static string NotifOrderFallback => Table.Get("NotifOrderFallback");
    public static string NotifWaiterCall => Table.Get("NotifWaiterCall");
    public static string NotifNewOrder => Table.Get("NotifNewOrder");
    public static string NotifOrderUpdate => Table.Get("NotifOrderUpdate");
    public static string NotifGuestCallsWaiter => Table.Get("NotifGuestCallsWaiter");
    public static string NotifSummaryItems => Table.Get("NotifSummaryItems");
    public static string NotifSummaryTotal => Table.Get("NotifSummaryTotal");
    public static string NotifOpenToView => Table.Get("NotifOpenToView");
    /// <summary>
    /// The Svc-prefixed keys are plain texts. This class holds no connection state and does not
    /// choose among Connected, Connecting and Reconnecting.
    /// </summary>
    public static string SvcWaitingForOrders => Table.Get("SvcWaitingForOrders");
    public static string SvcConnected => Table.Get("SvcConnected");
    public static string SvcConnecting => Table.Get("SvcConnecting");
    public static string SvcReconnecting => Table.Get("SvcReconnecting");
    public static string SvcSignInRequired => Table.Get("SvcSignInRequired");
    public static string NotifReorder => Table.Get("NotifReorder");
    public static string NotifLowStock => Table.Get("NotifLowStock");
    public static string NotifOpenPurchasing => Table.Get("NotifOpenPurchasing");
    /// <summary>
    /// Mine and MyTables are distinct keys, as are AllTables and AllLocations.
    /// </summary>
    public static string Mine => Table.Get("Mine");
    public static string Settings => Table.Get("Settings");
    public static string TabTables => Table.Get("TabTables");
    public static string TabOrders => Table.Get("TabOrders");
    /// <summary>
    /// NewOrder is the unprefixed key. PosNewOrder reads "PosNewOrder", so the same wording on both
    /// screens requires the same text under both keys.
    /// </summary>
    public static string NewOrder => Table.Get("NewOrder");
    public static string AllTables => Table.Get("AllTables");
    public static string MyTables => Table.Get("MyTables");
    public static string NoTables => Table.Get("NoTables");
    /// <summary>
    /// TableFree and NoTable read different keys from NoTables and from PosNoTable further down,
    /// and renaming one does not rename the others.
    /// </summary>
    public static string TableFree => Table.Get("TableFree");
    public static string AddItems => Table.Get("AddItems");
    public static string PayAndClose => Table.Get("PayAndClose");
    public static string MenuEmpty => Table.Get("MenuEmpty");
    public static string NoTable => Table.Get("NoTable");
    /// <summary>
    /// Stoplist and HasOptions are label texts with no item name. PosStoplist and PosHasOptions are
    /// separate keys for the same labels on the Pos-prefixed side.
    /// </summary>
    public static string Stoplist => Table.Get("Stoplist");
    public static string HasOptions => Table.Get("HasOptions");
    public static string Ticket => Table.Get("Ticket");
    public static string TicketEmpty => Table.Get("TicketEmpty");
    public static string AddonsLabel => Table.Get("AddonsLabel");
    public static string Quantity => Table.Get("Quantity");
    public static string AddToTicket => Table.Get("AddToTicket");
    public static string Payment => Table.Get("Payment");
    public static string PaymentMethod => Table.Get("PaymentMethod");
    public static string PaymentCard => Table.Get("PaymentCard");
    /// <summary>
    /// Tip, TipNone and TipCustom hold no amount. Any tip value must be formatted by the caller or
    /// passed through PosPaidSummary's tip argument.
    /// </summary>
    public static string Tip => Table.Get("Tip");
    public static string TipNone => Table.Get("TipNone");
    public static string TipCustom => Table.Get("TipCustom");
    public static string GrandTotal => Table.Get("GrandTotal");
    /// <summary>
    /// ShiftNoOpenWarning and ShiftChoosePrompt are fixed texts. ShiftAutoSelected, which follows,
    /// is the Format-based entry in this group.
    /// </summary>
    public static string ShiftNoOpenWarning => Table.Get("ShiftNoOpenWarning");
    public static string ShiftChoosePrompt => Table.Get("ShiftChoosePrompt");
    /// <summary>
    /// Passes one named pair to Format. For example, ShiftAutoSelected("Evening") becomes
    /// Format("ShiftAutoSelected", ("name", "Evening")). The parameter is object, so a number or
    /// null is passed through unchanged, and how it is turned into text is decided inside Format.
    /// </summary>
    public static string ShiftAutoSelected(object name) => Table.Format("ShiftAutoSelected",
        ("name", name));
    public static string ShiftCashierLabel => Table.Get("ShiftCashierLabel");
    /// <summary>
    /// FiscalPrinted, FiscalSkipped and FiscalFailed are three outcome texts with no detail
    /// argument. The Pos-prefixed trio further down reads its own keys.
    /// </summary>
    public static string FiscalPrinted => Table.Get("FiscalPrinted");
    public static string FiscalSkipped => Table.Get("FiscalSkipped");
    public static string FiscalFailed => Table.Get("FiscalFailed");
    public static string RoleLabel => Table.Get("RoleLabel");
    public static string Connection => Table.Get("Connection");
    public static string Uncategorized => Table.Get("Uncategorized");
    public static string ErrorNoLocation => Table.Get("ErrorNoLocation");
    public static string NotifOrderReady => Table.Get("NotifOrderReady");
    public static string ChannelCallsName => Table.Get("ChannelCallsName");
    public static string ChannelCallsDesc => Table.Get("ChannelCallsDesc");
    /// <summary>
    /// BrowsingNow and BrowsingNoTable are both fixed texts. Neither takes a table argument, so a
    /// table number has to be shown by other means.
    /// </summary>
    public static string BrowsingNow => Table.Get("BrowsingNow");
    public static string BrowsingNoTable => Table.Get("BrowsingNoTable");
    /// <summary>
    /// AppMode and the Mode-prefixed keys are labels and descriptions. The chosen mode is not
    /// stored in this class.
    /// </summary>
    public static string AppMode => Table.Get("AppMode");
    public static string ModeWaiter => Table.Get("ModeWaiter");
    public static string ModeMonitor => Table.Get("ModeMonitor");
    public static string ModeWaiterDesc => Table.Get("ModeWaiterDesc");
    public static string ModeMonitorDesc => Table.Get("ModeMonitorDesc");
    public static string ModePickerTitle => Table.Get("ModePickerTitle");
    /// <summary>
    /// The Scan-prefixed keys are fixed prompts and titles. Nothing here reads the scanned value.
    /// </summary>
    public static string ScanTable => Table.Get("ScanTable");
    public static string ScanTableTitle => Table.Get("ScanTableTitle");
    public static string ScanAlignHint => Table.Get("ScanAlignHint");
    public static string ScanNoOrderTitle => Table.Get("ScanNoOrderTitle");
    public static string ScanNoOrderMsg => Table.Get("ScanNoOrderMsg");
    public static string ScanStartNewOrder => Table.Get("ScanStartNewOrder");
    public static string ScanMultipleTitle => Table.Get("ScanMultipleTitle");
    /// <summary>
    /// The Voice and Key settings labels are fixed lookups. Key bindings are not stored here;
    /// KeyUnassigned is just the text for an empty binding.
    /// </summary>
    public static string VoiceSection => Table.Get("VoiceSection");
    public static string VoiceModeLabel => Table.Get("VoiceModeLabel");
    public static string VoiceModeHint => Table.Get("VoiceModeHint");
    public static string VoiceDndLabel => Table.Get("VoiceDndLabel");
    public static string VoiceDndHint => Table.Get("VoiceDndHint");
    public static string VoiceVolumeLabel => Table.Get("VoiceVolumeLabel");
    public static string VoiceKeysLabel => Table.Get("VoiceKeysLabel");
    public static string VoiceKeysHint => Table.Get("VoiceKeysHint");
    public static string VoiceKeyBindingsTitle => Table.Get("VoiceKeyBindingsTitle");
    public static string KeyPushToTalk => Table.Get("KeyPushToTalk");
    public static string KeyRepeat => Table.Get("KeyRepeat");
    public static string KeyNextAnnouncement => Table.Get("KeyNextAnnouncement");
    public static string KeyPressPrompt => Table.Get("KeyPressPrompt");
    public static string KeyUnassigned => Table.Get("KeyUnassigned");
    public static string KeyTapToBind => Table.Get("KeyTapToBind");
    /// <summary>
    /// The Device-prefixed keys come in label and Hint pairs, each a separate lookup, so a new
    /// setting needs both keys added in all three places.
    /// </summary>
    public static string DeviceSection => Table.Get("DeviceSection");
    public static string DeviceAutostart => Table.Get("DeviceAutostart");
    public static string DeviceAutostartHint => Table.Get("DeviceAutostartHint");
    public static string DeviceWifiKeepAlive => Table.Get("DeviceWifiKeepAlive");
    public static string DeviceWifiKeepAliveHint => Table.Get("DeviceWifiKeepAliveHint");
    public static string DeviceBackgroundMode => Table.Get("DeviceBackgroundMode");
    public static string DeviceBackgroundModeHint => Table.Get("DeviceBackgroundModeHint");
    /// <summary>
    /// VoiceNoOrder is a plain lookup. The Voice members below it that take arguments use Format
    /// with named pairs.
    /// </summary>
    public static string VoiceNoOrder => Table.Get("VoiceNoOrder");
    /// <summary>
    /// Wraps the item argument as ("item", item). For example, VoiceItemNotFound("soup") becomes
    /// Format("VoiceItemNotFound", ("item", "soup")); the label "item" is fixed here and does not
    /// depend on the parameter's name.
    /// </summary>
    public static string VoiceItemNotFound(object item) => Table.Format("VoiceItemNotFound",
        ("item", item));
    /// <summary>
    /// The same single "item" pair as VoiceItemNotFound under another key. VoiceAddedQty is the
    /// variant that also carries a count.
    /// </summary>
    public static string VoiceAdded(object item) => Table.Format("VoiceAdded",
        ("item", item));
    /// <summary>
    /// Sends two pairs in parameter order: quantity first, then item. For example, VoiceAddedQty(2,
    /// "tea") becomes Format("VoiceAddedQty", ("qty", 2), ("item", "tea")). Swapping the arguments
    /// at a call site would label the number as the item, and the compiler would not catch it,
    /// because both parameters are object.
    /// </summary>
    public static string VoiceAddedQty(object qty, object item) => Table.Format("VoiceAddedQty",
        ("qty", qty),
        ("item", item));
    /// <summary>
    /// VoiceRemoved takes a single item and no quantity. Removing several units at once has no
    /// count slot in this member.
    /// </summary>
    public static string VoiceRemoved(object item) => Table.Format("VoiceRemoved",
        ("item", item));
    public static string VoiceMarkedReady => Table.Get("VoiceMarkedReady");
    public static string VoiceOrderEmpty => Table.Get("VoiceOrderEmpty");
    /// <summary>
    /// The parameter table differs from the field Table only in case. C# names are case-sensitive,
    /// so Table.Format still resolves to the static field. items is one object, so a list has to be
    /// turned into a single value before the call.
    /// </summary>
    public static string VoiceReadOrder(object table, object items) => Table.Format("VoiceReadOrder",
        ("table", table),
        ("items", items));
    public static string VoiceNoReadyTables => Table.Get("VoiceNoReadyTables");
    /// <summary>
    /// tables is a single object. With several ready tables, the caller has to join them into one
    /// value first. VoiceNoReadyTables is the separate plain text for none.
    /// </summary>
    public static string VoiceReadyTables(object tables) => Table.Format("VoiceReadyTables",
        ("tables", tables));
    /// <summary>
    /// VoiceAskQty carries only the item. The quantity reply is handled elsewhere.
    /// </summary>
    public static string VoiceAskQty(object item) => Table.Format("VoiceAskQty",
        ("item", item));
    /// <summary>
    /// Passes item and options as two pairs. options is one object, so a set of choices has to
    /// arrive already combined.
    /// </summary>
    public static string VoiceWhichItem(object item, object options) => Table.Format("VoiceWhichItem",
        ("item", item),
        ("options", options));
    /// <summary>
    /// AnnounceReady and AnnounceReadyNudge take the same (table, dish) pairs but read different
    /// keys. The caller decides which wording to use; this class keeps no count of repeats.
    /// </summary>
    public static string AnnounceReady(object table, object dish) => Table.Format("AnnounceReady",
        ("table", table),
        ("dish", dish));
    public static string AnnounceReadyNudge(object table, object dish) => Table.Format("AnnounceReadyNudge",
        ("table", table),
        ("dish", dish));
    /// <summary>
    /// AnnounceNewOrder formats a table. AnnounceNewOrderNoTable is the plain variant for the case
    /// with no table, and choosing between them is up to the caller.
    /// </summary>
    public static string AnnounceNewOrder(object table) => Table.Format("AnnounceNewOrder",
        ("table", table));
    public static string AnnounceNewOrderNoTable => Table.Get("AnnounceNewOrderNoTable");
    /// <summary>
    /// AnnounceWaiterCall carries only the table. AnnounceWaiterCallReason further down adds a
    /// reason pair under its own key.
    /// </summary>
    public static string AnnounceWaiterCall(object table) => Table.Format("AnnounceWaiterCall",
        ("table", table));
    /// <summary>
    /// SettingsNotifyAll and its Hint are a label pair with no state. The setting's value is stored
    /// elsewhere.
    /// </summary>
    public static string SettingsNotifyAll => Table.Get("SettingsNotifyAll");
    public static string SettingsNotifyAllHint => Table.Get("SettingsNotifyAllHint");
    public static string ChannelReadyName => Table.Get("ChannelReadyName");
    public static string ChannelReadyDesc => Table.Get("ChannelReadyDesc");
    /// <summary>
    /// NotifTableTitle labels its value "table", while NotifOrderNumTitle and NotifOrderReadyNum
    /// label theirs "num". A resource text has to use the label its method sends.
    /// </summary>
    public static string NotifTableTitle(object table) => Table.Format("NotifTableTitle",
        ("table", table));
    public static string NotifOrderNumTitle(object num) => Table.Format("NotifOrderNumTitle",
        ("num", num));
    /// <summary>
    /// NotifReadyItems takes items as one object under "items", so several items need to be
    /// combined before the call.
    /// </summary>
    public static string NotifReadyItems(object items) => Table.Format("NotifReadyItems",
        ("items", items));
    public static string NotifOrderReadyNum(object num) => Table.Format("NotifOrderReadyNum",
        ("num", num));
    /// <summary>
    /// The CallReason keys are fixed texts. A caller can pass one of them as the reason argument of
    /// AnnounceWaiterCallReason, since that parameter accepts any object.
    /// </summary>
    public static string CallReasonBill => Table.Get("CallReasonBill");
    public static string CallReasonWater => Table.Get("CallReasonWater");
    public static string CallReasonMenuHelp => Table.Get("CallReasonMenuHelp");
    public static string CallReasonOther => Table.Get("CallReasonOther");
    /// <summary>
    /// AttentionTitle, AttentionGoing and AttentionOpen are fixed texts. The counts and waits
    /// beside them come from the three Format members that follow.
    /// </summary>
    public static string AttentionTitle => Table.Get("AttentionTitle");
    public static string AttentionGoing => Table.Get("AttentionGoing");
    public static string AttentionOpen => Table.Get("AttentionOpen");
    /// <summary>
    /// AttentionWaitingSec and AttentionWaitingMin each pass n unchanged and do no unit conversion.
    /// For a 90-second wait, the caller either passes 90 here or converts to 1 or 2 for the Min
    /// variant. Passing 90 to the Min variant would show 90.
    /// </summary>
    public static string AttentionWaitingSec(object n) => Table.Format("AttentionWaitingSec",
        ("n", n));
    public static string AttentionWaitingMin(object n) => Table.Format("AttentionWaitingMin",
        ("n", n));
    /// <summary>
    /// AttentionReadyCount passes its count as "n" with no rules about plural forms. Any handling
    /// of 1 versus 5 depends on the resource text and on Format.
    /// </summary>
    public static string AttentionReadyCount(object n) => Table.Format("AttentionReadyCount",
        ("n", n));
    /// <summary>
    /// Two pairs, table then reason. reason is object, so a caller can pass a text from
    /// CallReasonBill and the others, or anything else.
    /// </summary>
    public static string AnnounceWaiterCallReason(object table, object reason) => Table.Format("AnnounceWaiterCallReason",
        ("table", table),
        ("reason", reason));
    /// <summary>
    /// SyncedSecondsAgo and SyncedMinutesAgo mirror the Attention pair: the caller computes the
    /// elapsed value and picks the unit. For example, 150 seconds could be passed as 150 here, or
    /// as 2 or 3 to SyncedMinutesAgo, depending on the caller's rounding.
    /// </summary>
    public static string SyncedSecondsAgo(object n) => Table.Format("SyncedSecondsAgo",
        ("n", n));
    public static string SyncedMinutesAgo(object n) => Table.Format("SyncedMinutesAgo",
        ("n", n));
    /// <summary>
    /// FloorTableMine is a fixed text. The Floor members below with a count pass it as "n".
    /// </summary>
    public static string FloorTableMine => Table.Get("FloorTableMine");
    /// <summary>
    /// FloorTableOrdersCount and FloorTableReady each send a single "n". The two counts are
    /// independent, so showing both takes two calls.
    /// </summary>
    public static string FloorTableOrdersCount(object n) => Table.Format("FloorTableOrdersCount",
        ("n", n));
    public static string FloorTableReady(object n) => Table.Format("FloorTableReady",
        ("n", n));
    public static string FloorTablesLoadFailed => Table.Get("FloorTablesLoadFailed");
    /// <summary>
    /// FloorTableOrdersTitle labels its argument "table", which differs from the "n" used by the
    /// other Floor counts nearby.
    /// </summary>
    public static string FloorTableOrdersTitle(object table) => Table.Format("FloorTableOrdersTitle",
        ("table", table));
    public static string FloorTableNewOrderHere => Table.Get("FloorTableNewOrderHere");
    /// <summary>
    /// Sends time first, then n. For example, FloorTableReservation("19:30", 4) gives
    /// Format("FloorTableReservation", ("time", "19:30"), ("n", 4)). The time value arrives as the
    /// caller formatted it, because this method does no time formatting.
    /// </summary>
    public static string FloorTableReservation(object time, object n) => Table.Format("FloorTableReservation",
        ("time", time),
        ("n", n));
    /// <summary>
    /// FloorToServeTitle, FloorServeAllReady and FloorServedUndoMsg all take a single count "n"
    /// under different keys. The count shown in an undo message has to be the one the caller
    /// recorded for that action.
    /// </summary>
    public static string FloorToServeTitle(object n) => Table.Format("FloorToServeTitle",
        ("n", n));
    public static string FloorServedAction => Table.Get("FloorServedAction");
    public static string FloorServeAllReady(object n) => Table.Format("FloorServeAllReady",
        ("n", n));
    public static string FloorServedUndoMsg(object n) => Table.Format("FloorServedUndoMsg",
        ("n", n));
    /// <summary>
    /// FloorUndoAction through FloorCancelItemAction are fixed button and message texts, with no
    /// item or order named in them.
    /// </summary>
    public static string FloorUndoAction => Table.Get("FloorUndoAction");
    public static string FloorItemCancelledMsg => Table.Get("FloorItemCancelledMsg");
    public static string FloorStepBackAction => Table.Get("FloorStepBackAction");
    public static string FloorMoreActions => Table.Get("FloorMoreActions");
    public static string FloorCancelItemAction => Table.Get("FloorCancelItemAction");
    /// <summary>
    /// FloorConfirmCancelCookingItem takes no item name, so a confirmation naming the dish would
    /// need a different member.
    /// </summary>
    public static string FloorConfirmCancelCookingItem => Table.Get("FloorConfirmCancelCookingItem");
    public static string FloorTakeOrderAction => Table.Get("FloorTakeOrderAction");
    /// <summary>
    /// FloorOrderWaiterLabel wraps one value as "name". A null name still goes to Format; nothing
    /// here substitutes a placeholder.
    /// </summary>
    public static string FloorOrderWaiterLabel(object name) => Table.Format("FloorOrderWaiterLabel",
        ("name", name));
    /// <summary>
    /// FloorFlashOrderTaken, FloorCancelOrderAskManager and FloorGotIt are fixed texts.
    /// </summary>
    public static string FloorFlashOrderTaken => Table.Get("FloorFlashOrderTaken");
    public static string FloorCancelOrderAskManager => Table.Get("FloorCancelOrderAskManager");
    public static string FloorGotIt => Table.Get("FloorGotIt");
    /// <summary>
    /// TakingMenuFromCache formats a time. TakingMenuFromCacheNoTime is the plain variant, and the
    /// caller chooses between them when no time is known.
    /// </summary>
    public static string TakingMenuFromCache(object time) => Table.Format("TakingMenuFromCache",
        ("time", time));
    public static string TakingMenuFromCacheNoTime => Table.Get("TakingMenuFromCacheNoTime");
    /// <summary>
    /// TakingMenuLoadFailed and TakingRetry read keys separate from PosTakingMenuLoadFailed and
    /// PosTakingRetry.
    /// </summary>
    public static string TakingMenuLoadFailed => Table.Get("TakingMenuLoadFailed");
    public static string TakingRetry => Table.Get("TakingRetry");
    /// <summary>
    /// TakingDraftAppendTitle labels its value "num", while TakingSendNew, which follows, labels
    /// its count "n". The resource texts have to use these exact labels.
    /// </summary>
    public static string TakingDraftAppendTitle(object num) => Table.Format("TakingDraftAppendTitle",
        ("num", num));
    public static string TakingSendNew(object n) => Table.Format("TakingSendNew",
        ("n", n));
    /// <summary>
    /// TakingSending and TakingDraftNewBlock are plain texts. TakingDraftSentBlock and
    /// TakingDraftUnsent each format one count.
    /// </summary>
    public static string TakingSending => Table.Get("TakingSending");
    public static string TakingDraftNewBlock => Table.Get("TakingDraftNewBlock");
    /// <summary>
    /// TakingDraftSentBlock and TakingDraftUnsent both pass "n". The caller supplies the count for
    /// each, since this class keeps no draft state.
    /// </summary>
    public static string TakingDraftSentBlock(object n) => Table.Format("TakingDraftSentBlock",
        ("n", n));
    public static string TakingDraftUnsent(object n) => Table.Format("TakingDraftUnsent",
        ("n", n));
    /// <summary>
    /// The TakingLineStatus keys are five separate texts. Mapping a line's status to one of them is
    /// up to the caller.
    /// </summary>
    public static string TakingLineStatusNew => Table.Get("TakingLineStatusNew");
    public static string TakingLineStatusPreparing => Table.Get("TakingLineStatusPreparing");
    public static string TakingLineStatusReady => Table.Get("TakingLineStatusReady");
    public static string TakingLineStatusServed => Table.Get("TakingLineStatusServed");
    public static string TakingLineStatusCancelled => Table.Get("TakingLineStatusCancelled");
    /// <summary>
    /// TakingDraftBannerTitle and TakingDraftBannerAppend are plain texts. TakingDraftBannerTable
    /// and TakingDraftBannerItems each format one value.
    /// </summary>
    public static string TakingDraftBannerTitle => Table.Get("TakingDraftBannerTitle");
    /// <summary>
    /// TakingDraftBannerTable sends "table". TakingDraftBannerItems, two lines below, sends "n".
    /// </summary>
    public static string TakingDraftBannerTable(object table) => Table.Format("TakingDraftBannerTable",
        ("table", table));
    public static string TakingDraftBannerAppend => Table.Get("TakingDraftBannerAppend");
    public static string TakingDraftBannerItems(object n) => Table.Format("TakingDraftBannerItems",
        ("n", n));
    /// <summary>
    /// TakingDraftContinue, TakingDraftDelete and TakingDraftDeleteAction are three separate keys,
    /// so a button and a menu entry can be worded differently.
    /// </summary>
    public static string TakingDraftContinue => Table.Get("TakingDraftContinue");
    public static string TakingDraftDelete => Table.Get("TakingDraftDelete");
    public static string TakingDraftDeleteAction => Table.Get("TakingDraftDeleteAction");
    /// <summary>
    /// TakingDraftDeleteConfirmTitle and TakingDraftDeleteConfirmText take no draft details.
    /// </summary>
    public static string TakingDraftDeleteConfirmTitle => Table.Get("TakingDraftDeleteConfirmTitle");
    public static string TakingDraftDeleteConfirmText => Table.Get("TakingDraftDeleteConfirmText");
    /// <summary>
    /// TakingLineRemoved wraps the removed line's name as "name". TakingUndo is the separate plain
    /// label that goes beside it.
    /// </summary>
    public static string TakingLineRemoved(object name) => Table.Format("TakingLineRemoved",
        ("name", name));
    public static string TakingUndo => Table.Get("TakingUndo");
    /// <summary>
    /// The TakingLineNote keys are dialog texts only. The note's content does not pass through this
    /// class.
    /// </summary>
    public static string TakingLineNoteTitle => Table.Get("TakingLineNoteTitle");
    public static string TakingLineNoteAdd => Table.Get("TakingLineNoteAdd");
    public static string TakingLineNoteHint => Table.Get("TakingLineNoteHint");
    public static string TakingLineNoteApply => Table.Get("TakingLineNoteApply");
    public static string TakingLineNoteClear => Table.Get("TakingLineNoteClear");
    /// <summary>
    /// TakingOrderNotesLabel and the TakingNotePreset keys are fixed texts. A preset's text, once
    /// read, is just a string and is not tied back to its key.
    /// </summary>
    public static string TakingOrderNotesLabel => Table.Get("TakingOrderNotesLabel");
    public static string TakingNotePresetNoOnion => Table.Get("TakingNotePresetNoOnion");
    public static string TakingNotePresetNoGarlic => Table.Get("TakingNotePresetNoGarlic");
    public static string TakingNotePresetSpicier => Table.Get("TakingNotePresetSpicier");
    public static string TakingNotePresetNotSpicy => Table.Get("TakingNotePresetNotSpicy");
    public static string TakingNotePresetSauceAside => Table.Get("TakingNotePresetSauceAside");
    public static string TakingNotePresetTakeaway => Table.Get("TakingNotePresetTakeaway");
    /// <summary>
    /// TakingOfflineQueueBar, TakingOfflineQueueBarOnline and TakingOfflineQueueBarNoAccess each
    /// format one count "n" under different keys. The caller decides which state applies, because
    /// nothing here checks connectivity or access.
    /// </summary>
    public static string TakingOfflineQueueBar(object n) => Table.Format("TakingOfflineQueueBar",
        ("n", n));
    public static string TakingOfflineQueueBarOnline(object n) => Table.Format("TakingOfflineQueueBarOnline",
        ("n", n));
    public static string TakingOfflineQueueBarNoAccess(object n) => Table.Format("TakingOfflineQueueBarNoAccess",
        ("n", n));
    /// <summary>
    /// Sends order then reason. order is a single object, so a caller can pass the text returned by
    /// TakingOfflineStuckOrder or TakingOfflineStuckTableOrder, or any other value.
    /// </summary>
    public static string TakingOfflineStuck(object order, object reason) => Table.Format("TakingOfflineStuck",
        ("order", order),
        ("reason", reason));
    public static string TakingOfflineStuckOrder(object @ref) => Table.Format("TakingOfflineStuckOrder",
        ("ref", @ref));
    /// <summary>
    /// Sends table then ref. For example, TakingOfflineStuckTableOrder(7, "A12") becomes
    /// Format("TakingOfflineStuckTableOrder", ("table", 7), ("ref", "A12")).
    /// </summary>
    public static string TakingOfflineStuckTableOrder(object table, object @ref) => Table.Format("TakingOfflineStuckTableOrder",
        ("table", table),
        ("ref", @ref));
    /// <summary>
    /// TakingOfflineStuckRetry, TakingOfflineStuckDelete and TakingOfflineStuckDeleteTitle are
    /// plain texts. TakingOfflineStuckDeleteText is the one that names the order.
    /// </summary>
    public static string TakingOfflineStuckRetry => Table.Get("TakingOfflineStuckRetry");
    public static string TakingOfflineStuckDelete => Table.Get("TakingOfflineStuckDelete");
    public static string TakingOfflineStuckDeleteTitle => Table.Get("TakingOfflineStuckDeleteTitle");
    /// <summary>
    /// TakingOfflineStuckDeleteText labels its value "order", the same label TakingOfflineStuck
    /// uses. The same order value can therefore feed both texts.
    /// </summary>
    public static string TakingOfflineStuckDeleteText(object order) => Table.Format("TakingOfflineStuckDeleteText",
        ("order", order));
    public static string TakingOfflineStuckDeleteKeep => Table.Get("TakingOfflineStuckDeleteKeep");
    /// <summary>
    /// TakingGuestsLabel and TakingGuestChip both pass a single "n". A guest count and a guest
    /// index both arrive as that one value, and the caller decides which one it is.
    /// </summary>
    public static string TakingGuestsLabel(object n) => Table.Format("TakingGuestsLabel",
        ("n", n));
    /// <summary>
    /// TakingGuestsFewer, TakingGuestsMore, TakingGuestAll and TakingGuestNone are fixed texts. No
    /// limits on the guest count are enforced here.
    /// </summary>
    public static string TakingGuestsFewer => Table.Get("TakingGuestsFewer");
    public static string TakingGuestsMore => Table.Get("TakingGuestsMore");
    public static string TakingGuestAll => Table.Get("TakingGuestAll");
    public static string TakingGuestChip(object n) => Table.Format("TakingGuestChip",
        ("n", n));
    public static string TakingGuestNone => Table.Get("TakingGuestNone");
    /// <summary>
    /// TakingCourseLabel formats a course number as "n". TakingCourseHeld is a plain text shown
    /// separately.
    /// </summary>
    public static string TakingCourseLabel(object n) => Table.Format("TakingCourseLabel",
        ("n", n));
    public static string TakingCourseHeld => Table.Get("TakingCourseHeld");
    /// <summary>
    /// The TakingDish keys without arguments are section labels. The nutrition values come in
    /// through the Format members that follow.
    /// </summary>
    public static string TakingDishInfo => Table.Get("TakingDishInfo");
    public static string TakingDishAdd => Table.Get("TakingDishAdd");
    public static string TakingDishAllergens => Table.Get("TakingDishAllergens");
    public static string TakingDishNutrition => Table.Get("TakingDishNutrition");
    /// <summary>
    /// TakingDishKcal, TakingDishProteins, TakingDishFats, TakingDishCarbs and
    /// TakingDishCookingTime each pass one value as "n" with no rounding or unit added here. A
    /// value such as 12.5 arrives at Format as a boxed double.
    /// </summary>
    public static string TakingDishKcal(object n) => Table.Format("TakingDishKcal",
        ("n", n));
    public static string TakingDishProteins(object n) => Table.Format("TakingDishProteins",
        ("n", n));
    public static string TakingDishFats(object n) => Table.Format("TakingDishFats",
        ("n", n));
    public static string TakingDishCarbs(object n) => Table.Format("TakingDishCarbs",
        ("n", n));
    public static string TakingDishCookingTime(object n) => Table.Format("TakingDishCookingTime",
        ("n", n));
    /// <summary>
    /// TakingDishSpecs and TakingDishIncludes are labels only.
    /// </summary>
    public static string TakingDishSpecs => Table.Get("TakingDishSpecs");
    public static string TakingDishIncludes => Table.Get("TakingDishIncludes");
    /// <summary>
    /// SyncPaymentUncertain and SyncJournalWriteFailed are fixed texts with no order or amount.
    /// </summary>
    public static string SyncPaymentUncertain => Table.Get("SyncPaymentUncertain");
    public static string SyncJournalWriteFailed => Table.Get("SyncJournalWriteFailed");
    /// <summary>
    /// SyncCheckingPayment and SyncFailed each pass one count "n".
    /// </summary>
    public static string SyncCheckingPayment(object n) => Table.Format("SyncCheckingPayment",
        ("n", n));
    public static string SyncFailed(object n) => Table.Format("SyncFailed",
        ("n", n));
    /// <summary>
    /// SyncAcknowledge, SyncDiscard and SyncKeep are three separate button keys.
    /// </summary>
    public static string SyncAcknowledge => Table.Get("SyncAcknowledge");
    public static string SyncDiscard => Table.Get("SyncDiscard");
    /// <summary>
    /// SyncDiscardConfirm labels its argument "order", matching the label in
    /// TakingOfflineStuckDeleteText.
    /// </summary>
    public static string SyncDiscardConfirm(object order) => Table.Format("SyncDiscardConfirm",
        ("order", order));
    public static string SyncKeep => Table.Get("SyncKeep");
    public static string SyncEditPending => Table.Get("SyncEditPending");
    /// <summary>
    /// SyncCopyFrom passes "time" as given. Formatting a date or time value is left to Format or to
    /// the caller.
    /// </summary>
    public static string SyncCopyFrom(object time) => Table.Format("SyncCopyFrom",
        ("time", time));
    public static string SyncLoadFailed => Table.Get("SyncLoadFailed");
    /// <summary>
    /// The SyncShift keys are fixed status texts.
    /// </summary>
    public static string SyncShiftPendingSync => Table.Get("SyncShiftPendingSync");
    public static string SyncShiftCloseOffline => Table.Get("SyncShiftCloseOffline");
    public static string SyncShiftClosedPendingZ => Table.Get("SyncShiftClosedPendingZ");
    /// <summary>
    /// Sends n then time. For example, SyncHealthQueue(3, "10:05") becomes
    /// Format("SyncHealthQueue", ("n", 3), ("time", "10:05")).
    /// </summary>
    public static string SyncHealthQueue(object n, object time) => Table.Format("SyncHealthQueue",
        ("n", n),
        ("time", time));
    /// <summary>
    /// SyncHealthMoney takes an already combined money value under "money". SyncHealthMoneyUnknown
    /// instead takes a count "n", so the two are not interchangeable at a call site.
    /// </summary>
    public static string SyncHealthMoney(object money) => Table.Format("SyncHealthMoney",
        ("money", money));
    public static string SyncHealthMoneyUnknown(object n) => Table.Format("SyncHealthMoneyUnknown",
        ("n", n));
    /// <summary>
    /// SyncHealthUncertain and SyncHealthBridge each pass a single count.
    /// </summary>
    public static string SyncHealthUncertain(object n) => Table.Format("SyncHealthUncertain",
        ("n", n));
    public static string SyncHealthBridge(object n) => Table.Format("SyncHealthBridge",
        ("n", n));
    /// <summary>
    /// SyncHealthWindow sends exp then until, two values with no check of their order.
    /// SyncHealthWindowUnknown is the plain variant for when neither is available.
    /// </summary>
    public static string SyncHealthWindow(object exp, object until) => Table.Format("SyncHealthWindow",
        ("exp", exp),
        ("until", until));
    public static string SyncHealthWindowUnknown => Table.Get("SyncHealthWindowUnknown");
    /// <summary>
    /// SyncHealthWindowClosed and SyncHealthRenew both label their value "date".
    /// </summary>
    public static string SyncHealthWindowClosed(object date) => Table.Format("SyncHealthWindowClosed",
        ("date", date));
    public static string SyncHealthRenew(object date) => Table.Format("SyncHealthRenew",
        ("date", date));
    /// <summary>
    /// SyncHealthStorageLow and SyncHealthIncomplete are fixed texts.
    /// </summary>
    public static string SyncHealthStorageLow => Table.Get("SyncHealthStorageLow");
    public static string SyncHealthIncomplete => Table.Get("SyncHealthIncomplete");
    /// <summary>
    /// SyncHealthLastCloud passes "time". SyncHealthLastCloudUnknown is its plain variant.
    /// </summary>
    public static string SyncHealthLastCloud(object time) => Table.Format("SyncHealthLastCloud",
        ("time", time));
    public static string SyncHealthLastCloudUnknown => Table.Get("SyncHealthLastCloudUnknown");
    /// <summary>
    /// The Pos-prefixed properties read their own keys even where an unprefixed property with the
    /// same tail exists. For example, PosNewOrder reads "PosNewOrder" and NewOrder reads
    /// "NewOrder", so the two can hold different texts.
    /// </summary>
    public static string PosNewOrder => Table.Get("PosNewOrder");
    public static string PosAddItems => Table.Get("PosAddItems");
    public static string PosCancel => Table.Get("PosCancel");
    public static string PosNoTable => Table.Get("PosNoTable");
    public static string PosMenuEmpty => Table.Get("PosMenuEmpty");
    public static string PosStoplist => Table.Get("PosStoplist");
    public static string PosHasOptions => Table.Get("PosHasOptions");
    public static string PosTicket => Table.Get("PosTicket");
    public static string PosTicketEmpty => Table.Get("PosTicketEmpty");
    public static string PosSendToKitchen => Table.Get("PosSendToKitchen");
    public static string PosTotal => Table.Get("PosTotal");
    public static string PosAddonsLabel => Table.Get("PosAddonsLabel");
    public static string PosQuantity => Table.Get("PosQuantity");
    public static string PosAddToTicket => Table.Get("PosAddToTicket");
    public static string PosPayment => Table.Get("PosPayment");
    public static string PosPaymentMethod => Table.Get("PosPaymentMethod");
    /// <summary>
    /// PosPaymentCash, PosPaymentCard and PosPaymentOnline are three separate lookups.
    /// PaymentCardOnDelivery has no Pos-prefixed key in this class.
    /// </summary>
    public static string PosPaymentCash => Table.Get("PosPaymentCash");
    public static string PosPaymentCard => Table.Get("PosPaymentCard");
    public static string PosPaymentOnline => Table.Get("PosPaymentOnline");
    public static string PosTip => Table.Get("PosTip");
    public static string PosTipNone => Table.Get("PosTipNone");
    public static string PosTipCustom => Table.Get("PosTipCustom");
    public static string PosGrandTotal => Table.Get("PosGrandTotal");
    public static string PosMarkAsPaid => Table.Get("PosMarkAsPaid");
    public static string PosShiftNoOpenWarning => Table.Get("PosShiftNoOpenWarning");
    public static string PosShiftChoosePrompt => Table.Get("PosShiftChoosePrompt");
    /// <summary>
    /// PosShiftAutoSelected mirrors ShiftAutoSelected with the same "name" label but under its own
    /// key.
    /// </summary>
    public static string PosShiftAutoSelected(object name) => Table.Format("PosShiftAutoSelected",
        ("name", name));
    public static string PosShiftCashierLabel => Table.Get("PosShiftCashierLabel");
    public static string PosUncategorized => Table.Get("PosUncategorized");
    public static string PosErrorNoLocation => Table.Get("PosErrorNoLocation");
    public static string PosFlashActionFailed => Table.Get("PosFlashActionFailed");
    /// <summary>
    /// PosFiscalPrinted, PosFiscalSkipped and PosFiscalFailed are fixed outcome texts.
    /// PosFiscalViaLanSuffix further down is a fragment that the caller appends.
    /// </summary>
    public static string PosFiscalPrinted => Table.Get("PosFiscalPrinted");
    public static string PosFiscalSkipped => Table.Get("PosFiscalSkipped");
    public static string PosFiscalFailed => Table.Get("PosFiscalFailed");
    /// <summary>
    /// PosCharge, PosSearch and PosAllCategories are plain labels.
    /// </summary>
    public static string PosCharge => Table.Get("PosCharge");
    public static string PosSearch => Table.Get("PosSearch");
    public static string PosAllCategories => Table.Get("PosAllCategories");
    /// <summary>
    /// The PosView and PosMode keys are labels for choices. The chosen view or mode is not stored
    /// here.
    /// </summary>
    public static string PosViewLabel => Table.Get("PosViewLabel");
    public static string PosViewList => Table.Get("PosViewList");
    public static string PosViewTiles => Table.Get("PosViewTiles");
    public static string PosModeLabel => Table.Get("PosModeLabel");
    public static string PosModeTable => Table.Get("PosModeTable");
    public static string PosModeCounter => Table.Get("PosModeCounter");
    public static string PosFiscalViaLanSuffix => Table.Get("PosFiscalViaLanSuffix");
    /// <summary>
    /// The PosShift and PosOpen/PosClose keys are dialog texts. The opening float and counted cash
    /// values do not pass through these properties.
    /// </summary>
    public static string PosShiftSection => Table.Get("PosShiftSection");
    public static string PosShiftManagement => Table.Get("PosShiftManagement");
    public static string PosOpenShift => Table.Get("PosOpenShift");
    public static string PosOpenShiftTitle => Table.Get("PosOpenShiftTitle");
    public static string PosCloseShift => Table.Get("PosCloseShift");
    public static string PosCloseShiftTitle => Table.Get("PosCloseShiftTitle");
    public static string PosConfirmClose => Table.Get("PosConfirmClose");
    public static string PosOpeningFloat => Table.Get("PosOpeningFloat");
    public static string PosOpeningFloatHint => Table.Get("PosOpeningFloatHint");
    public static string PosCountedCash => Table.Get("PosCountedCash");
    public static string PosCountedCashHint => Table.Get("PosCountedCashHint");
    /// <summary>
    /// PosExpectedCash, PosShortage, PosOverage and PosExactMatch are labels only. Working out the
    /// difference between counted and expected cash happens outside this class.
    /// </summary>
    public static string PosExpectedCash => Table.Get("PosExpectedCash");
    public static string PosShortage => Table.Get("PosShortage");
    public static string PosOverage => Table.Get("PosOverage");
    public static string PosExactMatch => Table.Get("PosExactMatch");
    /// <summary>
    /// The PosMovement keys label three movement kinds. No amount is formatted here.
    /// </summary>
    public static string PosCashInOut => Table.Get("PosCashInOut");
    public static string PosMovementPayIn => Table.Get("PosMovementPayIn");
    public static string PosMovementPayOut => Table.Get("PosMovementPayOut");
    public static string PosMovementDrop => Table.Get("PosMovementDrop");
    public static string PosAmount => Table.Get("PosAmount");
    public static string PosReasonOptional => Table.Get("PosReasonOptional");
    public static string PosNoteOptional => Table.Get("PosNoteOptional");
    public static string PosAddMovement => Table.Get("PosAddMovement");
    /// <summary>
    /// PosXReport and PosZReport are two separate keys. The names are used as they stand.
    /// </summary>
    public static string PosXReport => Table.Get("PosXReport");
    public static string PosZReport => Table.Get("PosZReport");
    public static string PosShiftHistory => Table.Get("PosShiftHistory");
    public static string PosNoClosedShifts => Table.Get("PosNoClosedShifts");
    /// <summary>
    /// The PosSales and total labels hold no figures, which come from elsewhere.
    /// </summary>
    public static string PosSalesCash => Table.Get("PosSalesCash");
    public static string PosSalesCard => Table.Get("PosSalesCard");
    public static string PosSalesOther => Table.Get("PosSalesOther");
    public static string PosGrossSales => Table.Get("PosGrossSales");
    public static string PosPayInTotal => Table.Get("PosPayInTotal");
    public static string PosPayOutTotal => Table.Get("PosPayOutTotal");
    public static string PosDropsTotal => Table.Get("PosDropsTotal");
    public static string PosShiftOpenedAt => Table.Get("PosShiftOpenedAt");
    public static string PosShiftClosedAt => Table.Get("PosShiftClosedAt");
    /// <summary>
    /// PosShiftLoadError and PosShiftActionError take no error detail.
    /// </summary>
    public static string PosShiftLoadError => Table.Get("PosShiftLoadError");
    public static string PosShiftActionError => Table.Get("PosShiftActionError");
    public static string PosShiftNoLocation => Table.Get("PosShiftNoLocation");
    public static string PosShiftChooseLocation => Table.Get("PosShiftChooseLocation");
    public static string PosShiftLocationLabel => Table.Get("PosShiftLocationLabel");
    public static string PosShiftBusyToast => Table.Get("PosShiftBusyToast");
    public static string PosLoading => Table.Get("PosLoading");
    public static string PosBack => Table.Get("PosBack");
    /// <summary>
    /// PosShiftOpenChip passes amount as one object. Currency formatting is not done here, so a
    /// value such as 1500.5m reaches Format as a boxed decimal.
    /// </summary>
    public static string PosShiftOpenChip(object amount) => Table.Format("PosShiftOpenChip",
        ("amount", amount));
    public static string PosShiftClosedChip => Table.Get("PosShiftClosedChip");
    public static string PosShiftRequired => Table.Get("PosShiftRequired");
    /// <summary>
    /// The PosScan keys without arguments are titles and prompts. Members such as PosScanAdded
    /// carry the scanned item's name or code.
    /// </summary>
    public static string PosScanTitle => Table.Get("PosScanTitle");
    public static string PosScanCameraPermNeeded => Table.Get("PosScanCameraPermNeeded");
    public static string PosScanGrantPermission => Table.Get("PosScanGrantPermission");
    public static string PosScanHint => Table.Get("PosScanHint");
    public static string PosScanNothingYet => Table.Get("PosScanNothingYet");
    public static string PosScanDone => Table.Get("PosScanDone");
    /// <summary>
    /// PosScanAdded and PosScanAddedMarked both send "name" under different keys. The caller
    /// decides which applies.
    /// </summary>
    public static string PosScanAdded(object name) => Table.Format("PosScanAdded",
        ("name", name));
    public static string PosScanAddedMarked(object name) => Table.Format("PosScanAddedMarked",
        ("name", name));
    /// <summary>
    /// PosScanNotFound and PosScanUndecodable label their value "code", not "name", because they
    /// receive the scanned code rather than an item.
    /// </summary>
    public static string PosScanNotFound(object code) => Table.Format("PosScanNotFound",
        ("code", code));
    /// <summary>
    /// PosScanUnavailable, PosScanAlcoholCurfew and PosScanMarkingRequired each take "name". No
    /// rule is checked here; only the text is built.
    /// </summary>
    public static string PosScanUnavailable(object name) => Table.Format("PosScanUnavailable",
        ("name", name));
    public static string PosScanAlcoholCurfew(object name) => Table.Format("PosScanAlcoholCurfew",
        ("name", name));
    public static string PosScanMarkingRequired(object name) => Table.Format("PosScanMarkingRequired",
        ("name", name));
    /// <summary>
    /// PosScanZeroWeight and PosScanTicketClosed are fixed texts with no item name.
    /// </summary>
    public static string PosScanZeroWeight => Table.Get("PosScanZeroWeight");
    public static string PosScanUndecodable(object code) => Table.Format("PosScanUndecodable",
        ("code", code));
    public static string PosScanTicketClosed => Table.Get("PosScanTicketClosed");
    /// <summary>
    /// Sends name then qty. For example, PosScanAddedWeighed("cheese", 0.35) becomes
    /// Format("PosScanAddedWeighed", ("name", "cheese"), ("qty", 0.35)). Weight units and rounding
    /// are not applied here.
    /// </summary>
    public static string PosScanAddedWeighed(object name, object qty) => Table.Format("PosScanAddedWeighed",
        ("name", name),
        ("qty", qty));
    /// <summary>
    /// The PosReceipt and PosRefund labels in this run are fixed texts. Refund amounts appear only
    /// in members that format them, such as PosPinApproveHintRefund.
    /// </summary>
    public static string PosReceiptsHistory => Table.Get("PosReceiptsHistory");
    public static string PosNoReceipts => Table.Get("PosNoReceipts");
    public static string PosReceiptNumberLabel => Table.Get("PosReceiptNumberLabel");
    public static string PosPartiallyRefunded => Table.Get("PosPartiallyRefunded");
    public static string PosFullyRefunded => Table.Get("PosFullyRefunded");
    public static string PosRefund => Table.Get("PosRefund");
    public static string PosExchange => Table.Get("PosExchange");
    public static string PosRefundHint => Table.Get("PosRefundHint");
    public static string PosExchangeHint => Table.Get("PosExchangeHint");
    public static string PosRefundFull => Table.Get("PosRefundFull");
    public static string PosRefundRemaining => Table.Get("PosRefundRemaining");
    public static string PosRefundMethod => Table.Get("PosRefundMethod");
    public static string PosRefundReasonPlaceholder => Table.Get("PosRefundReasonPlaceholder");
    public static string PosRefundTotal => Table.Get("PosRefundTotal");
    public static string PosRefundForReceipt => Table.Get("PosRefundForReceipt");
    public static string PosRefundConfirm => Table.Get("PosRefundConfirm");
    public static string PosExchangeProceed => Table.Get("PosExchangeProceed");
    public static string PosRefundDone => Table.Get("PosRefundDone");
    public static string PosExchangeStartNew => Table.Get("PosExchangeStartNew");
    /// <summary>
    /// PosRefundNothing and PosRefundExceeds are messages only. The comparison of a refund against
    /// what remains is made elsewhere.
    /// </summary>
    public static string PosRefundNothing => Table.Get("PosRefundNothing");
    public static string PosRefundExceeds => Table.Get("PosRefundExceeds");
    public static string PosReceiptsLoadError => Table.Get("PosReceiptsLoadError");
    public static string PosSaveError => Table.Get("PosSaveError");
    public static string PosExchangeInProgress => Table.Get("PosExchangeInProgress");
    /// <summary>
    /// PosOperatorChipLabel wraps the operator value as "name".
    /// </summary>
    public static string PosOperatorChipLabel(object name) => Table.Format("PosOperatorChipLabel",
        ("name", name));
    /// <summary>
    /// PosPinSwitchTitle, PosPinSwitchHint and PosPinApproveTitle are fixed texts.
    /// </summary>
    public static string PosPinSwitchTitle => Table.Get("PosPinSwitchTitle");
    public static string PosPinSwitchHint => Table.Get("PosPinSwitchHint");
    public static string PosPinApproveTitle => Table.Get("PosPinApproveTitle");
    /// <summary>
    /// PosPinApproveHintDiscount and PosPinApproveHintRefund each take a "detail" value.
    /// PosPinApproveHintVoid, between them, takes none, so a void prompt cannot carry details
    /// through this class.
    /// </summary>
    public static string PosPinApproveHintDiscount(object detail) => Table.Format("PosPinApproveHintDiscount",
        ("detail", detail));
    public static string PosPinApproveHintVoid => Table.Get("PosPinApproveHintVoid");
    public static string PosPinApproveHintRefund(object detail) => Table.Format("PosPinApproveHintRefund",
        ("detail", detail));
    /// <summary>
    /// The remaining PosPin keys are input and error texts. No PIN value passes through them.
    /// </summary>
    public static string PosPinInputPlaceholder => Table.Get("PosPinInputPlaceholder");
    public static string PosPinInvalid => Table.Get("PosPinInvalid");
    public static string PosPinNoApproveRights => Table.Get("PosPinNoApproveRights");
    public static string PosPinSubmit => Table.Get("PosPinSubmit");
    public static string PosPinNetworkError => Table.Get("PosPinNetworkError");
    public static string PosOperatorReset => Table.Get("PosOperatorReset");
    /// <summary>
    /// The PosHall keys for tabs, scheme and legend are fixed labels.
    /// </summary>
    public static string PosHallChipLabel => Table.Get("PosHallChipLabel");
    public static string PosHallPanelTitle => Table.Get("PosHallPanelTitle");
    public static string PosHallTabScheme => Table.Get("PosHallTabScheme");
    public static string PosHallTabReservations => Table.Get("PosHallTabReservations");
    public static string PosHallTabCalls => Table.Get("PosHallTabCalls");
    public static string PosHallSchemeEmpty => Table.Get("PosHallSchemeEmpty");
    public static string PosHallSchemeStartOrder => Table.Get("PosHallSchemeStartOrder");
    public static string PosHallSchemeLegendFree => Table.Get("PosHallSchemeLegendFree");
    public static string PosHallSchemeLegendOccupied => Table.Get("PosHallSchemeLegendOccupied");
    public static string PosHallSchemeLegendReserved => Table.Get("PosHallSchemeLegendReserved");
    public static string PosHallSchemeLegendCall => Table.Get("PosHallSchemeLegendCall");
    public static string PosHallSchemeLegendReady => Table.Get("PosHallSchemeLegendReady");
    public static string PosHallSchemeZoomIn => Table.Get("PosHallSchemeZoomIn");
    public static string PosHallSchemeZoomOut => Table.Get("PosHallSchemeZoomOut");
    public static string PosHallSchemeBar => Table.Get("PosHallSchemeBar");
    public static string PosHallSchemeKitchen => Table.Get("PosHallSchemeKitchen");
    /// <summary>
    /// The PosHallRsv keys from here on are plain texts. None of them formats a reservation's time
    /// or party size; values such as minutes are shown next to labels like PosHallRsvMinutes by the
    /// caller.
    /// </summary>
    public static string PosHallRsvNew => Table.Get("PosHallRsvNew");
    public static string PosHallRsvShowPast => Table.Get("PosHallRsvShowPast");
    public static string PosHallRsvEmpty => Table.Get("PosHallRsvEmpty");
    public static string PosHallRsvToday => Table.Get("PosHallRsvToday");
    public static string PosHallRsvGuests => Table.Get("PosHallRsvGuests");
    public static string PosHallRsvSourceAdmin => Table.Get("PosHallRsvSourceAdmin");
    public static string PosHallRsvSourceGuest => Table.Get("PosHallRsvSourceGuest");
    public static string PosHallRsvTable => Table.Get("PosHallRsvTable");
    public static string PosHallRsvAnyTable => Table.Get("PosHallRsvAnyTable");
    /// <summary>
    /// The PosHallRsvStatus and PosHallRsvAction keys are separate sets. Mapping a status to the
    /// actions it allows is not done here.
    /// </summary>
    public static string PosHallRsvStatusPending => Table.Get("PosHallRsvStatusPending");
    public static string PosHallRsvStatusConfirmed => Table.Get("PosHallRsvStatusConfirmed");
    public static string PosHallRsvStatusSeated => Table.Get("PosHallRsvStatusSeated");
    public static string PosHallRsvStatusCompleted => Table.Get("PosHallRsvStatusCompleted");
    public static string PosHallRsvStatusCancelled => Table.Get("PosHallRsvStatusCancelled");
    public static string PosHallRsvStatusNoShow => Table.Get("PosHallRsvStatusNoShow");
    public static string PosHallRsvActionConfirm => Table.Get("PosHallRsvActionConfirm");
    public static string PosHallRsvActionSeat => Table.Get("PosHallRsvActionSeat");
    public static string PosHallRsvActionComplete => Table.Get("PosHallRsvActionComplete");
    public static string PosHallRsvActionNoShow => Table.Get("PosHallRsvActionNoShow");
    public static string PosHallRsvActionCancel => Table.Get("PosHallRsvActionCancel");
    public static string PosHallRsvOpenTicket => Table.Get("PosHallRsvOpenTicket");
    /// <summary>
    /// PosHallRsvOverlapWarning, PosHallRsvCreated and PosHallRsvCreateError take no details.
    /// </summary>
    public static string PosHallRsvOverlapWarning => Table.Get("PosHallRsvOverlapWarning");
    public static string PosHallRsvCreated => Table.Get("PosHallRsvCreated");
    public static string PosHallRsvCreateError => Table.Get("PosHallRsvCreateError");
    public static string PosHallRsvDate => Table.Get("PosHallRsvDate");
    public static string PosHallRsvTime => Table.Get("PosHallRsvTime");
    public static string PosHallRsvDuration => Table.Get("PosHallRsvDuration");
    public static string PosHallRsvMinutes => Table.Get("PosHallRsvMinutes");
    public static string PosHallRsvPartySize => Table.Get("PosHallRsvPartySize");
    public static string PosHallRsvGuestName => Table.Get("PosHallRsvGuestName");
    public static string PosHallRsvGuestNameRequired => Table.Get("PosHallRsvGuestNameRequired");
    public static string PosHallRsvPhone => Table.Get("PosHallRsvPhone");
    public static string PosHallRsvComment => Table.Get("PosHallRsvComment");
    public static string PosHallRsvSubmit => Table.Get("PosHallRsvSubmit");
    public static string PosHallCallEmpty => Table.Get("PosHallCallEmpty");
    public static string PosHallCallAcknowledge => Table.Get("PosHallCallAcknowledge");
    public static string PosHallCallJustNow => Table.Get("PosHallCallJustNow");
    /// <summary>
    /// PosHallCallMinAgo labels its value "m", unlike the "n" used by most counts in this class. A
    /// resource text written for "n" would not match it. PosHallCallJustNow is the plain variant.
    /// </summary>
    public static string PosHallCallMinAgo(object m) => Table.Format("PosHallCallMinAgo",
        ("m", m));
    public static string PosHallCallTableFallback => Table.Get("PosHallCallTableFallback");
    public static string PosHallLoadError => Table.Get("PosHallLoadError");
    /// <summary>
    /// PosCashDiscount and PosCashPrice are labels. No price is computed here.
    /// </summary>
    public static string PosCashDiscount => Table.Get("PosCashDiscount");
    public static string PosCashPrice => Table.Get("PosCashPrice");
    /// <summary>
    /// The PosReason keys are fixed reason texts that a caller can show or pass on as values.
    /// </summary>
    public static string PosReasonCashierError => Table.Get("PosReasonCashierError");
    public static string PosReasonGuestDecline => Table.Get("PosReasonGuestDecline");
    public static string PosReasonDishDefect => Table.Get("PosReasonDishDefect");
    public static string PosReasonLongWait => Table.Get("PosReasonLongWait");
    public static string PosReasonTestTraining => Table.Get("PosReasonTestTraining");
    /// <summary>
    /// The PosOnline keys are fixed texts for a list screen, with no search term or count.
    /// </summary>
    public static string PosOnlineOrders => Table.Get("PosOnlineOrders");
    public static string PosOnlineSearchHint => Table.Get("PosOnlineSearchHint");
    public static string PosOnlineFilterHandoff => Table.Get("PosOnlineFilterHandoff");
    public static string PosOnlineFilterAll => Table.Get("PosOnlineFilterAll");
    public static string PosOnlineNoResults => Table.Get("PosOnlineNoResults");
    public static string PosOnlineRefreshFailed => Table.Get("PosOnlineRefreshFailed");
    public static string PosOnlineRetry => Table.Get("PosOnlineRetry");
    /// <summary>
    /// PosHandOver and the PosHanded keys are separate entries for the action, the badge and the
    /// toast.
    /// </summary>
    public static string PosHandOver => Table.Get("PosHandOver");
    public static string PosHandedOverBadge => Table.Get("PosHandedOverBadge");
    public static string PosHandedOverToast => Table.Get("PosHandedOverToast");
    public static string PosHandOverLoadedPay => Table.Get("PosHandOverLoadedPay");
    /// <summary>
    /// PosPaidBadge, PosUnpaidBadge and PosRefundedBadge are independent lookups. The caller
    /// chooses which to show.
    /// </summary>
    public static string PosPaidBadge => Table.Get("PosPaidBadge");
    public static string PosUnpaidBadge => Table.Get("PosUnpaidBadge");
    public static string PosRefundedBadge => Table.Get("PosRefundedBadge");
    public static string PosRefundOrderPrepFailed => Table.Get("PosRefundOrderPrepFailed");
    public static string PosFiscalServiceLine => Table.Get("PosFiscalServiceLine");
    public static string PosCategoryNavBack => Table.Get("PosCategoryNavBack");
    public static string PosCategoryNavAll => Table.Get("PosCategoryNavAll");
    /// <summary>
    /// PosCategoryItemCount and PosCategorySubCount each pass one count "n" under different keys.
    /// </summary>
    public static string PosCategoryItemCount(object n) => Table.Format("PosCategoryItemCount",
        ("n", n));
    public static string PosCategorySubCount(object n) => Table.Format("PosCategorySubCount",
        ("n", n));
    public static string PosCategoryNavLabel => Table.Get("PosCategoryNavLabel");
    public static string PosCategoryNavStrip => Table.Get("PosCategoryNavStrip");
    public static string PosCategoryNavDrill => Table.Get("PosCategoryNavDrill");
    public static string PosPaySending => Table.Get("PosPaySending");
    /// <summary>
    /// Sends three pairs: amount, method and tip. For example, PosPaidSummary(1200, "Card", 100)
    /// becomes Format("PosPaidSummary", ("amount", 1200), ("method", "Card"), ("tip", 100)). All
    /// three are object, so passing them in the wrong order still compiles.
    /// </summary>
    public static string PosPaidSummary(object amount, object method, object tip) => Table.Format("PosPaidSummary",
        ("amount", amount),
        ("method", method),
        ("tip", tip));
    /// <summary>
    /// The PosPay keys here are fixed dialog texts. PosPayCanonPending, PosPayCanonConfirmed and
    /// PosPayCanonUnconfirmed are three separate states, and the caller picks one.
    /// </summary>
    public static string PosPayFailedTitle => Table.Get("PosPayFailedTitle");
    public static string PosPayRetry => Table.Get("PosPayRetry");
    public static string PosPayClose => Table.Get("PosPayClose");
    public static string PosPayToTables => Table.Get("PosPayToTables");
    public static string PosPayCanonPending => Table.Get("PosPayCanonPending");
    public static string PosPayCanonConfirmed => Table.Get("PosPayCanonConfirmed");
    public static string PosPayCanonUnconfirmed => Table.Get("PosPayCanonUnconfirmed");
    public static string PosPayReceiptNotRecorded => Table.Get("PosPayReceiptNotRecorded");
    public static string PosPayNoDetailsNoReceipt => Table.Get("PosPayNoDetailsNoReceipt");
    /// <summary>
    /// PosOfflineBadge and PosOfflineQueued differ: the badge is fixed, and the queued text formats
    /// a count "n".
    /// </summary>
    public static string PosOfflineBadge => Table.Get("PosOfflineBadge");
    public static string PosOfflineQueued(object n) => Table.Format("PosOfflineQueued",
        ("n", n));
    /// <summary>
    /// PosWeakWifiBadge and PosWeakWifiHint are a badge and hint pair with no values.
    /// </summary>
    public static string PosWeakWifiBadge => Table.Get("PosWeakWifiBadge");
    public static string PosWeakWifiHint => Table.Get("PosWeakWifiHint");
    public static string PosOfflineOrderQueued(object @ref) => Table.Format("PosOfflineOrderQueued",
        ("ref", @ref));
    /// <summary>
    /// PosOfflineQuarantined passes a single count.
    /// </summary>
    public static string PosOfflineQuarantined(object n) => Table.Format("PosOfflineQuarantined",
        ("n", n));
    public static string PosFiscalOfflineNoBridge => Table.Get("PosFiscalOfflineNoBridge");
    public static string PosRegisterNameLabel => Table.Get("PosRegisterNameLabel");
    /// <summary>
    /// PosRegisterNameHint labels its value "device". The other PosRegisterName keys are plain
    /// texts.
    /// </summary>
    public static string PosRegisterNameHint(object device) => Table.Format("PosRegisterNameHint",
        ("device", device));
    public static string PosRegisterNamePlaceholder => Table.Get("PosRegisterNamePlaceholder");
    public static string PosRegisterNameSaved => Table.Get("PosRegisterNameSaved");
    public static string PosRemoteLockTitle => Table.Get("PosRemoteLockTitle");
    public static string PosRemoteLockHint => Table.Get("PosRemoteLockHint");
    /// <summary>
    /// PosRemoteLockReason wraps one reason value.
    /// </summary>
    public static string PosRemoteLockReason(object reason) => Table.Format("PosRemoteLockReason",
        ("reason", reason));
    /// <summary>
    /// Sends name then when. PosRetiredBy, a few lines down, takes the same labels in the opposite
    /// parameter order, (when, name). A call site copied from one to the other would put the person
    /// in the time slot without a compile error.
    /// </summary>
    public static string PosLockedBy(object name, object when) => Table.Format("PosLockedBy",
        ("name", name),
        ("when", when));
    public static string PosRetiredTitle => Table.Get("PosRetiredTitle");
    public static string PosRetiredHint => Table.Get("PosRetiredHint");
    /// <summary>
    /// Takes when first, then name, the reverse of PosLockedBy. The labels still travel with the
    /// values, so the order of the pairs does not decide where each value lands in the text; only
    /// the argument order at the call site matters.
    /// </summary>
    public static string PosRetiredBy(object when, object name) => Table.Format("PosRetiredBy",
        ("when", when),
        ("name", name));
    /// <summary>
    /// PosUnlockButton, PosReturnButton, PosUnlockError and PosRegisterPinHint are fixed texts.
    /// </summary>
    public static string PosUnlockButton => Table.Get("PosUnlockButton");
    public static string PosReturnButton => Table.Get("PosReturnButton");
    public static string PosUnlockError => Table.Get("PosUnlockError");
    public static string PosRegisterPinHint => Table.Get("PosRegisterPinHint");
    /// <summary>
    /// The PosTaking members repeat names from the Taking group with a Pos prefix and read their
    /// own keys. For example, PosTakingMenuFromCache reads "PosTakingMenuFromCache", not
    /// "TakingMenuFromCache". A text change made for one group does not reach the other.
    /// </summary>
    public static string PosTakingMenuFromCache(object time) => Table.Format("PosTakingMenuFromCache",
        ("time", time));
    public static string PosTakingMenuFromCacheNoTime => Table.Get("PosTakingMenuFromCacheNoTime");
    public static string PosTakingMenuLoadFailed => Table.Get("PosTakingMenuLoadFailed");
    public static string PosTakingRetry => Table.Get("PosTakingRetry");
    /// <summary>
    /// PosTakingDraftAppendTitle uses "num" like TakingDraftAppendTitle. PosTakingSendNew, which
    /// follows, uses "n".
    /// </summary>
    public static string PosTakingDraftAppendTitle(object num) => Table.Format("PosTakingDraftAppendTitle",
        ("num", num));
    public static string PosTakingSendNew(object n) => Table.Format("PosTakingSendNew",
        ("n", n));
    public static string PosTakingSending => Table.Get("PosTakingSending");
    public static string PosTakingDraftNewBlock => Table.Get("PosTakingDraftNewBlock");
    /// <summary>
    /// PosTakingDraftSentBlock and PosTakingDraftUnsent each pass one count, as their Taking
    /// counterparts do.
    /// </summary>
    public static string PosTakingDraftSentBlock(object n) => Table.Format("PosTakingDraftSentBlock",
        ("n", n));
    public static string PosTakingDraftUnsent(object n) => Table.Format("PosTakingDraftUnsent",
        ("n", n));
    public static string PosTakingLineStatusNew => Table.Get("PosTakingLineStatusNew");
    public static string PosTakingLineStatusPreparing => Table.Get("PosTakingLineStatusPreparing");
    public static string PosTakingLineStatusReady => Table.Get("PosTakingLineStatusReady");
    public static string PosTakingLineStatusServed => Table.Get("PosTakingLineStatusServed");
    public static string PosTakingLineStatusCancelled => Table.Get("PosTakingLineStatusCancelled");
    /// <summary>
    /// PosTakingDraftDeleteAction and its confirm title and text are fixed texts.
    /// </summary>
    public static string PosTakingDraftDeleteAction => Table.Get("PosTakingDraftDeleteAction");
    public static string PosTakingDraftDeleteConfirmTitle => Table.Get("PosTakingDraftDeleteConfirmTitle");
    public static string PosTakingDraftDeleteConfirmText => Table.Get("PosTakingDraftDeleteConfirmText");
    /// <summary>
    /// PosTakingLineRemoved sends "name". PosTakingUndo is the label beside it.
    /// </summary>
    public static string PosTakingLineRemoved(object name) => Table.Format("PosTakingLineRemoved",
        ("name", name));
    public static string PosTakingUndo => Table.Get("PosTakingUndo");
    public static string PosTakingLineNoteTitle => Table.Get("PosTakingLineNoteTitle");
    public static string PosTakingLineNoteAdd => Table.Get("PosTakingLineNoteAdd");
    public static string PosTakingLineNoteHint => Table.Get("PosTakingLineNoteHint");
    public static string PosTakingLineNoteApply => Table.Get("PosTakingLineNoteApply");
    public static string PosTakingLineNoteClear => Table.Get("PosTakingLineNoteClear");
    public static string PosTakingOrderNotesLabel => Table.Get("PosTakingOrderNotesLabel");
    public static string PosTakingNotePresetNoOnion => Table.Get("PosTakingNotePresetNoOnion");
    public static string PosTakingNotePresetNoGarlic => Table.Get("PosTakingNotePresetNoGarlic");
    public static string PosTakingNotePresetSpicier => Table.Get("PosTakingNotePresetSpicier");
    public static string PosTakingNotePresetNotSpicy => Table.Get("PosTakingNotePresetNotSpicy");
    public static string PosTakingNotePresetSauceAside => Table.Get("PosTakingNotePresetSauceAside");
    public static string PosTakingNotePresetTakeaway => Table.Get("PosTakingNotePresetTakeaway");
    /// <summary>
    /// PosTakingGuestsLabel and PosTakingGuestChip both pass "n", as in the Taking group.
    /// </summary>
    public static string PosTakingGuestsLabel(object n) => Table.Format("PosTakingGuestsLabel",
        ("n", n));
    public static string PosTakingGuestsFewer => Table.Get("PosTakingGuestsFewer");
    public static string PosTakingGuestsMore => Table.Get("PosTakingGuestsMore");
    public static string PosTakingGuestAll => Table.Get("PosTakingGuestAll");
    public static string PosTakingGuestChip(object n) => Table.Format("PosTakingGuestChip",
        ("n", n));
    public static string PosTakingGuestNone => Table.Get("PosTakingGuestNone");
    public static string PosTakingCourseLabel(object n) => Table.Format("PosTakingCourseLabel",
        ("n", n));
    public static string PosTakingCourseHeld => Table.Get("PosTakingCourseHeld");
    public static string PosTakingDishInfo => Table.Get("PosTakingDishInfo");
    public static string PosTakingDishAdd => Table.Get("PosTakingDishAdd");
    public static string PosTakingDishAllergens => Table.Get("PosTakingDishAllergens");
    public static string PosTakingDishNutrition => Table.Get("PosTakingDishNutrition");
    /// <summary>
    /// The PosTakingDish members with a value pass it unchanged as "n", with no unit or rounding
    /// added here.
    /// </summary>
    public static string PosTakingDishKcal(object n) => Table.Format("PosTakingDishKcal",
        ("n", n));
    public static string PosTakingDishProteins(object n) => Table.Format("PosTakingDishProteins",
        ("n", n));
    public static string PosTakingDishFats(object n) => Table.Format("PosTakingDishFats",
        ("n", n));
    public static string PosTakingDishCarbs(object n) => Table.Format("PosTakingDishCarbs",
        ("n", n));
    public static string PosTakingDishCookingTime(object n) => Table.Format("PosTakingDishCookingTime",
        ("n", n));
    public static string PosTakingDishSpecs => Table.Get("PosTakingDishSpecs");
    public static string PosTakingDishIncludes => Table.Get("PosTakingDishIncludes");
    /// <summary>
    /// PosTakingEgaisSaleRefused, PosTakingMarkingSaleRefused and PosTakingAlcoholRemoteRefused
    /// each take "name". The names are used as they stand, and no rule is evaluated in this class.
    /// </summary>
    public static string PosTakingEgaisSaleRefused(object name) => Table.Format("PosTakingEgaisSaleRefused",
        ("name", name));
    /// <summary>
    /// PosTakingBillMergedRefused labels its value "target", not "name".
    /// </summary>
    public static string PosTakingBillMergedRefused(object target) => Table.Format("PosTakingBillMergedRefused",
        ("target", target));
    public static string PosTakingMarkingSaleRefused(object name) => Table.Format("PosTakingMarkingSaleRefused",
        ("name", name));
    public static string PosTakingAlcoholRemoteRefused(object name) => Table.Format("PosTakingAlcoholRemoteRefused",
        ("name", name));
    /// <summary>
    /// The PosTakingGuestAllergy keys are dialog texts. The allergens and note content do not pass
    /// through this class.
    /// </summary>
    public static string PosTakingGuestAllergyOpen => Table.Get("PosTakingGuestAllergyOpen");
    public static string PosTakingGuestAllergyTitle => Table.Get("PosTakingGuestAllergyTitle");
    public static string PosTakingGuestAllergyEdit => Table.Get("PosTakingGuestAllergyEdit");
    public static string PosTakingGuestAllergyContains => Table.Get("PosTakingGuestAllergyContains");
    public static string PosTakingGuestAllergyHint => Table.Get("PosTakingGuestAllergyHint");
    public static string PosTakingGuestAllergyAllergens => Table.Get("PosTakingGuestAllergyAllergens");
    public static string PosTakingGuestAllergyNote => Table.Get("PosTakingGuestAllergyNote");
    public static string PosTakingGuestAllergyNotePlaceholder => Table.Get("PosTakingGuestAllergyNotePlaceholder");
    public static string PosTakingGuestAllergyClear => Table.Get("PosTakingGuestAllergyClear");
    public static string PosTakingGuestAllergySave => Table.Get("PosTakingGuestAllergySave");
    public static string PosTakingGuestAllergyCancel => Table.Get("PosTakingGuestAllergyCancel");
    public static string PosTakingGuestAllergyNotSaved => Table.Get("PosTakingGuestAllergyNotSaved");
    /// <summary>
    /// BillBillAction and BillTransferAction are plain labels. The Bill group reads its own keys,
    /// separate from Total, Tip and the Pos-prefixed ones.
    /// </summary>
    public static string BillBillAction => Table.Get("BillBillAction");
    public static string BillTransferAction => Table.Get("BillTransferAction");
    /// <summary>
    /// BillPrecheckPrintedAt passes one "time" value.
    /// </summary>
    public static string BillPrecheckPrintedAt(object time) => Table.Format("BillPrecheckPrintedAt",
        ("time", time));
    public static string BillBillTitle => Table.Get("BillBillTitle");
    public static string BillOrderLabel => Table.Get("BillOrderLabel");
    public static string BillTableLabel => Table.Get("BillTableLabel");
    public static string BillWaiterLabel => Table.Get("BillWaiterLabel");
    /// <summary>
    /// The Bill amount labels hold no figures, so subtotal, discount, fees, tip and total have to
    /// be formatted elsewhere.
    /// </summary>
    public static string BillSubtotal => Table.Get("BillSubtotal");
    public static string BillDiscount => Table.Get("BillDiscount");
    public static string BillServiceFee => Table.Get("BillServiceFee");
    public static string BillDeliveryFee => Table.Get("BillDeliveryFee");
    public static string BillPackagingFee => Table.Get("BillPackagingFee");
    public static string BillTip => Table.Get("BillTip");
    public static string BillTotal => Table.Get("BillTotal");
    public static string BillPaid => Table.Get("BillPaid");
    public static string BillRemaining => Table.Get("BillRemaining");
    /// <summary>
    /// Sends paid then total. For example, BillPaidProgress(300, 1000) becomes
    /// Format("BillPaidProgress", ("paid", 300), ("total", 1000)). This method does not check that
    /// paid stays within total.
    /// </summary>
    public static string BillPaidProgress(object paid, object total) => Table.Format("BillPaidProgress",
        ("paid", paid),
        ("total", total));
    /// <summary>
    /// BillFullyPaid and BillEmptyBill are alternatives for the caller to choose; nothing here
    /// compares amounts.
    /// </summary>
    public static string BillFullyPaid => Table.Get("BillFullyPaid");
    public static string BillEmptyBill => Table.Get("BillEmptyBill");
    public static string BillLoading => Table.Get("BillLoading");
    public static string BillLoadFailed => Table.Get("BillLoadFailed");
    public static string BillClose => Table.Get("BillClose");
    public static string BillPayAction => Table.Get("BillPayAction");
    /// <summary>
    /// The BillPrint keys are fixed status texts. BillPrintFailed, below, is the one that carries a
    /// reason.
    /// </summary>
    public static string BillPrintAction => Table.Get("BillPrintAction");
    public static string BillPrinting => Table.Get("BillPrinting");
    public static string BillPrintedOk => Table.Get("BillPrintedOk");
    public static string BillPrintedOnRegister => Table.Get("BillPrintedOnRegister");
    public static string BillPrintQueued => Table.Get("BillPrintQueued");
    /// <summary>
    /// BillPrintFailed wraps a reason as "reason". The BillReason texts that follow can be passed
    /// as that value, but nothing restricts it to them.
    /// </summary>
    public static string BillPrintFailed(object reason) => Table.Format("BillPrintFailed",
        ("reason", reason));
    public static string BillRetry => Table.Get("BillRetry");
    public static string BillReasonNoPrinter => Table.Get("BillReasonNoPrinter");
    public static string BillReasonNoBridge => Table.Get("BillReasonNoBridge");
    public static string BillReasonRegisterNoText => Table.Get("BillReasonRegisterNoText");
    public static string BillReasonOffline => Table.Get("BillReasonOffline");
    /// <summary>
    /// BillPrecheckMarkFailed uses the same "reason" label as BillPrintFailed under a different
    /// key.
    /// </summary>
    public static string BillPrecheckMarkFailed(object reason) => Table.Format("BillPrecheckMarkFailed",
        ("reason", reason));
    /// <summary>
    /// The BillPaper keys are texts for a printed layout, with no values.
    /// </summary>
    public static string BillPaperTitle => Table.Get("BillPaperTitle");
    public static string BillPaperDate => Table.Get("BillPaperDate");
    public static string BillPaperNotFiscal => Table.Get("BillPaperNotFiscal");
    public static string BillPrintLangAction => Table.Get("BillPrintLangAction");
    public static string BillPrintLangTitle => Table.Get("BillPrintLangTitle");
    /// <summary>
    /// BillPrintLangBoth takes two values labeled "a" and "b". The labels carry no meaning beyond
    /// matching the resource text.
    /// </summary>
    public static string BillPrintLangBoth(object a, object b) => Table.Format("BillPrintLangBoth",
        ("a", a),
        ("b", b));
    /// <summary>
    /// The BillQr keys are fixed texts.
    /// </summary>
    public static string BillQrAction => Table.Get("BillQrAction");
    public static string BillQrTitle => Table.Get("BillQrTitle");
    public static string BillQrHint => Table.Get("BillQrHint");
    public static string BillQrProviderUnknown => Table.Get("BillQrProviderUnknown");
    public static string BillQrProviderOff => Table.Get("BillQrProviderOff");
    public static string BillQrNoTable => Table.Get("BillQrNoTable");
    /// <summary>
    /// BillGuestAmountMayDiffer passes one "reasons" value. Several BillGuestDiff texts have to be
    /// combined into it before the call.
    /// </summary>
    public static string BillGuestAmountMayDiffer(object reasons) => Table.Format("BillGuestAmountMayDiffer",
        ("reasons", reasons));
    public static string BillGuestDiffTax => Table.Get("BillGuestDiffTax");
    public static string BillGuestDiffManualDiscount => Table.Get("BillGuestDiffManualDiscount");
    public static string BillGuestDiffCoupon => Table.Get("BillGuestDiffCoupon");
    public static string BillGuestDiffDelivery => Table.Get("BillGuestDiffDelivery");
    /// <summary>
    /// BillTransferTitle counts with "n". BillTransferFrom labels its value "table".
    /// </summary>
    public static string BillTransferTitle(object n) => Table.Format("BillTransferTitle",
        ("n", n));
    public static string BillTransferFrom(object table) => Table.Format("BillTransferFrom",
        ("table", table));
    /// <summary>
    /// BillTransferFree, BillTransferBusy, BillTransferBusyHint and BillTransferNone are fixed
    /// texts.
    /// </summary>
    public static string BillTransferFree => Table.Get("BillTransferFree");
    public static string BillTransferBusy => Table.Get("BillTransferBusy");
    public static string BillTransferBusyHint => Table.Get("BillTransferBusyHint");
    public static string BillTransferNone => Table.Get("BillTransferNone");
    /// <summary>
    /// Sends n, from and to. from needs no @ escape because it is only a keyword inside query
    /// expressions. For example, BillTransferConfirm(2, 5, 9) gives pairs ("n", 2), ("from", 5),
    /// ("to", 9).
    /// </summary>
    public static string BillTransferConfirm(object n, object from, object to) => Table.Format("BillTransferConfirm",
        ("n", n),
        ("from", from),
        ("to", to));
    public static string BillTransferConfirmAction => Table.Get("BillTransferConfirmAction");
    public static string BillCancel => Table.Get("BillCancel");
    /// <summary>
    /// BillTransferDone passes "table". BillTransferUnconfirmed, below, adds a count "n" ahead of
    /// it.
    /// </summary>
    public static string BillTransferDone(object table) => Table.Format("BillTransferDone",
        ("table", table));
    public static string BillTransferUnconfirmed(object n, object table) => Table.Format("BillTransferUnconfirmed",
        ("n", n),
        ("table", table));
    /// <summary>
    /// The BillBlock keys are six fixed texts. The checks that pick one are not made here.
    /// </summary>
    public static string BillBlockTerminal => Table.Get("BillBlockTerminal");
    public static string BillBlockPaid => Table.Get("BillBlockPaid");
    public static string BillBlockAggregator => Table.Get("BillBlockAggregator");
    public static string BillBlockNoTable => Table.Get("BillBlockNoTable");
    public static string BillBlockSameTable => Table.Get("BillBlockSameTable");
    public static string BillBlockOtherLocation => Table.Get("BillBlockOtherLocation");
    /// <summary>
    /// The MyShift keys without arguments are labels and buttons. Members that show times and dates
    /// take them as ready-made values.
    /// </summary>
    public static string MyShiftTitle => Table.Get("MyShiftTitle");
    public static string MyShiftLoading => Table.Get("MyShiftLoading");
    public static string MyShiftLoadFailed => Table.Get("MyShiftLoadFailed");
    public static string MyShiftRefresh => Table.Get("MyShiftRefresh");
    public static string MyShiftBack => Table.Get("MyShiftBack");
    public static string MyShiftStatusNotStarted => Table.Get("MyShiftStatusNotStarted");
    /// <summary>
    /// MyShiftStatusOnShift and MyShiftStatusOnBreak each pass one "time".
    /// </summary>
    public static string MyShiftStatusOnShift(object time) => Table.Format("MyShiftStatusOnShift",
        ("time", time));
    public static string MyShiftStatusOnBreak(object time) => Table.Format("MyShiftStatusOnBreak",
        ("time", time));
    /// <summary>
    /// Sends date then time as two separate values, so the caller splits a single timestamp into
    /// its parts first.
    /// </summary>
    public static string MyShiftStatusForgotten(object date, object time) => Table.Format("MyShiftStatusForgotten",
        ("date", date),
        ("time", time));
    /// <summary>
    /// MyShiftPlannedToday takes one "range" value. MyShiftNoPlanToday is the plain variant.
    /// </summary>
    public static string MyShiftPlannedToday(object range) => Table.Format("MyShiftPlannedToday",
        ("range", range));
    public static string MyShiftNoPlanToday => Table.Get("MyShiftNoPlanToday");
    public static string MyShiftBtnStart => Table.Get("MyShiftBtnStart");
    public static string MyShiftBtnBreak => Table.Get("MyShiftBtnBreak");
    public static string MyShiftBtnBackToWork => Table.Get("MyShiftBtnBackToWork");
    public static string MyShiftBtnEnd => Table.Get("MyShiftBtnEnd");
    public static string MyShiftConfirmEndTitle => Table.Get("MyShiftConfirmEndTitle");
    /// <summary>
    /// MyShiftConfirmEndText passes one "time".
    /// </summary>
    public static string MyShiftConfirmEndText(object time) => Table.Format("MyShiftConfirmEndText",
        ("time", time));
    public static string MyShiftCancel => Table.Get("MyShiftCancel");
    public static string MyShiftDoneIn => Table.Get("MyShiftDoneIn");
    public static string MyShiftDoneOut => Table.Get("MyShiftDoneOut");
    public static string MyShiftDoneBreakStart => Table.Get("MyShiftDoneBreakStart");
    public static string MyShiftDoneBreakEnd => Table.Get("MyShiftDoneBreakEnd");
    /// <summary>
    /// The MyShiftErr keys are fixed error texts, except MyShiftErrAlreadyInOtherDay (date),
    /// MyShiftErrBreakLimit (n), the MyShiftErrOutside pair and MyShiftErrUnknown (code).
    /// </summary>
    public static string MyShiftErrAlreadyIn => Table.Get("MyShiftErrAlreadyIn");
    public static string MyShiftErrAlreadyInOtherDay(object date) => Table.Format("MyShiftErrAlreadyInOtherDay",
        ("date", date));
    public static string MyShiftErrNotIn => Table.Get("MyShiftErrNotIn");
    public static string MyShiftErrAlreadyOnBreak => Table.Get("MyShiftErrAlreadyOnBreak");
    public static string MyShiftErrNotOnBreak => Table.Get("MyShiftErrNotOnBreak");
    /// <summary>
    /// MyShiftErrBreakLimit passes the limit as "n", with no check of its range here.
    /// </summary>
    public static string MyShiftErrBreakLimit(object n) => Table.Format("MyShiftErrBreakLimit",
        ("n", n));
    public static string MyShiftErrTerminalRequired => Table.Get("MyShiftErrTerminalRequired");
    public static string MyShiftErrInvalidTerminal => Table.Get("MyShiftErrInvalidTerminal");
    public static string MyShiftErrTerminalMismatch => Table.Get("MyShiftErrTerminalMismatch");
    /// <summary>
    /// Sends distance then radius. MyShiftErrOutsideNoGeo, below, takes only radius, so a caller
    /// without a distance uses that variant.
    /// </summary>
    public static string MyShiftErrOutside(object distance, object radius) => Table.Format("MyShiftErrOutside",
        ("distance", distance),
        ("radius", radius));
    public static string MyShiftErrOutsideNoGeo(object radius) => Table.Format("MyShiftErrOutsideNoGeo",
        ("radius", radius));
    public static string MyShiftErrTimesheetLocked => Table.Get("MyShiftErrTimesheetLocked");
    public static string MyShiftErrInvalidPin => Table.Get("MyShiftErrInvalidPin");
    public static string MyShiftErrPinLocked => Table.Get("MyShiftErrPinLocked");
    public static string MyShiftErrEmployeesOnly => Table.Get("MyShiftErrEmployeesOnly");
    public static string MyShiftErrBusy => Table.Get("MyShiftErrBusy");
    public static string MyShiftErrNetwork => Table.Get("MyShiftErrNetwork");
    public static string MyShiftErrSignedOut => Table.Get("MyShiftErrSignedOut");
    /// <summary>
    /// MyShiftErrUnknown labels its value "code". Whatever code the caller has is shown as given.
    /// </summary>
    public static string MyShiftErrUnknown(object code) => Table.Format("MyShiftErrUnknown",
        ("code", code));
    /// <summary>
    /// MyShiftReviewPending and MyShiftReviewNoted each take one "reasons" value. The MyShiftReason
    /// texts that follow are plain and can be combined into it.
    /// </summary>
    public static string MyShiftReviewPending(object reasons) => Table.Format("MyShiftReviewPending",
        ("reasons", reasons));
    public static string MyShiftReviewNoted(object reasons) => Table.Format("MyShiftReviewNoted",
        ("reasons", reasons));
    public static string MyShiftReasonOutside => Table.Get("MyShiftReasonOutside");
    public static string MyShiftReasonEarly => Table.Get("MyShiftReasonEarly");
    public static string MyShiftReasonLate => Table.Get("MyShiftReasonLate");
    public static string MyShiftReasonMinGap => Table.Get("MyShiftReasonMinGap");
    public static string MyShiftOpenChecksTitle => Table.Get("MyShiftOpenChecksTitle");
    /// <summary>
    /// MyShiftOpenChecksOrders takes one "list" value. MyShiftOpenChecksTable and
    /// MyShiftOpenChecksNumber each format a single "n", which the caller can use to build the
    /// list's entries.
    /// </summary>
    public static string MyShiftOpenChecksOrders(object list) => Table.Format("MyShiftOpenChecksOrders",
        ("list", list));
    public static string MyShiftOpenChecksCash => Table.Get("MyShiftOpenChecksCash");
    public static string MyShiftOpenChecksConfirm => Table.Get("MyShiftOpenChecksConfirm");
    public static string MyShiftOpenChecksApproverNeeded => Table.Get("MyShiftOpenChecksApproverNeeded");
    public static string MyShiftOpenChecksTable(object n) => Table.Format("MyShiftOpenChecksTable",
        ("n", n));
    public static string MyShiftOpenChecksNumber(object n) => Table.Format("MyShiftOpenChecksNumber",
        ("n", n));
    /// <summary>
    /// The MyShiftAction keys are fixed button texts.
    /// </summary>
    public static string MyShiftActionClockOutAnyway => Table.Get("MyShiftActionClockOutAnyway");
    public static string MyShiftActionRetry => Table.Get("MyShiftActionRetry");
    public static string MyShiftActionScanQr => Table.Get("MyShiftActionScanQr");
    public static string MyShiftActionAllowGeo => Table.Get("MyShiftActionAllowGeo");
    public static string MyShiftGeoTitle => Table.Get("MyShiftGeoTitle");
    /// <summary>
    /// MyShiftGeoText passes "radius", the same label used by the MyShiftErrOutside pair.
    /// </summary>
    public static string MyShiftGeoText(object radius) => Table.Format("MyShiftGeoText",
        ("radius", radius));
    public static string MyShiftGeoAllow => Table.Get("MyShiftGeoAllow");
    public static string MyShiftGeoNotNow => Table.Get("MyShiftGeoNotNow");
    /// <summary>
    /// The MyShiftTerminal and MyShiftScan keys are fixed texts.
    /// </summary>
    public static string MyShiftTerminalOnly => Table.Get("MyShiftTerminalOnly");
    public static string MyShiftTerminalProofOk => Table.Get("MyShiftTerminalProofOk");
    public static string MyShiftTerminalProofExpired => Table.Get("MyShiftTerminalProofExpired");
    public static string MyShiftScanTitle => Table.Get("MyShiftScanTitle");
    public static string MyShiftScanHint => Table.Get("MyShiftScanHint");
    public static string MyShiftCameraPermNeeded => Table.Get("MyShiftCameraPermNeeded");
    public static string MyShiftGrantCamera => Table.Get("MyShiftGrantCamera");
    public static string MyShiftTotalsTitle => Table.Get("MyShiftTotalsTitle");
    /// <summary>
    /// MyShiftPeriodSinceShift passes one "time". MyShiftPeriodToday is the plain alternative.
    /// </summary>
    public static string MyShiftPeriodSinceShift(object time) => Table.Format("MyShiftPeriodSinceShift",
        ("time", time));
    public static string MyShiftPeriodToday => Table.Get("MyShiftPeriodToday");
    /// <summary>
    /// The MyShiftTotals keys are labels. The figures beside them are formatted elsewhere.
    /// </summary>
    public static string MyShiftTotalsOrders => Table.Get("MyShiftTotalsOrders");
    public static string MyShiftTotalsOpenTables => Table.Get("MyShiftTotalsOpenTables");
    public static string MyShiftTotalsRevenue => Table.Get("MyShiftTotalsRevenue");
    public static string MyShiftTotalsTips => Table.Get("MyShiftTotalsTips");
    public static string MyShiftTotalsAverage => Table.Get("MyShiftTotalsAverage");
    public static string MyShiftTotalsNote => Table.Get("MyShiftTotalsNote");
    public static string MyShiftTotalsIncomplete => Table.Get("MyShiftTotalsIncomplete");
    /// <summary>
    /// MyShiftReminderChip, MyShiftReminderDismiss and the settings row pair are fixed texts.
    /// </summary>
    public static string MyShiftReminderChip => Table.Get("MyShiftReminderChip");
    public static string MyShiftReminderDismiss => Table.Get("MyShiftReminderDismiss");
    public static string MyShiftSettingsRow => Table.Get("MyShiftSettingsRow");
    public static string MyShiftSettingsRowHint => Table.Get("MyShiftSettingsRowHint");
    /// <summary>
    /// CashTenderReceived, its hint and CashTenderExact are fixed texts.
    /// </summary>
    public static string CashTenderReceived => Table.Get("CashTenderReceived");
    public static string CashTenderReceivedHint => Table.Get("CashTenderReceivedHint");
    public static string CashTenderExact => Table.Get("CashTenderExact");
    /// <summary>
    /// CashTenderChange and CashTenderNotEnough each pass one "amount" and do no arithmetic. For a
    /// bill of 1750 paid with 2000, the caller computes 250 and passes it here. With 1500 tendered,
    /// it computes 250 short and calls CashTenderNotEnough instead.
    /// </summary>
    public static string CashTenderChange(object amount) => Table.Format("CashTenderChange",
        ("amount", amount));
    /// <summary>
    /// The last accessor. The AllKeys array that follows repeats the keys as literals, "Table"
    /// among them rather than "TableText", and ends with a trailing comma, which C# allows in array
    /// initializers. A new accessor's key has to be added to AllKeys and to Keys by hand.
    /// </summary>
    public static string CashTenderNotEnough(object amount) => Table.Format("CashTenderNotEnough",
        ("amount", amount));

    /// <summary>All canonical keys.</summary>
    public static readonly string[] AllKeys = new string[]
    {
        "AppTitle",
        "SignIn",
        "SignOut",
        "Email",
        "Password",
        "InvalidCredentials",
        "SigningIn",
        "NoOrders",
        "Refresh",
        "Live",
        "Offline",
        "AuthFailed",
        "AllLocations",
        "FilterAll",
        "StatusNew",
        "StatusInProgress",
        "StatusAwaitingPickup",
        "StatusPending",
        "StatusCompleted",
        "StatusCancelled",
        "StatusPaid",
        "MarkAsPaid",
        "SendToKitchen",
        "MarkCompleted",
        "CancelOrder",
        "DismissWaiter",
        "WaiterCalling",
        "WaiterAcknowledged",
        "OutsideZone",
        "PhoneNewCustomer",
        "PhonePriorCompleted",
        "PhoneLifetimeSpent",
        "PhoneTotalAll",
        "PaymentCash",
        "PaymentCardOnDelivery",
        "PaymentOnline",
        "CourierNotesLabel",
        "CustomerNotesLabel",
        "ScheduledForLabel",
        "AsapLabel",
        "PickupSelfLabel",
        "MinutesShort",
        "OrderItems",
        "Total",
        "Unconfirmed",
        "Table",
        "Confirm",
        "Cancel",
        "ConfirmTitle",
        "ConfirmCancelOrderMsg",
        "ConfirmPaidMsg",
        "StateNew",
        "StateAccepted",
        "StatePreparing",
        "StateReady",
        "StateServed",
        "StatePaid",
        "StateRejected",
        "StateCancelled",
        "ActionAccept",
        "ActionStartPreparing",
        "ActionMarkReady",
        "ActionServe",
        "ActionMarkPaid",
        "ActionReject",
        "ActionCancel",
        "OrderNumber",
        "LocationLabel",
        "ItemsCount",
        "SignInWithQr",
        "QrSignInTitle",
        "QrCameraPermNeeded",
        "QrGrantPermission",
        "QrEnterManually",
        "QrUseScanner",
        "QrEnterCodeTitle",
        "QrCodeLabel",
        "QrPinLabel",
        "QrAlignHint",
        "QrPinRequired",
        "QrInvalidPin",
        "QrExpired",
        "QrNotFound",
        "QrNotConnected",
        "ErrorPrefix",
        "FlashSentToKitchen",
        "FlashMarkedCompleted",
        "FlashMarkedPaid",
        "FlashAwaitingPickup",
        "FlashOrderCancelled",
        "FlashActionFailed",
        "FlashPending",
        "FlashItemPrefix",
        "ErrorFailedToLoadOrder",
        "RefreshFailed",
        "Retry",
        "ErrorSignInFailed",
        "ErrorNetwork",
        "ErrorAdditionalStep",
        "ChannelServiceName",
        "ChannelServiceDesc",
        "ChannelOrdersName",
        "ChannelOrdersDesc",
        "ChannelInventoryName",
        "ChannelInventoryDesc",
        "NotifOrderFallback",
        "NotifWaiterCall",
        "NotifNewOrder",
        "NotifOrderUpdate",
        "NotifGuestCallsWaiter",
        "NotifSummaryItems",
        "NotifSummaryTotal",
        "NotifOpenToView",
        "SvcWaitingForOrders",
        "SvcConnected",
        "SvcConnecting",
        "SvcReconnecting",
        "SvcSignInRequired",
        "NotifReorder",
        "NotifLowStock",
        "NotifOpenPurchasing",
        "Mine",
        "Settings",
        "TabTables",
        "TabOrders",
        "NewOrder",
        "AllTables",
        "MyTables",
        "NoTables",
        "TableFree",
        "AddItems",
        "PayAndClose",
        "MenuEmpty",
        "NoTable",
        "Stoplist",
        "HasOptions",
        "Ticket",
        "TicketEmpty",
        "AddonsLabel",
        "Quantity",
        "AddToTicket",
        "Payment",
        "PaymentMethod",
        "PaymentCard",
        "Tip",
        "TipNone",
        "TipCustom",
        "GrandTotal",
        "ShiftNoOpenWarning",
        "ShiftChoosePrompt",
        "ShiftAutoSelected",
        "ShiftCashierLabel",
        "FiscalPrinted",
        "FiscalSkipped",
        "FiscalFailed",
        "RoleLabel",
        "Connection",
        "Uncategorized",
        "ErrorNoLocation",
        "NotifOrderReady",
        "ChannelCallsName",
        "ChannelCallsDesc",
        "BrowsingNow",
        "BrowsingNoTable",
        "AppMode",
        "ModeWaiter",
        "ModeMonitor",
        "ModeWaiterDesc",
        "ModeMonitorDesc",
        "ModePickerTitle",
        "ScanTable",
        "ScanTableTitle",
        "ScanAlignHint",
        "ScanNoOrderTitle",
        "ScanNoOrderMsg",
        "ScanStartNewOrder",
        "ScanMultipleTitle",
        "VoiceSection",
        "VoiceModeLabel",
        "VoiceModeHint",
        "VoiceDndLabel",
        "VoiceDndHint",
        "VoiceVolumeLabel",
        "VoiceKeysLabel",
        "VoiceKeysHint",
        "VoiceKeyBindingsTitle",
        "KeyPushToTalk",
        "KeyRepeat",
        "KeyNextAnnouncement",
        "KeyPressPrompt",
        "KeyUnassigned",
        "KeyTapToBind",
        "DeviceSection",
        "DeviceAutostart",
        "DeviceAutostartHint",
        "DeviceWifiKeepAlive",
        "DeviceWifiKeepAliveHint",
        "DeviceBackgroundMode",
        "DeviceBackgroundModeHint",
        "VoiceNoOrder",
        "VoiceItemNotFound",
        "VoiceAdded",
        "VoiceAddedQty",
        "VoiceRemoved",
        "VoiceMarkedReady",
        "VoiceOrderEmpty",
        "VoiceReadOrder",
        "VoiceNoReadyTables",
        "VoiceReadyTables",
        "VoiceAskQty",
        "VoiceWhichItem",
        "AnnounceReady",
        "AnnounceReadyNudge",
        "AnnounceNewOrder",
        "AnnounceNewOrderNoTable",
        "AnnounceWaiterCall",
        "SettingsNotifyAll",
        "SettingsNotifyAllHint",
        "ChannelReadyName",
        "ChannelReadyDesc",
        "NotifTableTitle",
        "NotifOrderNumTitle",
        "NotifReadyItems",
        "NotifOrderReadyNum",
        "CallReasonBill",
        "CallReasonWater",
        "CallReasonMenuHelp",
        "CallReasonOther",
        "AttentionTitle",
        "AttentionGoing",
        "AttentionOpen",
        "AttentionWaitingSec",
        "AttentionWaitingMin",
        "AttentionReadyCount",
        "AnnounceWaiterCallReason",
        "SyncedSecondsAgo",
        "SyncedMinutesAgo",
        "FloorTableMine",
        "FloorTableOrdersCount",
        "FloorTableReady",
        "FloorTablesLoadFailed",
        "FloorTableOrdersTitle",
        "FloorTableNewOrderHere",
        "FloorTableReservation",
        "FloorToServeTitle",
        "FloorServedAction",
        "FloorServeAllReady",
        "FloorServedUndoMsg",
        "FloorUndoAction",
        "FloorItemCancelledMsg",
        "FloorStepBackAction",
        "FloorMoreActions",
        "FloorCancelItemAction",
        "FloorConfirmCancelCookingItem",
        "FloorTakeOrderAction",
        "FloorOrderWaiterLabel",
        "FloorFlashOrderTaken",
        "FloorCancelOrderAskManager",
        "FloorGotIt",
        "TakingMenuFromCache",
        "TakingMenuFromCacheNoTime",
        "TakingMenuLoadFailed",
        "TakingRetry",
        "TakingDraftAppendTitle",
        "TakingSendNew",
        "TakingSending",
        "TakingDraftNewBlock",
        "TakingDraftSentBlock",
        "TakingDraftUnsent",
        "TakingLineStatusNew",
        "TakingLineStatusPreparing",
        "TakingLineStatusReady",
        "TakingLineStatusServed",
        "TakingLineStatusCancelled",
        "TakingDraftBannerTitle",
        "TakingDraftBannerTable",
        "TakingDraftBannerAppend",
        "TakingDraftBannerItems",
        "TakingDraftContinue",
        "TakingDraftDelete",
        "TakingDraftDeleteAction",
        "TakingDraftDeleteConfirmTitle",
        "TakingDraftDeleteConfirmText",
        "TakingLineRemoved",
        "TakingUndo",
        "TakingLineNoteTitle",
        "TakingLineNoteAdd",
        "TakingLineNoteHint",
        "TakingLineNoteApply",
        "TakingLineNoteClear",
        "TakingOrderNotesLabel",
        "TakingNotePresetNoOnion",
        "TakingNotePresetNoGarlic",
        "TakingNotePresetSpicier",
        "TakingNotePresetNotSpicy",
        "TakingNotePresetSauceAside",
        "TakingNotePresetTakeaway",
        "TakingOfflineQueueBar",
        "TakingOfflineQueueBarOnline",
        "TakingOfflineQueueBarNoAccess",
        "TakingOfflineStuck",
        "TakingOfflineStuckOrder",
        "TakingOfflineStuckTableOrder",
        "TakingOfflineStuckRetry",
        "TakingOfflineStuckDelete",
        "TakingOfflineStuckDeleteTitle",
        "TakingOfflineStuckDeleteText",
        "TakingOfflineStuckDeleteKeep",
        "TakingGuestsLabel",
        "TakingGuestsFewer",
        "TakingGuestsMore",
        "TakingGuestAll",
        "TakingGuestChip",
        "TakingGuestNone",
        "TakingCourseLabel",
        "TakingCourseHeld",
        "TakingDishInfo",
        "TakingDishAdd",
        "TakingDishAllergens",
        "TakingDishNutrition",
        "TakingDishKcal",
        "TakingDishProteins",
        "TakingDishFats",
        "TakingDishCarbs",
        "TakingDishCookingTime",
        "TakingDishSpecs",
        "TakingDishIncludes",
        "SyncPaymentUncertain",
        "SyncJournalWriteFailed",
        "SyncCheckingPayment",
        "SyncFailed",
        "SyncAcknowledge",
        "SyncDiscard",
        "SyncDiscardConfirm",
        "SyncKeep",
        "SyncEditPending",
        "SyncCopyFrom",
        "SyncLoadFailed",
        "SyncShiftPendingSync",
        "SyncShiftCloseOffline",
        "SyncShiftClosedPendingZ",
        "SyncHealthQueue",
        "SyncHealthMoney",
        "SyncHealthMoneyUnknown",
        "SyncHealthUncertain",
        "SyncHealthBridge",
        "SyncHealthWindow",
        "SyncHealthWindowUnknown",
        "SyncHealthWindowClosed",
        "SyncHealthRenew",
        "SyncHealthStorageLow",
        "SyncHealthIncomplete",
        "SyncHealthLastCloud",
        "SyncHealthLastCloudUnknown",
        "PosNewOrder",
        "PosAddItems",
        "PosCancel",
        "PosNoTable",
        "PosMenuEmpty",
        "PosStoplist",
        "PosHasOptions",
        "PosTicket",
        "PosTicketEmpty",
        "PosSendToKitchen",
        "PosTotal",
        "PosAddonsLabel",
        "PosQuantity",
        "PosAddToTicket",
        "PosPayment",
        "PosPaymentMethod",
        "PosPaymentCash",
        "PosPaymentCard",
        "PosPaymentOnline",
        "PosTip",
        "PosTipNone",
        "PosTipCustom",
        "PosGrandTotal",
        "PosMarkAsPaid",
        "PosShiftNoOpenWarning",
        "PosShiftChoosePrompt",
        "PosShiftAutoSelected",
        "PosShiftCashierLabel",
        "PosUncategorized",
        "PosErrorNoLocation",
        "PosFlashActionFailed",
        "PosFiscalPrinted",
        "PosFiscalSkipped",
        "PosFiscalFailed",
        "PosCharge",
        "PosSearch",
        "PosAllCategories",
        "PosViewLabel",
        "PosViewList",
        "PosViewTiles",
        "PosModeLabel",
        "PosModeTable",
        "PosModeCounter",
        "PosFiscalViaLanSuffix",
        "PosShiftSection",
        "PosShiftManagement",
        "PosOpenShift",
        "PosOpenShiftTitle",
        "PosCloseShift",
        "PosCloseShiftTitle",
        "PosConfirmClose",
        "PosOpeningFloat",
        "PosOpeningFloatHint",
        "PosCountedCash",
        "PosCountedCashHint",
        "PosExpectedCash",
        "PosShortage",
        "PosOverage",
        "PosExactMatch",
        "PosCashInOut",
        "PosMovementPayIn",
        "PosMovementPayOut",
        "PosMovementDrop",
        "PosAmount",
        "PosReasonOptional",
        "PosNoteOptional",
        "PosAddMovement",
        "PosXReport",
        "PosZReport",
        "PosShiftHistory",
        "PosNoClosedShifts",
        "PosSalesCash",
        "PosSalesCard",
        "PosSalesOther",
        "PosGrossSales",
        "PosPayInTotal",
        "PosPayOutTotal",
        "PosDropsTotal",
        "PosShiftOpenedAt",
        "PosShiftClosedAt",
        "PosShiftLoadError",
        "PosShiftActionError",
        "PosShiftNoLocation",
        "PosShiftChooseLocation",
        "PosShiftLocationLabel",
        "PosShiftBusyToast",
        "PosLoading",
        "PosBack",
        "PosShiftOpenChip",
        "PosShiftClosedChip",
        "PosShiftRequired",
        "PosScanTitle",
        "PosScanCameraPermNeeded",
        "PosScanGrantPermission",
        "PosScanHint",
        "PosScanNothingYet",
        "PosScanDone",
        "PosScanAdded",
        "PosScanAddedMarked",
        "PosScanNotFound",
        "PosScanUnavailable",
        "PosScanAlcoholCurfew",
        "PosScanMarkingRequired",
        "PosScanZeroWeight",
        "PosScanUndecodable",
        "PosScanTicketClosed",
        "PosScanAddedWeighed",
        "PosReceiptsHistory",
        "PosNoReceipts",
        "PosReceiptNumberLabel",
        "PosPartiallyRefunded",
        "PosFullyRefunded",
        "PosRefund",
        "PosExchange",
        "PosRefundHint",
        "PosExchangeHint",
        "PosRefundFull",
        "PosRefundRemaining",
        "PosRefundMethod",
        "PosRefundReasonPlaceholder",
        "PosRefundTotal",
        "PosRefundForReceipt",
        "PosRefundConfirm",
        "PosExchangeProceed",
        "PosRefundDone",
        "PosExchangeStartNew",
        "PosRefundNothing",
        "PosRefundExceeds",
        "PosReceiptsLoadError",
        "PosSaveError",
        "PosExchangeInProgress",
        "PosOperatorChipLabel",
        "PosPinSwitchTitle",
        "PosPinSwitchHint",
        "PosPinApproveTitle",
        "PosPinApproveHintDiscount",
        "PosPinApproveHintVoid",
        "PosPinApproveHintRefund",
        "PosPinInputPlaceholder",
        "PosPinInvalid",
        "PosPinNoApproveRights",
        "PosPinSubmit",
        "PosPinNetworkError",
        "PosOperatorReset",
        "PosHallChipLabel",
        "PosHallPanelTitle",
        "PosHallTabScheme",
        "PosHallTabReservations",
        "PosHallTabCalls",
        "PosHallSchemeEmpty",
        "PosHallSchemeStartOrder",
        "PosHallSchemeLegendFree",
        "PosHallSchemeLegendOccupied",
        "PosHallSchemeLegendReserved",
        "PosHallSchemeLegendCall",
        "PosHallSchemeLegendReady",
        "PosHallSchemeZoomIn",
        "PosHallSchemeZoomOut",
        "PosHallSchemeBar",
        "PosHallSchemeKitchen",
        "PosHallRsvNew",
        "PosHallRsvShowPast",
        "PosHallRsvEmpty",
        "PosHallRsvToday",
        "PosHallRsvGuests",
        "PosHallRsvSourceAdmin",
        "PosHallRsvSourceGuest",
        "PosHallRsvTable",
        "PosHallRsvAnyTable",
        "PosHallRsvStatusPending",
        "PosHallRsvStatusConfirmed",
        "PosHallRsvStatusSeated",
        "PosHallRsvStatusCompleted",
        "PosHallRsvStatusCancelled",
        "PosHallRsvStatusNoShow",
        "PosHallRsvActionConfirm",
        "PosHallRsvActionSeat",
        "PosHallRsvActionComplete",
        "PosHallRsvActionNoShow",
        "PosHallRsvActionCancel",
        "PosHallRsvOpenTicket",
        "PosHallRsvOverlapWarning",
        "PosHallRsvCreated",
        "PosHallRsvCreateError",
        "PosHallRsvDate",
        "PosHallRsvTime",
        "PosHallRsvDuration",
        "PosHallRsvMinutes",
        "PosHallRsvPartySize",
        "PosHallRsvGuestName",
        "PosHallRsvGuestNameRequired",
        "PosHallRsvPhone",
        "PosHallRsvComment",
        "PosHallRsvSubmit",
        "PosHallCallEmpty",
        "PosHallCallAcknowledge",
        "PosHallCallJustNow",
        "PosHallCallMinAgo",
        "PosHallCallTableFallback",
        "PosHallLoadError",
        "PosCashDiscount",
        "PosCashPrice",
        "PosReasonCashierError",
        "PosReasonGuestDecline",
        "PosReasonDishDefect",
        "PosReasonLongWait",
        "PosReasonTestTraining",
        "PosOnlineOrders",
        "PosOnlineSearchHint",
        "PosOnlineFilterHandoff",
        "PosOnlineFilterAll",
        "PosOnlineNoResults",
        "PosOnlineRefreshFailed",
        "PosOnlineRetry",
        "PosHandOver",
        "PosHandedOverBadge",
        "PosHandedOverToast",
        "PosHandOverLoadedPay",
        "PosPaidBadge",
        "PosUnpaidBadge",
        "PosRefundedBadge",
        "PosRefundOrderPrepFailed",
        "PosFiscalServiceLine",
        "PosCategoryNavBack",
        "PosCategoryNavAll",
        "PosCategoryItemCount",
        "PosCategorySubCount",
        "PosCategoryNavLabel",
        "PosCategoryNavStrip",
        "PosCategoryNavDrill",
        "PosPaySending",
        "PosPaidSummary",
        "PosPayFailedTitle",
        "PosPayRetry",
        "PosPayClose",
        "PosPayToTables",
        "PosPayCanonPending",
        "PosPayCanonConfirmed",
        "PosPayCanonUnconfirmed",
        "PosPayReceiptNotRecorded",
        "PosPayNoDetailsNoReceipt",
        "PosOfflineBadge",
        "PosOfflineQueued",
        "PosWeakWifiBadge",
        "PosWeakWifiHint",
        "PosOfflineOrderQueued",
        "PosOfflineQuarantined",
        "PosFiscalOfflineNoBridge",
        "PosRegisterNameLabel",
        "PosRegisterNameHint",
        "PosRegisterNamePlaceholder",
        "PosRegisterNameSaved",
        "PosRemoteLockTitle",
        "PosRemoteLockHint",
        "PosRemoteLockReason",
        "PosLockedBy",
        "PosRetiredTitle",
        "PosRetiredHint",
        "PosRetiredBy",
        "PosUnlockButton",
        "PosReturnButton",
        "PosUnlockError",
        "PosRegisterPinHint",
        "PosTakingMenuFromCache",
        "PosTakingMenuFromCacheNoTime",
        "PosTakingMenuLoadFailed",
        "PosTakingRetry",
        "PosTakingDraftAppendTitle",
        "PosTakingSendNew",
        "PosTakingSending",
        "PosTakingDraftNewBlock",
        "PosTakingDraftSentBlock",
        "PosTakingDraftUnsent",
        "PosTakingLineStatusNew",
        "PosTakingLineStatusPreparing",
        "PosTakingLineStatusReady",
        "PosTakingLineStatusServed",
        "PosTakingLineStatusCancelled",
        "PosTakingDraftDeleteAction",
        "PosTakingDraftDeleteConfirmTitle",
        "PosTakingDraftDeleteConfirmText",
        "PosTakingLineRemoved",
        "PosTakingUndo",
        "PosTakingLineNoteTitle",
        "PosTakingLineNoteAdd",
        "PosTakingLineNoteHint",
        "PosTakingLineNoteApply",
        "PosTakingLineNoteClear",
        "PosTakingOrderNotesLabel",
        "PosTakingNotePresetNoOnion",
        "PosTakingNotePresetNoGarlic",
        "PosTakingNotePresetSpicier",
        "PosTakingNotePresetNotSpicy",
        "PosTakingNotePresetSauceAside",
        "PosTakingNotePresetTakeaway",
        "PosTakingGuestsLabel",
        "PosTakingGuestsFewer",
        "PosTakingGuestsMore",
        "PosTakingGuestAll",
        "PosTakingGuestChip",
        "PosTakingGuestNone",
        "PosTakingCourseLabel",
        "PosTakingCourseHeld",
        "PosTakingDishInfo",
        "PosTakingDishAdd",
        "PosTakingDishAllergens",
        "PosTakingDishNutrition",
        "PosTakingDishKcal",
        "PosTakingDishProteins",
        "PosTakingDishFats",
        "PosTakingDishCarbs",
        "PosTakingDishCookingTime",
        "PosTakingDishSpecs",
        "PosTakingDishIncludes",
        "PosTakingEgaisSaleRefused",
        "PosTakingBillMergedRefused",
        "PosTakingMarkingSaleRefused",
        "PosTakingAlcoholRemoteRefused",
        "PosTakingGuestAllergyOpen",
        "PosTakingGuestAllergyTitle",
        "PosTakingGuestAllergyEdit",
        "PosTakingGuestAllergyContains",
        "PosTakingGuestAllergyHint",
        "PosTakingGuestAllergyAllergens",
        "PosTakingGuestAllergyNote",
        "PosTakingGuestAllergyNotePlaceholder",
        "PosTakingGuestAllergyClear",
        "PosTakingGuestAllergySave",
        "PosTakingGuestAllergyCancel",
        "PosTakingGuestAllergyNotSaved",
        "BillBillAction",
        "BillTransferAction",
        "BillPrecheckPrintedAt",
        "BillBillTitle",
        "BillOrderLabel",
        "BillTableLabel",
        "BillWaiterLabel",
        "BillSubtotal",
        "BillDiscount",
        "BillServiceFee",
        "BillDeliveryFee",
        "BillPackagingFee",
        "BillTip",
        "BillTotal",
        "BillPaid",
        "BillRemaining",
        "BillPaidProgress",
        "BillFullyPaid",
        "BillEmptyBill",
        "BillLoading",
        "BillLoadFailed",
        "BillClose",
        "BillPayAction",
        "BillPrintAction",
        "BillPrinting",
        "BillPrintedOk",
        "BillPrintedOnRegister",
        "BillPrintQueued",
        "BillPrintFailed",
        "BillRetry",
        "BillReasonNoPrinter",
        "BillReasonNoBridge",
        "BillReasonRegisterNoText",
        "BillReasonOffline",
        "BillPrecheckMarkFailed",
        "BillPaperTitle",
        "BillPaperDate",
        "BillPaperNotFiscal",
        "BillPrintLangAction",
        "BillPrintLangTitle",
        "BillPrintLangBoth",
        "BillQrAction",
        "BillQrTitle",
        "BillQrHint",
        "BillQrProviderUnknown",
        "BillQrProviderOff",
        "BillQrNoTable",
        "BillGuestAmountMayDiffer",
        "BillGuestDiffTax",
        "BillGuestDiffManualDiscount",
        "BillGuestDiffCoupon",
        "BillGuestDiffDelivery",
        "BillTransferTitle",
        "BillTransferFrom",
        "BillTransferFree",
        "BillTransferBusy",
        "BillTransferBusyHint",
        "BillTransferNone",
        "BillTransferConfirm",
        "BillTransferConfirmAction",
        "BillCancel",
        "BillTransferDone",
        "BillTransferUnconfirmed",
        "BillBlockTerminal",
        "BillBlockPaid",
        "BillBlockAggregator",
        "BillBlockNoTable",
        "BillBlockSameTable",
        "BillBlockOtherLocation",
        "MyShiftTitle",
        "MyShiftLoading",
        "MyShiftLoadFailed",
        "MyShiftRefresh",
        "MyShiftBack",
        "MyShiftStatusNotStarted",
        "MyShiftStatusOnShift",
        "MyShiftStatusOnBreak",
        "MyShiftStatusForgotten",
        "MyShiftPlannedToday",
        "MyShiftNoPlanToday",
        "MyShiftBtnStart",
        "MyShiftBtnBreak",
        "MyShiftBtnBackToWork",
        "MyShiftBtnEnd",
        "MyShiftConfirmEndTitle",
        "MyShiftConfirmEndText",
        "MyShiftCancel",
        "MyShiftDoneIn",
        "MyShiftDoneOut",
        "MyShiftDoneBreakStart",
        "MyShiftDoneBreakEnd",
        "MyShiftErrAlreadyIn",
        "MyShiftErrAlreadyInOtherDay",
        "MyShiftErrNotIn",
        "MyShiftErrAlreadyOnBreak",
        "MyShiftErrNotOnBreak",
        "MyShiftErrBreakLimit",
        "MyShiftErrTerminalRequired",
        "MyShiftErrInvalidTerminal",
        "MyShiftErrTerminalMismatch",
        "MyShiftErrOutside",
        "MyShiftErrOutsideNoGeo",
        "MyShiftErrTimesheetLocked",
        "MyShiftErrInvalidPin",
        "MyShiftErrPinLocked",
        "MyShiftErrEmployeesOnly",
        "MyShiftErrBusy",
        "MyShiftErrNetwork",
        "MyShiftErrSignedOut",
        "MyShiftErrUnknown",
        "MyShiftReviewPending",
        "MyShiftReviewNoted",
        "MyShiftReasonOutside",
        "MyShiftReasonEarly",
        "MyShiftReasonLate",
        "MyShiftReasonMinGap",
        "MyShiftOpenChecksTitle",
        "MyShiftOpenChecksOrders",
        "MyShiftOpenChecksCash",
        "MyShiftOpenChecksConfirm",
        "MyShiftOpenChecksApproverNeeded",
        "MyShiftOpenChecksTable",
        "MyShiftOpenChecksNumber",
        "MyShiftActionClockOutAnyway",
        "MyShiftActionRetry",
        "MyShiftActionScanQr",
        "MyShiftActionAllowGeo",
        "MyShiftGeoTitle",
        "MyShiftGeoText",
        "MyShiftGeoAllow",
        "MyShiftGeoNotNow",
        "MyShiftTerminalOnly",
        "MyShiftTerminalProofOk",
        "MyShiftTerminalProofExpired",
        "MyShiftScanTitle",
        "MyShiftScanHint",
        "MyShiftCameraPermNeeded",
        "MyShiftGrantCamera",
        "MyShiftTotalsTitle",
        "MyShiftPeriodSinceShift",
        "MyShiftPeriodToday",
        "MyShiftTotalsOrders",
        "MyShiftTotalsOpenTables",
        "MyShiftTotalsRevenue",
        "MyShiftTotalsTips",
        "MyShiftTotalsAverage",
        "MyShiftTotalsNote",
        "MyShiftTotalsIncomplete",
        "MyShiftReminderChip",
        "MyShiftReminderDismiss",
        "MyShiftSettingsRow",
        "MyShiftSettingsRowHint",
        "CashTenderReceived",
        "CashTenderReceivedHint",
        "CashTenderExact",
        "CashTenderChange",
        "CashTenderNotEnough",
    };

    /// <summary>Typed keys — the safe way to reference a canonical string.</summary>
    public static class Keys
    {
        /// <summary>
        /// Keys holds const strings, so the compiler copies each value into every call site,
        /// including call sites in other assemblies. If a value changes, assemblies that reference
        /// it keep the old text until they are recompiled. Here each constant's value equals its
        /// own name. Table.Get(Keys.AppTitle) reads the same key as the AppTitle property.
        /// </summary>
        public const string AppTitle = "AppTitle";
        public const string SignIn = "SignIn";
        public const string SignOut = "SignOut";
        public const string Email = "Email";
        public const string Password = "Password";
        public const string InvalidCredentials = "InvalidCredentials";
        public const string SigningIn = "SigningIn";
        public const string NoOrders = "NoOrders";
        public const string Refresh = "Refresh";
        public const string Live = "Live";
        public const string Offline = "Offline";
        public const string AuthFailed = "AuthFailed";
        public const string AllLocations = "AllLocations";
        public const string FilterAll = "FilterAll";
        public const string StatusNew = "StatusNew";
        public const string StatusInProgress = "StatusInProgress";
        public const string StatusAwaitingPickup = "StatusAwaitingPickup";
        public const string StatusPending = "StatusPending";
        public const string StatusCompleted = "StatusCompleted";
        public const string StatusCancelled = "StatusCancelled";
        public const string StatusPaid = "StatusPaid";
        public const string MarkAsPaid = "MarkAsPaid";
        public const string SendToKitchen = "SendToKitchen";
        public const string MarkCompleted = "MarkCompleted";
        public const string CancelOrder = "CancelOrder";
        public const string DismissWaiter = "DismissWaiter";
        public const string WaiterCalling = "WaiterCalling";
        public const string WaiterAcknowledged = "WaiterAcknowledged";
        public const string OutsideZone = "OutsideZone";
        public const string PhoneNewCustomer = "PhoneNewCustomer";
        public const string PhonePriorCompleted = "PhonePriorCompleted";
        public const string PhoneLifetimeSpent = "PhoneLifetimeSpent";
        public const string PhoneTotalAll = "PhoneTotalAll";
        public const string PaymentCash = "PaymentCash";
        public const string PaymentCardOnDelivery = "PaymentCardOnDelivery";
        public const string PaymentOnline = "PaymentOnline";
        public const string CourierNotesLabel = "CourierNotesLabel";
        public const string CustomerNotesLabel = "CustomerNotesLabel";
        public const string ScheduledForLabel = "ScheduledForLabel";
        public const string AsapLabel = "AsapLabel";
        public const string PickupSelfLabel = "PickupSelfLabel";
        public const string MinutesShort = "MinutesShort";
        public const string OrderItems = "OrderItems";
        public const string Total = "Total";
        public const string Unconfirmed = "Unconfirmed";
        /// <summary>
        /// Inside Keys, the simple name Table refers to this constant, because a nested class's own
        /// members are found first during name lookup. Code added inside Keys that needs the string
        /// table has to write WorkStrings.Table.
        /// </summary>
        public const string Table = "Table";
        public const string Confirm = "Confirm";
        public const string Cancel = "Cancel";
        public const string ConfirmTitle = "ConfirmTitle";
        public const string ConfirmCancelOrderMsg = "ConfirmCancelOrderMsg";
        public const string ConfirmPaidMsg = "ConfirmPaidMsg";
        public const string StateNew = "StateNew";
        public const string StateAccepted = "StateAccepted";
        public const string StatePreparing = "StatePreparing";
        public const string StateReady = "StateReady";
        public const string StateServed = "StateServed";
        public const string StatePaid = "StatePaid";
        public const string StateRejected = "StateRejected";
        public const string StateCancelled = "StateCancelled";
        public const string ActionAccept = "ActionAccept";
        public const string ActionStartPreparing = "ActionStartPreparing";
        public const string ActionMarkReady = "ActionMarkReady";
        public const string ActionServe = "ActionServe";
        public const string ActionMarkPaid = "ActionMarkPaid";
        public const string ActionReject = "ActionReject";
        public const string ActionCancel = "ActionCancel";
        public const string OrderNumber = "OrderNumber";
        public const string LocationLabel = "LocationLabel";
        public const string ItemsCount = "ItemsCount";
        public const string SignInWithQr = "SignInWithQr";
        public const string QrSignInTitle = "QrSignInTitle";
        public const string QrCameraPermNeeded = "QrCameraPermNeeded";
        public const string QrGrantPermission = "QrGrantPermission";
        public const string QrEnterManually = "QrEnterManually";
        public const string QrUseScanner = "QrUseScanner";
        public const string QrEnterCodeTitle = "QrEnterCodeTitle";
        public const string QrCodeLabel = "QrCodeLabel";
        public const string QrPinLabel = "QrPinLabel";
        public const string QrAlignHint = "QrAlignHint";
        public const string QrPinRequired = "QrPinRequired";
        public const string QrInvalidPin = "QrInvalidPin";
        public const string QrExpired = "QrExpired";
        public const string QrNotFound = "QrNotFound";
        /// <summary>
        /// This key's text is filled in by FormatPositional in QrNotConnected. A caller using the
        /// key directly has to pass a positional argument, not a named pair.
        /// </summary>
        public const string QrNotConnected = "QrNotConnected";
        public const string ErrorPrefix = "ErrorPrefix";
        public const string FlashSentToKitchen = "FlashSentToKitchen";
        public const string FlashMarkedCompleted = "FlashMarkedCompleted";
        public const string FlashMarkedPaid = "FlashMarkedPaid";
        public const string FlashAwaitingPickup = "FlashAwaitingPickup";
        public const string FlashOrderCancelled = "FlashOrderCancelled";
        public const string FlashActionFailed = "FlashActionFailed";
        public const string FlashPending = "FlashPending";
        public const string FlashItemPrefix = "FlashItemPrefix";
        public const string ErrorFailedToLoadOrder = "ErrorFailedToLoadOrder";
        public const string RefreshFailed = "RefreshFailed";
        public const string Retry = "Retry";
        public const string ErrorSignInFailed = "ErrorSignInFailed";
        public const string ErrorNetwork = "ErrorNetwork";
        public const string ErrorAdditionalStep = "ErrorAdditionalStep";
        public const string ChannelServiceName = "ChannelServiceName";
        public const string ChannelServiceDesc = "ChannelServiceDesc";
        public const string ChannelOrdersName = "ChannelOrdersName";
        public const string ChannelOrdersDesc = "ChannelOrdersDesc";
        public const string ChannelInventoryName = "ChannelInventoryName";
        public const string ChannelInventoryDesc = "ChannelInventoryDesc";
        public const string NotifOrderFallback = "NotifOrderFallback";
        public const string NotifWaiterCall = "NotifWaiterCall";
        public const string NotifNewOrder = "NotifNewOrder";
        public const string NotifOrderUpdate = "NotifOrderUpdate";
        public const string NotifGuestCallsWaiter = "NotifGuestCallsWaiter";
        public const string NotifSummaryItems = "NotifSummaryItems";
        public const string NotifSummaryTotal = "NotifSummaryTotal";
        public const string NotifOpenToView = "NotifOpenToView";
        public const string SvcWaitingForOrders = "SvcWaitingForOrders";
        public const string SvcConnected = "SvcConnected";
        public const string SvcConnecting = "SvcConnecting";
        public const string SvcReconnecting = "SvcReconnecting";
        public const string SvcSignInRequired = "SvcSignInRequired";
        public const string NotifReorder = "NotifReorder";
        public const string NotifLowStock = "NotifLowStock";
        public const string NotifOpenPurchasing = "NotifOpenPurchasing";
        public const string Mine = "Mine";
        public const string Settings = "Settings";
        public const string TabTables = "TabTables";
        public const string TabOrders = "TabOrders";
        public const string NewOrder = "NewOrder";
        public const string AllTables = "AllTables";
        public const string MyTables = "MyTables";
        public const string NoTables = "NoTables";
        public const string TableFree = "TableFree";
        public const string AddItems = "AddItems";
        public const string PayAndClose = "PayAndClose";
        public const string MenuEmpty = "MenuEmpty";
        public const string NoTable = "NoTable";
        public const string Stoplist = "Stoplist";
        public const string HasOptions = "HasOptions";
        public const string Ticket = "Ticket";
        public const string TicketEmpty = "TicketEmpty";
        public const string AddonsLabel = "AddonsLabel";
        public const string Quantity = "Quantity";
        public const string AddToTicket = "AddToTicket";
        public const string Payment = "Payment";
        public const string PaymentMethod = "PaymentMethod";
        public const string PaymentCard = "PaymentCard";
        public const string Tip = "Tip";
        public const string TipNone = "TipNone";
        public const string TipCustom = "TipCustom";
        public const string GrandTotal = "GrandTotal";
        public const string ShiftNoOpenWarning = "ShiftNoOpenWarning";
        public const string ShiftChoosePrompt = "ShiftChoosePrompt";
        /// <summary>
        /// ShiftAutoSelected names formatted text. Passing this key to Table.Get instead of
        /// Table.Format would leave out the "name" value.
        /// </summary>
        public const string ShiftAutoSelected = "ShiftAutoSelected";
        public const string ShiftCashierLabel = "ShiftCashierLabel";
        public const string FiscalPrinted = "FiscalPrinted";
        public const string FiscalSkipped = "FiscalSkipped";
        public const string FiscalFailed = "FiscalFailed";
        public const string RoleLabel = "RoleLabel";
        public const string Connection = "Connection";
        public const string Uncategorized = "Uncategorized";
        public const string ErrorNoLocation = "ErrorNoLocation";
        public const string NotifOrderReady = "NotifOrderReady";
        public const string ChannelCallsName = "ChannelCallsName";
        public const string ChannelCallsDesc = "ChannelCallsDesc";
        public const string BrowsingNow = "BrowsingNow";
        public const string BrowsingNoTable = "BrowsingNoTable";
        public const string AppMode = "AppMode";
        public const string ModeWaiter = "ModeWaiter";
        public const string ModeMonitor = "ModeMonitor";
        public const string ModeWaiterDesc = "ModeWaiterDesc";
        public const string ModeMonitorDesc = "ModeMonitorDesc";
        public const string ModePickerTitle = "ModePickerTitle";
        public const string ScanTable = "ScanTable";
        public const string ScanTableTitle = "ScanTableTitle";
        public const string ScanAlignHint = "ScanAlignHint";
        public const string ScanNoOrderTitle = "ScanNoOrderTitle";
        public const string ScanNoOrderMsg = "ScanNoOrderMsg";
        public const string ScanStartNewOrder = "ScanStartNewOrder";
        public const string ScanMultipleTitle = "ScanMultipleTitle";
        public const string VoiceSection = "VoiceSection";
        public const string VoiceModeLabel = "VoiceModeLabel";
        public const string VoiceModeHint = "VoiceModeHint";
        public const string VoiceDndLabel = "VoiceDndLabel";
        public const string VoiceDndHint = "VoiceDndHint";
        public const string VoiceVolumeLabel = "VoiceVolumeLabel";
        public const string VoiceKeysLabel = "VoiceKeysLabel";
        public const string VoiceKeysHint = "VoiceKeysHint";
        public const string VoiceKeyBindingsTitle = "VoiceKeyBindingsTitle";
        public const string KeyPushToTalk = "KeyPushToTalk";
        public const string KeyRepeat = "KeyRepeat";
        public const string KeyNextAnnouncement = "KeyNextAnnouncement";
        public const string KeyPressPrompt = "KeyPressPrompt";
        public const string KeyUnassigned = "KeyUnassigned";
        public const string KeyTapToBind = "KeyTapToBind";
        public const string DeviceSection = "DeviceSection";
        public const string DeviceAutostart = "DeviceAutostart";
        public const string DeviceAutostartHint = "DeviceAutostartHint";
        public const string DeviceWifiKeepAlive = "DeviceWifiKeepAlive";
        public const string DeviceWifiKeepAliveHint = "DeviceWifiKeepAliveHint";
        public const string DeviceBackgroundMode = "DeviceBackgroundMode";
        public const string DeviceBackgroundModeHint = "DeviceBackgroundModeHint";
        public const string VoiceNoOrder = "VoiceNoOrder";
        public const string VoiceItemNotFound = "VoiceItemNotFound";
        public const string VoiceAdded = "VoiceAdded";
        public const string VoiceAddedQty = "VoiceAddedQty";
        public const string VoiceRemoved = "VoiceRemoved";
        public const string VoiceMarkedReady = "VoiceMarkedReady";
        public const string VoiceOrderEmpty = "VoiceOrderEmpty";
        public const string VoiceReadOrder = "VoiceReadOrder";
        public const string VoiceNoReadyTables = "VoiceNoReadyTables";
        public const string VoiceReadyTables = "VoiceReadyTables";
        public const string VoiceAskQty = "VoiceAskQty";
        public const string VoiceWhichItem = "VoiceWhichItem";
        public const string AnnounceReady = "AnnounceReady";
        public const string AnnounceReadyNudge = "AnnounceReadyNudge";
        public const string AnnounceNewOrder = "AnnounceNewOrder";
        public const string AnnounceNewOrderNoTable = "AnnounceNewOrderNoTable";
        public const string AnnounceWaiterCall = "AnnounceWaiterCall";
        public const string SettingsNotifyAll = "SettingsNotifyAll";
        public const string SettingsNotifyAllHint = "SettingsNotifyAllHint";
        public const string ChannelReadyName = "ChannelReadyName";
        public const string ChannelReadyDesc = "ChannelReadyDesc";
        public const string NotifTableTitle = "NotifTableTitle";
        public const string NotifOrderNumTitle = "NotifOrderNumTitle";
        public const string NotifReadyItems = "NotifReadyItems";
        public const string NotifOrderReadyNum = "NotifOrderReadyNum";
        public const string CallReasonBill = "CallReasonBill";
        public const string CallReasonWater = "CallReasonWater";
        public const string CallReasonMenuHelp = "CallReasonMenuHelp";
        public const string CallReasonOther = "CallReasonOther";
        public const string AttentionTitle = "AttentionTitle";
        public const string AttentionGoing = "AttentionGoing";
        public const string AttentionOpen = "AttentionOpen";
        public const string AttentionWaitingSec = "AttentionWaitingSec";
        public const string AttentionWaitingMin = "AttentionWaitingMin";
        public const string AttentionReadyCount = "AttentionReadyCount";
        public const string AnnounceWaiterCallReason = "AnnounceWaiterCallReason";
        public const string SyncedSecondsAgo = "SyncedSecondsAgo";
        public const string SyncedMinutesAgo = "SyncedMinutesAgo";
        public const string FloorTableMine = "FloorTableMine";
        public const string FloorTableOrdersCount = "FloorTableOrdersCount";
        public const string FloorTableReady = "FloorTableReady";
        public const string FloorTablesLoadFailed = "FloorTablesLoadFailed";
        public const string FloorTableOrdersTitle = "FloorTableOrdersTitle";
        public const string FloorTableNewOrderHere = "FloorTableNewOrderHere";
        public const string FloorTableReservation = "FloorTableReservation";
        public const string FloorToServeTitle = "FloorToServeTitle";
        public const string FloorServedAction = "FloorServedAction";
        public const string FloorServeAllReady = "FloorServeAllReady";
        public const string FloorServedUndoMsg = "FloorServedUndoMsg";
        public const string FloorUndoAction = "FloorUndoAction";
        public const string FloorItemCancelledMsg = "FloorItemCancelledMsg";
        public const string FloorStepBackAction = "FloorStepBackAction";
        public const string FloorMoreActions = "FloorMoreActions";
        public const string FloorCancelItemAction = "FloorCancelItemAction";
        public const string FloorConfirmCancelCookingItem = "FloorConfirmCancelCookingItem";
        public const string FloorTakeOrderAction = "FloorTakeOrderAction";
        public const string FloorOrderWaiterLabel = "FloorOrderWaiterLabel";
        public const string FloorFlashOrderTaken = "FloorFlashOrderTaken";
        public const string FloorCancelOrderAskManager = "FloorCancelOrderAskManager";
        public const string FloorGotIt = "FloorGotIt";
        public const string TakingMenuFromCache = "TakingMenuFromCache";
        public const string TakingMenuFromCacheNoTime = "TakingMenuFromCacheNoTime";
        public const string TakingMenuLoadFailed = "TakingMenuLoadFailed";
        public const string TakingRetry = "TakingRetry";
        public const string TakingDraftAppendTitle = "TakingDraftAppendTitle";
        public const string TakingSendNew = "TakingSendNew";
        public const string TakingSending = "TakingSending";
        public const string TakingDraftNewBlock = "TakingDraftNewBlock";
        public const string TakingDraftSentBlock = "TakingDraftSentBlock";
        public const string TakingDraftUnsent = "TakingDraftUnsent";
        public const string TakingLineStatusNew = "TakingLineStatusNew";
        public const string TakingLineStatusPreparing = "TakingLineStatusPreparing";
        public const string TakingLineStatusReady = "TakingLineStatusReady";
        public const string TakingLineStatusServed = "TakingLineStatusServed";
        public const string TakingLineStatusCancelled = "TakingLineStatusCancelled";
        public const string TakingDraftBannerTitle = "TakingDraftBannerTitle";
        public const string TakingDraftBannerTable = "TakingDraftBannerTable";
        public const string TakingDraftBannerAppend = "TakingDraftBannerAppend";
        public const string TakingDraftBannerItems = "TakingDraftBannerItems";
        public const string TakingDraftContinue = "TakingDraftContinue";
        public const string TakingDraftDelete = "TakingDraftDelete";
        public const string TakingDraftDeleteAction = "TakingDraftDeleteAction";
        public const string TakingDraftDeleteConfirmTitle = "TakingDraftDeleteConfirmTitle";
        public const string TakingDraftDeleteConfirmText = "TakingDraftDeleteConfirmText";
        public const string TakingLineRemoved = "TakingLineRemoved";
        public const string TakingUndo = "TakingUndo";
        public const string TakingLineNoteTitle = "TakingLineNoteTitle";
        public const string TakingLineNoteAdd = "TakingLineNoteAdd";
        public const string TakingLineNoteHint = "TakingLineNoteHint";
        public const string TakingLineNoteApply = "TakingLineNoteApply";
        public const string TakingLineNoteClear = "TakingLineNoteClear";
        public const string TakingOrderNotesLabel = "TakingOrderNotesLabel";
        public const string TakingNotePresetNoOnion = "TakingNotePresetNoOnion";
        public const string TakingNotePresetNoGarlic = "TakingNotePresetNoGarlic";
        public const string TakingNotePresetSpicier = "TakingNotePresetSpicier";
        public const string TakingNotePresetNotSpicy = "TakingNotePresetNotSpicy";
        public const string TakingNotePresetSauceAside = "TakingNotePresetSauceAside";
        public const string TakingNotePresetTakeaway = "TakingNotePresetTakeaway";
        public const string TakingOfflineQueueBar = "TakingOfflineQueueBar";
        public const string TakingOfflineQueueBarOnline = "TakingOfflineQueueBarOnline";
        public const string TakingOfflineQueueBarNoAccess = "TakingOfflineQueueBarNoAccess";
        public const string TakingOfflineStuck = "TakingOfflineStuck";
        public const string TakingOfflineStuckOrder = "TakingOfflineStuckOrder";
        public const string TakingOfflineStuckTableOrder = "TakingOfflineStuckTableOrder";
        public const string TakingOfflineStuckRetry = "TakingOfflineStuckRetry";
        public const string TakingOfflineStuckDelete = "TakingOfflineStuckDelete";
        public const string TakingOfflineStuckDeleteTitle = "TakingOfflineStuckDeleteTitle";
        public const string TakingOfflineStuckDeleteText = "TakingOfflineStuckDeleteText";
        public const string TakingOfflineStuckDeleteKeep = "TakingOfflineStuckDeleteKeep";
        public const string TakingGuestsLabel = "TakingGuestsLabel";
        public const string TakingGuestsFewer = "TakingGuestsFewer";
        public const string TakingGuestsMore = "TakingGuestsMore";
        public const string TakingGuestAll = "TakingGuestAll";
        public const string TakingGuestChip = "TakingGuestChip";
        public const string TakingGuestNone = "TakingGuestNone";
        public const string TakingCourseLabel = "TakingCourseLabel";
        public const string TakingCourseHeld = "TakingCourseHeld";
        public const string TakingDishInfo = "TakingDishInfo";
        public const string TakingDishAdd = "TakingDishAdd";
        public const string TakingDishAllergens = "TakingDishAllergens";
        public const string TakingDishNutrition = "TakingDishNutrition";
        public const string TakingDishKcal = "TakingDishKcal";
        public const string TakingDishProteins = "TakingDishProteins";
        public const string TakingDishFats = "TakingDishFats";
        public const string TakingDishCarbs = "TakingDishCarbs";
        public const string TakingDishCookingTime = "TakingDishCookingTime";
        public const string TakingDishSpecs = "TakingDishSpecs";
        public const string TakingDishIncludes = "TakingDishIncludes";
        public const string SyncPaymentUncertain = "SyncPaymentUncertain";
        public const string SyncJournalWriteFailed = "SyncJournalWriteFailed";
        public const string SyncCheckingPayment = "SyncCheckingPayment";
        public const string SyncFailed = "SyncFailed";
        public const string SyncAcknowledge = "SyncAcknowledge";
        public const string SyncDiscard = "SyncDiscard";
        public const string SyncDiscardConfirm = "SyncDiscardConfirm";
        public const string SyncKeep = "SyncKeep";
        public const string SyncEditPending = "SyncEditPending";
        public const string SyncCopyFrom = "SyncCopyFrom";
        public const string SyncLoadFailed = "SyncLoadFailed";
        public const string SyncShiftPendingSync = "SyncShiftPendingSync";
        public const string SyncShiftCloseOffline = "SyncShiftCloseOffline";
        public const string SyncShiftClosedPendingZ = "SyncShiftClosedPendingZ";
        public const string SyncHealthQueue = "SyncHealthQueue";
        public const string SyncHealthMoney = "SyncHealthMoney";
        public const string SyncHealthMoneyUnknown = "SyncHealthMoneyUnknown";
        public const string SyncHealthUncertain = "SyncHealthUncertain";
        public const string SyncHealthBridge = "SyncHealthBridge";
        public const string SyncHealthWindow = "SyncHealthWindow";
        public const string SyncHealthWindowUnknown = "SyncHealthWindowUnknown";
        public const string SyncHealthWindowClosed = "SyncHealthWindowClosed";
        public const string SyncHealthRenew = "SyncHealthRenew";
        public const string SyncHealthStorageLow = "SyncHealthStorageLow";
        public const string SyncHealthIncomplete = "SyncHealthIncomplete";
        public const string SyncHealthLastCloud = "SyncHealthLastCloud";
        public const string SyncHealthLastCloudUnknown = "SyncHealthLastCloudUnknown";
        public const string PosNewOrder = "PosNewOrder";
        public const string PosAddItems = "PosAddItems";
        public const string PosCancel = "PosCancel";
        public const string PosNoTable = "PosNoTable";
        public const string PosMenuEmpty = "PosMenuEmpty";
        public const string PosStoplist = "PosStoplist";
        public const string PosHasOptions = "PosHasOptions";
        public const string PosTicket = "PosTicket";
        public const string PosTicketEmpty = "PosTicketEmpty";
        public const string PosSendToKitchen = "PosSendToKitchen";
        public const string PosTotal = "PosTotal";
        public const string PosAddonsLabel = "PosAddonsLabel";
        public const string PosQuantity = "PosQuantity";
        public const string PosAddToTicket = "PosAddToTicket";
        public const string PosPayment = "PosPayment";
        public const string PosPaymentMethod = "PosPaymentMethod";
        public const string PosPaymentCash = "PosPaymentCash";
        public const string PosPaymentCard = "PosPaymentCard";
        public const string PosPaymentOnline = "PosPaymentOnline";
        public const string PosTip = "PosTip";
        public const string PosTipNone = "PosTipNone";
        public const string PosTipCustom = "PosTipCustom";
        public const string PosGrandTotal = "PosGrandTotal";
        public const string PosMarkAsPaid = "PosMarkAsPaid";
        public const string PosShiftNoOpenWarning = "PosShiftNoOpenWarning";
        public const string PosShiftChoosePrompt = "PosShiftChoosePrompt";
        /// <summary>
        /// PosShiftAutoSelected is a different key from ShiftAutoSelected, although both formatted
        /// texts use the same "name" label.
        /// </summary>
        public const string PosShiftAutoSelected = "PosShiftAutoSelected";
        public const string PosShiftCashierLabel = "PosShiftCashierLabel";
        public const string PosUncategorized = "PosUncategorized";
        public const string PosErrorNoLocation = "PosErrorNoLocation";
        public const string PosFlashActionFailed = "PosFlashActionFailed";
        public const string PosFiscalPrinted = "PosFiscalPrinted";
        public const string PosFiscalSkipped = "PosFiscalSkipped";
        public const string PosFiscalFailed = "PosFiscalFailed";
        public const string PosCharge = "PosCharge";
        public const string PosSearch = "PosSearch";
        public const string PosAllCategories = "PosAllCategories";
        public const string PosViewLabel = "PosViewLabel";
        public const string PosViewList = "PosViewList";
        public const string PosViewTiles = "PosViewTiles";
        public const string PosModeLabel = "PosModeLabel";
        public const string PosModeTable = "PosModeTable";
        public const string PosModeCounter = "PosModeCounter";
        public const string PosFiscalViaLanSuffix = "PosFiscalViaLanSuffix";
        public const string PosShiftSection = "PosShiftSection";
        public const string PosShiftManagement = "PosShiftManagement";
        public const string PosOpenShift = "PosOpenShift";
        public const string PosOpenShiftTitle = "PosOpenShiftTitle";
        public const string PosCloseShift = "PosCloseShift";
        public const string PosCloseShiftTitle = "PosCloseShiftTitle";
        public const string PosConfirmClose = "PosConfirmClose";
        public const string PosOpeningFloat = "PosOpeningFloat";
        public const string PosOpeningFloatHint = "PosOpeningFloatHint";
        public const string PosCountedCash = "PosCountedCash";
        public const string PosCountedCashHint = "PosCountedCashHint";
        public const string PosExpectedCash = "PosExpectedCash";
        public const string PosShortage = "PosShortage";
        public const string PosOverage = "PosOverage";
        public const string PosExactMatch = "PosExactMatch";
        public const string PosCashInOut = "PosCashInOut";
        public const string PosMovementPayIn = "PosMovementPayIn";
        public const string PosMovementPayOut = "PosMovementPayOut";
        public const string PosMovementDrop = "PosMovementDrop";
        public const string PosAmount = "PosAmount";
        public const string PosReasonOptional = "PosReasonOptional";
        public const string PosNoteOptional = "PosNoteOptional";
        public const string PosAddMovement = "PosAddMovement";
        public const string PosXReport = "PosXReport";
        public const string PosZReport = "PosZReport";
        public const string PosShiftHistory = "PosShiftHistory";
        public const string PosNoClosedShifts = "PosNoClosedShifts";
        public const string PosSalesCash = "PosSalesCash";
        public const string PosSalesCard = "PosSalesCard";
        public const string PosSalesOther = "PosSalesOther";
        public const string PosGrossSales = "PosGrossSales";
        public const string PosPayInTotal = "PosPayInTotal";
        public const string PosPayOutTotal = "PosPayOutTotal";
        public const string PosDropsTotal = "PosDropsTotal";
        public const string PosShiftOpenedAt = "PosShiftOpenedAt";
        public const string PosShiftClosedAt = "PosShiftClosedAt";
        public const string PosShiftLoadError = "PosShiftLoadError";
        public const string PosShiftActionError = "PosShiftActionError";
        public const string PosShiftNoLocation = "PosShiftNoLocation";
        public const string PosShiftChooseLocation = "PosShiftChooseLocation";
        public const string PosShiftLocationLabel = "PosShiftLocationLabel";
        public const string PosShiftBusyToast = "PosShiftBusyToast";
        public const string PosLoading = "PosLoading";
        public const string PosBack = "PosBack";
        public const string PosShiftOpenChip = "PosShiftOpenChip";
        public const string PosShiftClosedChip = "PosShiftClosedChip";
        public const string PosShiftRequired = "PosShiftRequired";
        public const string PosScanTitle = "PosScanTitle";
        public const string PosScanCameraPermNeeded = "PosScanCameraPermNeeded";
        public const string PosScanGrantPermission = "PosScanGrantPermission";
        public const string PosScanHint = "PosScanHint";
        public const string PosScanNothingYet = "PosScanNothingYet";
        public const string PosScanDone = "PosScanDone";
        public const string PosScanAdded = "PosScanAdded";
        public const string PosScanAddedMarked = "PosScanAddedMarked";
        public const string PosScanNotFound = "PosScanNotFound";
        public const string PosScanUnavailable = "PosScanUnavailable";
        public const string PosScanAlcoholCurfew = "PosScanAlcoholCurfew";
        public const string PosScanMarkingRequired = "PosScanMarkingRequired";
        public const string PosScanZeroWeight = "PosScanZeroWeight";
        public const string PosScanUndecodable = "PosScanUndecodable";
        public const string PosScanTicketClosed = "PosScanTicketClosed";
        public const string PosScanAddedWeighed = "PosScanAddedWeighed";
        public const string PosReceiptsHistory = "PosReceiptsHistory";
        public const string PosNoReceipts = "PosNoReceipts";
        public const string PosReceiptNumberLabel = "PosReceiptNumberLabel";
        public const string PosPartiallyRefunded = "PosPartiallyRefunded";
        public const string PosFullyRefunded = "PosFullyRefunded";
        public const string PosRefund = "PosRefund";
        public const string PosExchange = "PosExchange";
        public const string PosRefundHint = "PosRefundHint";
        public const string PosExchangeHint = "PosExchangeHint";
        public const string PosRefundFull = "PosRefundFull";
        public const string PosRefundRemaining = "PosRefundRemaining";
        public const string PosRefundMethod = "PosRefundMethod";
        public const string PosRefundReasonPlaceholder = "PosRefundReasonPlaceholder";
        public const string PosRefundTotal = "PosRefundTotal";
        public const string PosRefundForReceipt = "PosRefundForReceipt";
        public const string PosRefundConfirm = "PosRefundConfirm";
        public const string PosExchangeProceed = "PosExchangeProceed";
        public const string PosRefundDone = "PosRefundDone";
        public const string PosExchangeStartNew = "PosExchangeStartNew";
        public const string PosRefundNothing = "PosRefundNothing";
        public const string PosRefundExceeds = "PosRefundExceeds";
        public const string PosReceiptsLoadError = "PosReceiptsLoadError";
        public const string PosSaveError = "PosSaveError";
        public const string PosExchangeInProgress = "PosExchangeInProgress";
        public const string PosOperatorChipLabel = "PosOperatorChipLabel";
        public const string PosPinSwitchTitle = "PosPinSwitchTitle";
        public const string PosPinSwitchHint = "PosPinSwitchHint";
        public const string PosPinApproveTitle = "PosPinApproveTitle";
        public const string PosPinApproveHintDiscount = "PosPinApproveHintDiscount";
        public const string PosPinApproveHintVoid = "PosPinApproveHintVoid";
        public const string PosPinApproveHintRefund = "PosPinApproveHintRefund";
        public const string PosPinInputPlaceholder = "PosPinInputPlaceholder";
        public const string PosPinInvalid = "PosPinInvalid";
        public const string PosPinNoApproveRights = "PosPinNoApproveRights";
        public const string PosPinSubmit = "PosPinSubmit";
        public const string PosPinNetworkError = "PosPinNetworkError";
        public const string PosOperatorReset = "PosOperatorReset";
        public const string PosHallChipLabel = "PosHallChipLabel";
        public const string PosHallPanelTitle = "PosHallPanelTitle";
        public const string PosHallTabScheme = "PosHallTabScheme";
        public const string PosHallTabReservations = "PosHallTabReservations";
        public const string PosHallTabCalls = "PosHallTabCalls";
        public const string PosHallSchemeEmpty = "PosHallSchemeEmpty";
        public const string PosHallSchemeStartOrder = "PosHallSchemeStartOrder";
        public const string PosHallSchemeLegendFree = "PosHallSchemeLegendFree";
        public const string PosHallSchemeLegendOccupied = "PosHallSchemeLegendOccupied";
        public const string PosHallSchemeLegendReserved = "PosHallSchemeLegendReserved";
        public const string PosHallSchemeLegendCall = "PosHallSchemeLegendCall";
        public const string PosHallSchemeLegendReady = "PosHallSchemeLegendReady";
        public const string PosHallSchemeZoomIn = "PosHallSchemeZoomIn";
        public const string PosHallSchemeZoomOut = "PosHallSchemeZoomOut";
        public const string PosHallSchemeBar = "PosHallSchemeBar";
        public const string PosHallSchemeKitchen = "PosHallSchemeKitchen";
        public const string PosHallRsvNew = "PosHallRsvNew";
        public const string PosHallRsvShowPast = "PosHallRsvShowPast";
        public const string PosHallRsvEmpty = "PosHallRsvEmpty";
        public const string PosHallRsvToday = "PosHallRsvToday";
        public const string PosHallRsvGuests = "PosHallRsvGuests";
        public const string PosHallRsvSourceAdmin = "PosHallRsvSourceAdmin";
        public const string PosHallRsvSourceGuest = "PosHallRsvSourceGuest";
        public const string PosHallRsvTable = "PosHallRsvTable";
        public const string PosHallRsvAnyTable = "PosHallRsvAnyTable";
        public const string PosHallRsvStatusPending = "PosHallRsvStatusPending";
        public const string PosHallRsvStatusConfirmed = "PosHallRsvStatusConfirmed";
        public const string PosHallRsvStatusSeated = "PosHallRsvStatusSeated";
        public const string PosHallRsvStatusCompleted = "PosHallRsvStatusCompleted";
        public const string PosHallRsvStatusCancelled = "PosHallRsvStatusCancelled";
        public const string PosHallRsvStatusNoShow = "PosHallRsvStatusNoShow";
        public const string PosHallRsvActionConfirm = "PosHallRsvActionConfirm";
        public const string PosHallRsvActionSeat = "PosHallRsvActionSeat";
        public const string PosHallRsvActionComplete = "PosHallRsvActionComplete";
        public const string PosHallRsvActionNoShow = "PosHallRsvActionNoShow";
        public const string PosHallRsvActionCancel = "PosHallRsvActionCancel";
        public const string PosHallRsvOpenTicket = "PosHallRsvOpenTicket";
        public const string PosHallRsvOverlapWarning = "PosHallRsvOverlapWarning";
        public const string PosHallRsvCreated = "PosHallRsvCreated";
        public const string PosHallRsvCreateError = "PosHallRsvCreateError";
        public const string PosHallRsvDate = "PosHallRsvDate";
        public const string PosHallRsvTime = "PosHallRsvTime";
        public const string PosHallRsvDuration = "PosHallRsvDuration";
        public const string PosHallRsvMinutes = "PosHallRsvMinutes";
        public const string PosHallRsvPartySize = "PosHallRsvPartySize";
        public const string PosHallRsvGuestName = "PosHallRsvGuestName";
        public const string PosHallRsvGuestNameRequired = "PosHallRsvGuestNameRequired";
        public const string PosHallRsvPhone = "PosHallRsvPhone";
        public const string PosHallRsvComment = "PosHallRsvComment";
        public const string PosHallRsvSubmit = "PosHallRsvSubmit";
        public const string PosHallCallEmpty = "PosHallCallEmpty";
        public const string PosHallCallAcknowledge = "PosHallCallAcknowledge";
        public const string PosHallCallJustNow = "PosHallCallJustNow";
        /// <summary>
        /// The formatted text under this key receives its value labeled "m", as sent by
        /// PosHallCallMinAgo.
        /// </summary>
        public const string PosHallCallMinAgo = "PosHallCallMinAgo";
        public const string PosHallCallTableFallback = "PosHallCallTableFallback";
        public const string PosHallLoadError = "PosHallLoadError";
        public const string PosCashDiscount = "PosCashDiscount";
        public const string PosCashPrice = "PosCashPrice";
        public const string PosReasonCashierError = "PosReasonCashierError";
        public const string PosReasonGuestDecline = "PosReasonGuestDecline";
        public const string PosReasonDishDefect = "PosReasonDishDefect";
        public const string PosReasonLongWait = "PosReasonLongWait";
        public const string PosReasonTestTraining = "PosReasonTestTraining";
        public const string PosOnlineOrders = "PosOnlineOrders";
        public const string PosOnlineSearchHint = "PosOnlineSearchHint";
        public const string PosOnlineFilterHandoff = "PosOnlineFilterHandoff";
        public const string PosOnlineFilterAll = "PosOnlineFilterAll";
        public const string PosOnlineNoResults = "PosOnlineNoResults";
        public const string PosOnlineRefreshFailed = "PosOnlineRefreshFailed";
        public const string PosOnlineRetry = "PosOnlineRetry";
        public const string PosHandOver = "PosHandOver";
        public const string PosHandedOverBadge = "PosHandedOverBadge";
        public const string PosHandedOverToast = "PosHandedOverToast";
        public const string PosHandOverLoadedPay = "PosHandOverLoadedPay";
        public const string PosPaidBadge = "PosPaidBadge";
        public const string PosUnpaidBadge = "PosUnpaidBadge";
        public const string PosRefundedBadge = "PosRefundedBadge";
        public const string PosRefundOrderPrepFailed = "PosRefundOrderPrepFailed";
        public const string PosFiscalServiceLine = "PosFiscalServiceLine";
        public const string PosCategoryNavBack = "PosCategoryNavBack";
        public const string PosCategoryNavAll = "PosCategoryNavAll";
        public const string PosCategoryItemCount = "PosCategoryItemCount";
        public const string PosCategorySubCount = "PosCategorySubCount";
        public const string PosCategoryNavLabel = "PosCategoryNavLabel";
        public const string PosCategoryNavStrip = "PosCategoryNavStrip";
        public const string PosCategoryNavDrill = "PosCategoryNavDrill";
        public const string PosPaySending = "PosPaySending";
        public const string PosPaidSummary = "PosPaidSummary";
        public const string PosPayFailedTitle = "PosPayFailedTitle";
        public const string PosPayRetry = "PosPayRetry";
        public const string PosPayClose = "PosPayClose";
        public const string PosPayToTables = "PosPayToTables";
        public const string PosPayCanonPending = "PosPayCanonPending";
        public const string PosPayCanonConfirmed = "PosPayCanonConfirmed";
        public const string PosPayCanonUnconfirmed = "PosPayCanonUnconfirmed";
        public const string PosPayReceiptNotRecorded = "PosPayReceiptNotRecorded";
        public const string PosPayNoDetailsNoReceipt = "PosPayNoDetailsNoReceipt";
        public const string PosOfflineBadge = "PosOfflineBadge";
        public const string PosOfflineQueued = "PosOfflineQueued";
        public const string PosWeakWifiBadge = "PosWeakWifiBadge";
        public const string PosWeakWifiHint = "PosWeakWifiHint";
        public const string PosOfflineOrderQueued = "PosOfflineOrderQueued";
        public const string PosOfflineQuarantined = "PosOfflineQuarantined";
        public const string PosFiscalOfflineNoBridge = "PosFiscalOfflineNoBridge";
        public const string PosRegisterNameLabel = "PosRegisterNameLabel";
        public const string PosRegisterNameHint = "PosRegisterNameHint";
        public const string PosRegisterNamePlaceholder = "PosRegisterNamePlaceholder";
        public const string PosRegisterNameSaved = "PosRegisterNameSaved";
        public const string PosRemoteLockTitle = "PosRemoteLockTitle";
        public const string PosRemoteLockHint = "PosRemoteLockHint";
        public const string PosRemoteLockReason = "PosRemoteLockReason";
        /// <summary>
        /// PosLockedBy and PosRetiredBy both use "name" and "when". Only the parameter order of
        /// their accessor methods differs.
        /// </summary>
        public const string PosLockedBy = "PosLockedBy";
        public const string PosRetiredTitle = "PosRetiredTitle";
        public const string PosRetiredHint = "PosRetiredHint";
        public const string PosRetiredBy = "PosRetiredBy";
        public const string PosUnlockButton = "PosUnlockButton";
        public const string PosReturnButton = "PosReturnButton";
        public const string PosUnlockError = "PosUnlockError";
        public const string PosRegisterPinHint = "PosRegisterPinHint";
        public const string PosTakingMenuFromCache = "PosTakingMenuFromCache";
        public const string PosTakingMenuFromCacheNoTime = "PosTakingMenuFromCacheNoTime";
        public const string PosTakingMenuLoadFailed = "PosTakingMenuLoadFailed";
        public const string PosTakingRetry = "PosTakingRetry";
        public const string PosTakingDraftAppendTitle = "PosTakingDraftAppendTitle";
        public const string PosTakingSendNew = "PosTakingSendNew";
        public const string PosTakingSending = "PosTakingSending";
        public const string PosTakingDraftNewBlock = "PosTakingDraftNewBlock";
        public const string PosTakingDraftSentBlock = "PosTakingDraftSentBlock";
        public const string PosTakingDraftUnsent = "PosTakingDraftUnsent";
        public const string PosTakingLineStatusNew = "PosTakingLineStatusNew";
        public const string PosTakingLineStatusPreparing = "PosTakingLineStatusPreparing";
        public const string PosTakingLineStatusReady = "PosTakingLineStatusReady";
        public const string PosTakingLineStatusServed = "PosTakingLineStatusServed";
        public const string PosTakingLineStatusCancelled = "PosTakingLineStatusCancelled";
        public const string PosTakingDraftDeleteAction = "PosTakingDraftDeleteAction";
        public const string PosTakingDraftDeleteConfirmTitle = "PosTakingDraftDeleteConfirmTitle";
        public const string PosTakingDraftDeleteConfirmText = "PosTakingDraftDeleteConfirmText";
        public const string PosTakingLineRemoved = "PosTakingLineRemoved";
        public const string PosTakingUndo = "PosTakingUndo";
        public const string PosTakingLineNoteTitle = "PosTakingLineNoteTitle";
        public const string PosTakingLineNoteAdd = "PosTakingLineNoteAdd";
        public const string PosTakingLineNoteHint = "PosTakingLineNoteHint";
        public const string PosTakingLineNoteApply = "PosTakingLineNoteApply";
        public const string PosTakingLineNoteClear = "PosTakingLineNoteClear";
        public const string PosTakingOrderNotesLabel = "PosTakingOrderNotesLabel";
        public const string PosTakingNotePresetNoOnion = "PosTakingNotePresetNoOnion";
        public const string PosTakingNotePresetNoGarlic = "PosTakingNotePresetNoGarlic";
        public const string PosTakingNotePresetSpicier = "PosTakingNotePresetSpicier";
        public const string PosTakingNotePresetNotSpicy = "PosTakingNotePresetNotSpicy";
        public const string PosTakingNotePresetSauceAside = "PosTakingNotePresetSauceAside";
        public const string PosTakingNotePresetTakeaway = "PosTakingNotePresetTakeaway";
        public const string PosTakingGuestsLabel = "PosTakingGuestsLabel";
        public const string PosTakingGuestsFewer = "PosTakingGuestsFewer";
        public const string PosTakingGuestsMore = "PosTakingGuestsMore";
        public const string PosTakingGuestAll = "PosTakingGuestAll";
        public const string PosTakingGuestChip = "PosTakingGuestChip";
        public const string PosTakingGuestNone = "PosTakingGuestNone";
        public const string PosTakingCourseLabel = "PosTakingCourseLabel";
        public const string PosTakingCourseHeld = "PosTakingCourseHeld";
        public const string PosTakingDishInfo = "PosTakingDishInfo";
        public const string PosTakingDishAdd = "PosTakingDishAdd";
        public const string PosTakingDishAllergens = "PosTakingDishAllergens";
        public const string PosTakingDishNutrition = "PosTakingDishNutrition";
        public const string PosTakingDishKcal = "PosTakingDishKcal";
        public const string PosTakingDishProteins = "PosTakingDishProteins";
        public const string PosTakingDishFats = "PosTakingDishFats";
        public const string PosTakingDishCarbs = "PosTakingDishCarbs";
        public const string PosTakingDishCookingTime = "PosTakingDishCookingTime";
        public const string PosTakingDishSpecs = "PosTakingDishSpecs";
        public const string PosTakingDishIncludes = "PosTakingDishIncludes";
        public const string PosTakingEgaisSaleRefused = "PosTakingEgaisSaleRefused";
        public const string PosTakingBillMergedRefused = "PosTakingBillMergedRefused";
        public const string PosTakingMarkingSaleRefused = "PosTakingMarkingSaleRefused";
        public const string PosTakingAlcoholRemoteRefused = "PosTakingAlcoholRemoteRefused";
        public const string PosTakingGuestAllergyOpen = "PosTakingGuestAllergyOpen";
        public const string PosTakingGuestAllergyTitle = "PosTakingGuestAllergyTitle";
        public const string PosTakingGuestAllergyEdit = "PosTakingGuestAllergyEdit";
        public const string PosTakingGuestAllergyContains = "PosTakingGuestAllergyContains";
        public const string PosTakingGuestAllergyHint = "PosTakingGuestAllergyHint";
        public const string PosTakingGuestAllergyAllergens = "PosTakingGuestAllergyAllergens";
        public const string PosTakingGuestAllergyNote = "PosTakingGuestAllergyNote";
        public const string PosTakingGuestAllergyNotePlaceholder = "PosTakingGuestAllergyNotePlaceholder";
        public const string PosTakingGuestAllergyClear = "PosTakingGuestAllergyClear";
        public const string PosTakingGuestAllergySave = "PosTakingGuestAllergySave";
        public const string PosTakingGuestAllergyCancel = "PosTakingGuestAllergyCancel";
        public const string PosTakingGuestAllergyNotSaved = "PosTakingGuestAllergyNotSaved";
        public const string BillBillAction = "BillBillAction";
        public const string BillTransferAction = "BillTransferAction";
        public const string BillPrecheckPrintedAt = "BillPrecheckPrintedAt";
        public const string BillBillTitle = "BillBillTitle";
        public const string BillOrderLabel = "BillOrderLabel";
        public const string BillTableLabel = "BillTableLabel";
        public const string BillWaiterLabel = "BillWaiterLabel";
        public const string BillSubtotal = "BillSubtotal";
        public const string BillDiscount = "BillDiscount";
        public const string BillServiceFee = "BillServiceFee";
        public const string BillDeliveryFee = "BillDeliveryFee";
        public const string BillPackagingFee = "BillPackagingFee";
        public const string BillTip = "BillTip";
        public const string BillTotal = "BillTotal";
        public const string BillPaid = "BillPaid";
        public const string BillRemaining = "BillRemaining";
        public const string BillPaidProgress = "BillPaidProgress";
        public const string BillFullyPaid = "BillFullyPaid";
        public const string BillEmptyBill = "BillEmptyBill";
        public const string BillLoading = "BillLoading";
        public const string BillLoadFailed = "BillLoadFailed";
        public const string BillClose = "BillClose";
        public const string BillPayAction = "BillPayAction";
        public const string BillPrintAction = "BillPrintAction";
        public const string BillPrinting = "BillPrinting";
        public const string BillPrintedOk = "BillPrintedOk";
        public const string BillPrintedOnRegister = "BillPrintedOnRegister";
        public const string BillPrintQueued = "BillPrintQueued";
        public const string BillPrintFailed = "BillPrintFailed";
        public const string BillRetry = "BillRetry";
        public const string BillReasonNoPrinter = "BillReasonNoPrinter";
        public const string BillReasonNoBridge = "BillReasonNoBridge";
        public const string BillReasonRegisterNoText = "BillReasonRegisterNoText";
        public const string BillReasonOffline = "BillReasonOffline";
        public const string BillPrecheckMarkFailed = "BillPrecheckMarkFailed";
        public const string BillPaperTitle = "BillPaperTitle";
        public const string BillPaperDate = "BillPaperDate";
        public const string BillPaperNotFiscal = "BillPaperNotFiscal";
        public const string BillPrintLangAction = "BillPrintLangAction";
        public const string BillPrintLangTitle = "BillPrintLangTitle";
        public const string BillPrintLangBoth = "BillPrintLangBoth";
        public const string BillQrAction = "BillQrAction";
        public const string BillQrTitle = "BillQrTitle";
        public const string BillQrHint = "BillQrHint";
        public const string BillQrProviderUnknown = "BillQrProviderUnknown";
        public const string BillQrProviderOff = "BillQrProviderOff";
        public const string BillQrNoTable = "BillQrNoTable";
        public const string BillGuestAmountMayDiffer = "BillGuestAmountMayDiffer";
        public const string BillGuestDiffTax = "BillGuestDiffTax";
        public const string BillGuestDiffManualDiscount = "BillGuestDiffManualDiscount";
        public const string BillGuestDiffCoupon = "BillGuestDiffCoupon";
        public const string BillGuestDiffDelivery = "BillGuestDiffDelivery";
        public const string BillTransferTitle = "BillTransferTitle";
        public const string BillTransferFrom = "BillTransferFrom";
        public const string BillTransferFree = "BillTransferFree";
        public const string BillTransferBusy = "BillTransferBusy";
        public const string BillTransferBusyHint = "BillTransferBusyHint";
        public const string BillTransferNone = "BillTransferNone";
        public const string BillTransferConfirm = "BillTransferConfirm";
        public const string BillTransferConfirmAction = "BillTransferConfirmAction";
        public const string BillCancel = "BillCancel";
        public const string BillTransferDone = "BillTransferDone";
        public const string BillTransferUnconfirmed = "BillTransferUnconfirmed";
        public const string BillBlockTerminal = "BillBlockTerminal";
        public const string BillBlockPaid = "BillBlockPaid";
        public const string BillBlockAggregator = "BillBlockAggregator";
        public const string BillBlockNoTable = "BillBlockNoTable";
        public const string BillBlockSameTable = "BillBlockSameTable";
        public const string BillBlockOtherLocation = "BillBlockOtherLocation";
        public const string MyShiftTitle = "MyShiftTitle";
        public const string MyShiftLoading = "MyShiftLoading";
        public const string MyShiftLoadFailed = "MyShiftLoadFailed";
        public const string MyShiftRefresh = "MyShiftRefresh";
        public const string MyShiftBack = "MyShiftBack";
        public const string MyShiftStatusNotStarted = "MyShiftStatusNotStarted";
        public const string MyShiftStatusOnShift = "MyShiftStatusOnShift";
        public const string MyShiftStatusOnBreak = "MyShiftStatusOnBreak";
        public const string MyShiftStatusForgotten = "MyShiftStatusForgotten";
        public const string MyShiftPlannedToday = "MyShiftPlannedToday";
        public const string MyShiftNoPlanToday = "MyShiftNoPlanToday";
        public const string MyShiftBtnStart = "MyShiftBtnStart";
        public const string MyShiftBtnBreak = "MyShiftBtnBreak";
        public const string MyShiftBtnBackToWork = "MyShiftBtnBackToWork";
        public const string MyShiftBtnEnd = "MyShiftBtnEnd";
        public const string MyShiftConfirmEndTitle = "MyShiftConfirmEndTitle";
        public const string MyShiftConfirmEndText = "MyShiftConfirmEndText";
        public const string MyShiftCancel = "MyShiftCancel";
        public const string MyShiftDoneIn = "MyShiftDoneIn";
        public const string MyShiftDoneOut = "MyShiftDoneOut";
        public const string MyShiftDoneBreakStart = "MyShiftDoneBreakStart";
        public const string MyShiftDoneBreakEnd = "MyShiftDoneBreakEnd";
        public const string MyShiftErrAlreadyIn = "MyShiftErrAlreadyIn";
        public const string MyShiftErrAlreadyInOtherDay = "MyShiftErrAlreadyInOtherDay";
        public const string MyShiftErrNotIn = "MyShiftErrNotIn";
        public const string MyShiftErrAlreadyOnBreak = "MyShiftErrAlreadyOnBreak";
        public const string MyShiftErrNotOnBreak = "MyShiftErrNotOnBreak";
        public const string MyShiftErrBreakLimit = "MyShiftErrBreakLimit";
        public const string MyShiftErrTerminalRequired = "MyShiftErrTerminalRequired";
        public const string MyShiftErrInvalidTerminal = "MyShiftErrInvalidTerminal";
        public const string MyShiftErrTerminalMismatch = "MyShiftErrTerminalMismatch";
        public const string MyShiftErrOutside = "MyShiftErrOutside";
        public const string MyShiftErrOutsideNoGeo = "MyShiftErrOutsideNoGeo";
        public const string MyShiftErrTimesheetLocked = "MyShiftErrTimesheetLocked";
        public const string MyShiftErrInvalidPin = "MyShiftErrInvalidPin";
        public const string MyShiftErrPinLocked = "MyShiftErrPinLocked";
        public const string MyShiftErrEmployeesOnly = "MyShiftErrEmployeesOnly";
        public const string MyShiftErrBusy = "MyShiftErrBusy";
        public const string MyShiftErrNetwork = "MyShiftErrNetwork";
        public const string MyShiftErrSignedOut = "MyShiftErrSignedOut";
        public const string MyShiftErrUnknown = "MyShiftErrUnknown";
        public const string MyShiftReviewPending = "MyShiftReviewPending";
        public const string MyShiftReviewNoted = "MyShiftReviewNoted";
        public const string MyShiftReasonOutside = "MyShiftReasonOutside";
        public const string MyShiftReasonEarly = "MyShiftReasonEarly";
        public const string MyShiftReasonLate = "MyShiftReasonLate";
        public const string MyShiftReasonMinGap = "MyShiftReasonMinGap";
        public const string MyShiftOpenChecksTitle = "MyShiftOpenChecksTitle";
        public const string MyShiftOpenChecksOrders = "MyShiftOpenChecksOrders";
        public const string MyShiftOpenChecksCash = "MyShiftOpenChecksCash";
        public const string MyShiftOpenChecksConfirm = "MyShiftOpenChecksConfirm";
        public const string MyShiftOpenChecksApproverNeeded = "MyShiftOpenChecksApproverNeeded";
        public const string MyShiftOpenChecksTable = "MyShiftOpenChecksTable";
        public const string MyShiftOpenChecksNumber = "MyShiftOpenChecksNumber";
        public const string MyShiftActionClockOutAnyway = "MyShiftActionClockOutAnyway";
        public const string MyShiftActionRetry = "MyShiftActionRetry";
        public const string MyShiftActionScanQr = "MyShiftActionScanQr";
        public const string MyShiftActionAllowGeo = "MyShiftActionAllowGeo";
        public const string MyShiftGeoTitle = "MyShiftGeoTitle";
        public const string MyShiftGeoText = "MyShiftGeoText";
        public const string MyShiftGeoAllow = "MyShiftGeoAllow";
        public const string MyShiftGeoNotNow = "MyShiftGeoNotNow";
        public const string MyShiftTerminalOnly = "MyShiftTerminalOnly";
        public const string MyShiftTerminalProofOk = "MyShiftTerminalProofOk";
        public const string MyShiftTerminalProofExpired = "MyShiftTerminalProofExpired";
        public const string MyShiftScanTitle = "MyShiftScanTitle";
        public const string MyShiftScanHint = "MyShiftScanHint";
        public const string MyShiftCameraPermNeeded = "MyShiftCameraPermNeeded";
        public const string MyShiftGrantCamera = "MyShiftGrantCamera";
        public const string MyShiftTotalsTitle = "MyShiftTotalsTitle";
        public const string MyShiftPeriodSinceShift = "MyShiftPeriodSinceShift";
        public const string MyShiftPeriodToday = "MyShiftPeriodToday";
        public const string MyShiftTotalsOrders = "MyShiftTotalsOrders";
        public const string MyShiftTotalsOpenTables = "MyShiftTotalsOpenTables";
        public const string MyShiftTotalsRevenue = "MyShiftTotalsRevenue";
        public const string MyShiftTotalsTips = "MyShiftTotalsTips";
        public const string MyShiftTotalsAverage = "MyShiftTotalsAverage";
        public const string MyShiftTotalsNote = "MyShiftTotalsNote";
        public const string MyShiftTotalsIncomplete = "MyShiftTotalsIncomplete";
        public const string MyShiftReminderChip = "MyShiftReminderChip";
        public const string MyShiftReminderDismiss = "MyShiftReminderDismiss";
        public const string MyShiftSettingsRow = "MyShiftSettingsRow";
        public const string MyShiftSettingsRowHint = "MyShiftSettingsRowHint";
        public const string CashTenderReceived = "CashTenderReceived";
        public const string CashTenderReceivedHint = "CashTenderReceivedHint";
        public const string CashTenderExact = "CashTenderExact";
        public const string CashTenderChange = "CashTenderChange";
        /// <summary>
        /// The last constant, matching the last entry of AllKeys and the last accessor. A new key
        /// needs a constant added here as well.
        /// </summary>
        public const string CashTenderNotEnough = "CashTenderNotEnough";
    }
}
