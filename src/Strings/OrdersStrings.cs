/*
 * Exposes the "orders" string catalog of this assembly as a registered GarvoraStringTable with one
 * typed accessor per entry. Each entry appears three times, kept in step: a const in Keys whose
 * value is its own identifier, a slot in AllKeys, and a static property or method that asks Table
 * for the text at the moment it is read. Plain entries go through Table.Get. Entries that take
 * values go through Table.Format, with each value paired to a name. Adding, renaming or removing
 * an entry means editing all three places by hand, because nothing ties them together at compile
 * time.
 */
using System;
using System.Runtime.CompilerServices;
using Garvora.UI.Localization;

namespace WeldeFen.Strings;

/// <summary>
/// Localized strings for the orders hub — employee order cards, dialogs
/// and flash messages.
/// </summary>
public static class OrdersStrings
{
    /// <summary>String table for the "orders" catalog of this assembly.</summary>
    public static readonly GarvoraStringTable Table =
        new(typeof(OrdersStrings).Assembly, "WeldeFen.Strings.OrdersStrings", "orders");

    /// <summary>
    /// A module initializer runs once, when this assembly's module is first loaded and before any
    /// other code in it. That registers the table before any screen reads a string. Reading Table
    /// here also triggers this class's static initialization, so Table is always built before
    /// Register receives it. Moving the registration into a static constructor would delay it until
    /// something first touches OrdersStrings, so lookups through GarvoraStrings could run before
    /// the table is registered.
    /// </summary>
    [ModuleInitializer]
    internal static void RegisterTable() => GarvoraStrings.Register(Table);

    /// <summary>PascalCase key constants — use these with <see cref="GarvoraStringTable.Get"/>.</summary>
    public static class Keys
    {
        /// <summary>
        /// nameof yields the identifier itself, so NoOrders holds the string "NoOrders", and every
        /// key below equals its constant's name. Renaming a constant therefore renames the catalog
        /// key it looks up, and the catalog entry has to be renamed with it. Because these are
        /// compile-time constants, their values are copied into any calling assembly when it is
        /// built, so those callers see a changed value only after they are rebuilt.
        /// </summary>
        public const string NoOrders = nameof(NoOrders);
        public const string Refresh = nameof(Refresh);
        public const string Live = nameof(Live);
        public const string Offline = nameof(Offline);
        public const string AuthFailed = nameof(AuthFailed);
        public const string AllLocations = nameof(AllLocations);
        public const string FilterAll = nameof(FilterAll);
        /// <summary>
        /// The Status* keys from StatusNew to StatusAwaitingCourier are a separate set from the
        /// State* keys further down. Pairs such as StatusPaid and StatePaid, or StatusReady and
        /// StateReady, are different keys with different catalog entries and cannot be swapped for
        /// one another.
        /// </summary>
        public const string StatusNew = nameof(StatusNew);
        public const string StatusInProgress = nameof(StatusInProgress);
        public const string StatusAwaitingPickup = nameof(StatusAwaitingPickup);
        public const string StatusPending = nameof(StatusPending);
        public const string StatusCompleted = nameof(StatusCompleted);
        public const string StatusCancelled = nameof(StatusCancelled);
        public const string StatusPaid = nameof(StatusPaid);
        public const string StatusReady = nameof(StatusReady);
        public const string StatusDelivering = nameof(StatusDelivering);
        public const string StatusDelivered = nameof(StatusDelivered);
        public const string StatusMerged = nameof(StatusMerged);
        public const string StatusAwaitingGuest = nameof(StatusAwaitingGuest);
        public const string StatusAwaitingCourier = nameof(StatusAwaitingCourier);
        public const string MarkAsPaid = nameof(MarkAsPaid);
        public const string OrderNumber = nameof(OrderNumber);
        public const string ItemsCount = nameof(ItemsCount);
        /// <summary>
        /// Unconfirmed is a plain entry with no values. UnconfirmedOrderStatus,
        /// UnconfirmedItemStatus and UnconfirmedWaiterCall further down are separate keys whose
        /// accessors format values into the text.
        /// </summary>
        public const string Unconfirmed = nameof(Unconfirmed);
        public const string OrderItems = nameof(OrderItems);
        public const string Total = nameof(Total);
        public const string Mine = nameof(Mine);
        public const string BrowsingNow = nameof(BrowsingNow);
        public const string BrowsingNoTable = nameof(BrowsingNoTable);
        public const string WaiterCalling = nameof(WaiterCalling);
        public const string WaiterAcknowledged = nameof(WaiterAcknowledged);
        public const string DismissWaiter = nameof(DismissWaiter);
        public const string ErrorPrefix = nameof(ErrorPrefix);
        public const string ErrorFailedToLoadOrder = nameof(ErrorFailedToLoadOrder);
        public const string RefreshFailed = nameof(RefreshFailed);
        public const string Retry = nameof(Retry);
        public const string AddItems = nameof(AddItems);
        public const string PayAndClose = nameof(PayAndClose);
        public const string Settings = nameof(Settings);
        public const string ModeMonitor = nameof(ModeMonitor);
        /// <summary>
        /// Three Payment* keys, all plain texts read through Get.
        /// </summary>
        public const string PaymentCash = nameof(PaymentCash);
        public const string PaymentCardOnDelivery = nameof(PaymentCardOnDelivery);
        public const string PaymentOnline = nameof(PaymentOnline);
        public const string OutsideZone = nameof(OutsideZone);
        public const string CourierNotesLabel = nameof(CourierNotesLabel);
        public const string CustomerNotesLabel = nameof(CustomerNotesLabel);
        public const string ScheduledForLabel = nameof(ScheduledForLabel);
        public const string AsapLabel = nameof(AsapLabel);
        public const string MinutesShort = nameof(MinutesShort);
        public const string PickupSelfLabel = nameof(PickupSelfLabel);
        /// <summary>
        /// Four Phone* keys, all plain texts. Any count or amount shown next to them is not passed
        /// through this table, because their accessors take no values.
        /// </summary>
        public const string PhoneNewCustomer = nameof(PhoneNewCustomer);
        public const string PhonePriorCompleted = nameof(PhonePriorCompleted);
        public const string PhoneLifetimeSpent = nameof(PhoneLifetimeSpent);
        public const string PhoneTotalAll = nameof(PhoneTotalAll);
        /// <summary>
        /// Eight State* keys, StateNew to StateCancelled. Each one is distinct from the similarly
        /// named Status* key above.
        /// </summary>
        public const string StateNew = nameof(StateNew);
        public const string StateAccepted = nameof(StateAccepted);
        public const string StatePreparing = nameof(StatePreparing);
        public const string StateReady = nameof(StateReady);
        public const string StateServed = nameof(StateServed);
        public const string StatePaid = nameof(StatePaid);
        public const string StateRejected = nameof(StateRejected);
        public const string StateCancelled = nameof(StateCancelled);
        /// <summary>
        /// Flash* keys are not kept together: FlashCourierAssigned, FlashOrderTaken,
        /// FlashCourseFired and others appear further down. Search by prefix, not by position, to
        /// find them all.
        /// </summary>
        public const string FlashPending = nameof(FlashPending);
        public const string FlashActionFailed = nameof(FlashActionFailed);
        public const string FlashSentToKitchen = nameof(FlashSentToKitchen);
        public const string FlashMarkedCompleted = nameof(FlashMarkedCompleted);
        public const string FlashMarkedPaid = nameof(FlashMarkedPaid);
        public const string FlashAwaitingPickup = nameof(FlashAwaitingPickup);
        public const string FlashOrderCancelled = nameof(FlashOrderCancelled);
        public const string FlashItemPrefix = nameof(FlashItemPrefix);
        public const string AcceptOrder = nameof(AcceptOrder);
        public const string RejectOrder = nameof(RejectOrder);
        public const string CancelOrderAction = nameof(CancelOrderAction);
        public const string DialogKeep = nameof(DialogKeep);
        /// <summary>
        /// ReasonLabel and ReasonPlaceholder sit with five Reason* entries. All seven are plain
        /// texts read through Get with no values.
        /// </summary>
        public const string ReasonLabel = nameof(ReasonLabel);
        public const string ReasonPlaceholder = nameof(ReasonPlaceholder);
        public const string ReasonCashierError = nameof(ReasonCashierError);
        public const string ReasonGuestDecline = nameof(ReasonGuestDecline);
        public const string ReasonDishDefect = nameof(ReasonDishDefect);
        public const string ReasonLongWait = nameof(ReasonLongWait);
        public const string ReasonTestTraining = nameof(ReasonTestTraining);
        /// <summary>
        /// CourierLabel and three courier actions, followed by two Flash* keys for the same area.
        /// All are plain texts.
        /// </summary>
        public const string CourierLabel = nameof(CourierLabel);
        public const string AssignToCourier = nameof(AssignToCourier);
        public const string ReassignCourier = nameof(ReassignCourier);
        public const string UnassignCourier = nameof(UnassignCourier);
        public const string FlashCourierAssigned = nameof(FlashCourierAssigned);
        public const string FlashCourierUnassigned = nameof(FlashCourierUnassigned);
        /// <summary>
        /// Four CallReason* keys, all plain texts.
        /// </summary>
        public const string CallReasonBill = nameof(CallReasonBill);
        public const string CallReasonWater = nameof(CallReasonWater);
        public const string CallReasonMenuHelp = nameof(CallReasonMenuHelp);
        public const string CallReasonOther = nameof(CallReasonOther);
        /// <summary>
        /// From here on, some keys belong to entries that take values. A key string alone does not
        /// show whether its entry is formatted; that is decided only by whether its accessor below
        /// is a property calling Get or a method calling Format.
        /// </summary>
        public const string SyncedSecondsAgo = nameof(SyncedSecondsAgo);
        public const string SyncedMinutesAgo = nameof(SyncedMinutesAgo);
        public const string UnconfirmedOrderStatus = nameof(UnconfirmedOrderStatus);
        public const string UnconfirmedItemStatus = nameof(UnconfirmedItemStatus);
        public const string UnconfirmedWaiterCall = nameof(UnconfirmedWaiterCall);
        /// <summary>
        /// NoStaffAccess, StaffAccessWarning and NoticeDismiss are plain texts with no values.
        /// </summary>
        public const string NoStaffAccess = nameof(NoStaffAccess);
        public const string StaffAccessWarning = nameof(StaffAccessWarning);
        public const string NoticeDismiss = nameof(NoticeDismiss);
        public const string ToServeTitle = nameof(ToServeTitle);
        public const string ServedAction = nameof(ServedAction);
        public const string ServeAllReady = nameof(ServeAllReady);
        public const string ServedUndoMsg = nameof(ServedUndoMsg);
        public const string UndoAction = nameof(UndoAction);
        public const string ItemCancelledMsg = nameof(ItemCancelledMsg);
        public const string StepBackAction = nameof(StepBackAction);
        public const string MoreActions = nameof(MoreActions);
        public const string CancelItemAction = nameof(CancelItemAction);
        public const string ConfirmCancelCookingItem = nameof(ConfirmCancelCookingItem);
        /// <summary>
        /// Of these three, only OrderWaiterLabel is formatted, with a "name" value.
        /// </summary>
        public const string TakeOrderAction = nameof(TakeOrderAction);
        public const string OrderWaiterLabel = nameof(OrderWaiterLabel);
        public const string FlashOrderTaken = nameof(FlashOrderTaken);
        public const string GuestsLabel = nameof(GuestsLabel);
        public const string GuestBadge = nameof(GuestBadge);
        public const string GuestWholeTable = nameof(GuestWholeTable);
        /// <summary>
        /// CourseLabel, CourseHeld and FireCourse each format an n value. FlashCourseFired takes
        /// none.
        /// </summary>
        public const string CourseLabel = nameof(CourseLabel);
        public const string CourseHeld = nameof(CourseHeld);
        public const string FireCourse = nameof(FireCourse);
        public const string FlashCourseFired = nameof(FlashCourseFired);
        /// <summary>
        /// FireAtSet takes a "time" value and FireAtTitle an "n" value. FireAtAction and FireAtHint
        /// are plain.
        /// </summary>
        public const string FireAtAction = nameof(FireAtAction);
        public const string FireAtSet = nameof(FireAtSet);
        public const string FireAtTitle = nameof(FireAtTitle);
        public const string FireAtHint = nameof(FireAtHint);
        public const string ScheduleClear = nameof(ScheduleClear);
        public const string ScheduleApply = nameof(ScheduleApply);
        public const string ScheduleCancel = nameof(ScheduleCancel);
        public const string ScheduleInMinutes = nameof(ScheduleInMinutes);
        public const string ScheduleTimeLabel = nameof(ScheduleTimeLabel);
        public const string ScheduleTooSoon = nameof(ScheduleTooSoon);
        public const string FlashFireAtSaved = nameof(FlashFireAtSaved);
        public const string FlashScheduleCleared = nameof(FlashScheduleCleared);
        /// <summary>
        /// KitchenReprintNote formats both n and time. The other two reprint keys are plain.
        /// </summary>
        public const string KitchenReprintAction = nameof(KitchenReprintAction);
        public const string KitchenReprintNote = nameof(KitchenReprintNote);
        public const string FlashKitchenReprint = nameof(FlashKitchenReprint);
        public const string TableScheduleAction = nameof(TableScheduleAction);
        public const string TableScheduleSet = nameof(TableScheduleSet);
        public const string TableScheduleTitle = nameof(TableScheduleTitle);
        public const string TableScheduleHint = nameof(TableScheduleHint);
        public const string FlashTableScheduled = nameof(FlashTableScheduled);
        /// <summary>
        /// CourseWaitBadge and CourseFireWaiting format a "min" value. The three Prep* keys are
        /// plain texts.
        /// </summary>
        public const string CourseWaitBadge = nameof(CourseWaitBadge);
        public const string CourseFireWaiting = nameof(CourseFireWaiting);
        public const string PrepAhead = nameof(PrepAhead);
        public const string PrepAheadSent = nameof(PrepAheadSent);
        public const string PrepBadge = nameof(PrepBadge);
        /// <summary>
        /// Ten keys: BillCodeCaption plus nine BillScan* keys. BillScanOpened, BillScanMergeAsk,
        /// BillScanOpenInstead and BillScanMerged format a "scanned" value, and BillScanMergeAsk
        /// also a "current" value.
        /// </summary>
        public const string BillCodeCaption = nameof(BillCodeCaption);
        public const string BillScanNotFound = nameof(BillScanNotFound);
        public const string BillScanClosed = nameof(BillScanClosed);
        public const string BillScanAlreadyOpen = nameof(BillScanAlreadyOpen);
        public const string BillScanOpened = nameof(BillScanOpened);
        public const string BillScanMergeAsk = nameof(BillScanMergeAsk);
        public const string BillScanMergeOk = nameof(BillScanMergeOk);
        public const string BillScanOpenInstead = nameof(BillScanOpenInstead);
        public const string BillScanMerged = nameof(BillScanMerged);
        public const string BillScanTicketBusy = nameof(BillScanTicketBusy);
        /// <summary>
        /// OpenBillsMenu formats an n value. OpenBillsTitle and OpenBillsEmpty are plain.
        /// </summary>
        public const string OpenBillsTitle = nameof(OpenBillsTitle);
        public const string OpenBillsMenu = nameof(OpenBillsMenu);
        public const string OpenBillsEmpty = nameof(OpenBillsEmpty);
        /// <summary>
        /// BillKindLabel plus four BillKind* values, all plain Get entries.
        /// </summary>
        public const string BillKindLabel = nameof(BillKindLabel);
        public const string BillKindDineIn = nameof(BillKindDineIn);
        public const string BillKindTakeout = nameof(BillKindTakeout);
        public const string BillKindDelivery = nameof(BillKindDelivery);
        /// <summary>
        /// BillKindOnline is the last key. A key added after it also needs a slot at the end of
        /// AllKeys and an accessor after BillKindOnline below, so the three lists stay in the same
        /// order.
        /// </summary>
        public const string BillKindOnline = nameof(BillKindOnline);
    }

    /// <summary>
    /// Holds each of the 162 Keys constants exactly once, in the order they are declared in Keys;
    /// this was checked entry by entry. The compiler does not enforce it: a constant added to Keys
    /// but not here compiles fine and is simply absent from this array. The array is built once,
    /// during the class's static initialization, after Table because field initializers run in
    /// textual order.
    /// </summary>
    public static readonly string[] AllKeys =
    [
        Keys.NoOrders, Keys.Refresh, Keys.Live, Keys.Offline, Keys.AuthFailed, Keys.AllLocations, Keys.FilterAll,
        Keys.StatusNew, Keys.StatusInProgress, Keys.StatusAwaitingPickup, Keys.StatusPending, Keys.StatusCompleted,
        Keys.StatusCancelled, Keys.StatusPaid, Keys.StatusReady, Keys.StatusDelivering, Keys.StatusDelivered,
        Keys.StatusMerged, Keys.StatusAwaitingGuest, Keys.StatusAwaitingCourier, Keys.MarkAsPaid, Keys.OrderNumber,
        Keys.ItemsCount, Keys.Unconfirmed, Keys.OrderItems, Keys.Total, Keys.Mine, Keys.BrowsingNow,
        Keys.BrowsingNoTable, Keys.WaiterCalling, Keys.WaiterAcknowledged, Keys.DismissWaiter, Keys.ErrorPrefix,
        Keys.ErrorFailedToLoadOrder, Keys.RefreshFailed, Keys.Retry, Keys.AddItems, Keys.PayAndClose, Keys.Settings,
        Keys.ModeMonitor, Keys.PaymentCash, Keys.PaymentCardOnDelivery, Keys.PaymentOnline, Keys.OutsideZone,
        Keys.CourierNotesLabel, Keys.CustomerNotesLabel, Keys.ScheduledForLabel, Keys.AsapLabel, Keys.MinutesShort,
        Keys.PickupSelfLabel, Keys.PhoneNewCustomer, Keys.PhonePriorCompleted, Keys.PhoneLifetimeSpent,
        Keys.PhoneTotalAll,
        Keys.StateNew, Keys.StateAccepted, Keys.StatePreparing, Keys.StateReady, Keys.StateServed, Keys.StatePaid,
        Keys.StateRejected, Keys.StateCancelled,
        Keys.FlashPending, Keys.FlashActionFailed, Keys.FlashSentToKitchen, Keys.FlashMarkedCompleted,
        Keys.FlashMarkedPaid, Keys.FlashAwaitingPickup, Keys.FlashOrderCancelled, Keys.FlashItemPrefix,
        Keys.AcceptOrder, Keys.RejectOrder, Keys.CancelOrderAction, Keys.DialogKeep,
        Keys.ReasonLabel, Keys.ReasonPlaceholder, Keys.ReasonCashierError, Keys.ReasonGuestDecline,
        Keys.ReasonDishDefect, Keys.ReasonLongWait, Keys.ReasonTestTraining,
        Keys.CourierLabel, Keys.AssignToCourier, Keys.ReassignCourier, Keys.UnassignCourier,
        Keys.FlashCourierAssigned, Keys.FlashCourierUnassigned,
        Keys.CallReasonBill, Keys.CallReasonWater, Keys.CallReasonMenuHelp, Keys.CallReasonOther,
        Keys.SyncedSecondsAgo, Keys.SyncedMinutesAgo,
        Keys.UnconfirmedOrderStatus, Keys.UnconfirmedItemStatus, Keys.UnconfirmedWaiterCall,
        Keys.NoStaffAccess, Keys.StaffAccessWarning, Keys.NoticeDismiss,
        Keys.ToServeTitle, Keys.ServedAction, Keys.ServeAllReady, Keys.ServedUndoMsg, Keys.UndoAction,
        Keys.ItemCancelledMsg, Keys.StepBackAction, Keys.MoreActions,
        Keys.CancelItemAction, Keys.ConfirmCancelCookingItem,
        Keys.TakeOrderAction, Keys.OrderWaiterLabel, Keys.FlashOrderTaken,
        Keys.GuestsLabel, Keys.GuestBadge, Keys.GuestWholeTable,
        Keys.CourseLabel, Keys.CourseHeld, Keys.FireCourse, Keys.FlashCourseFired,
        Keys.FireAtAction, Keys.FireAtSet, Keys.FireAtTitle, Keys.FireAtHint,
        Keys.ScheduleClear, Keys.ScheduleApply, Keys.ScheduleCancel, Keys.ScheduleInMinutes,
        Keys.ScheduleTimeLabel, Keys.ScheduleTooSoon, Keys.FlashFireAtSaved, Keys.FlashScheduleCleared,
        Keys.KitchenReprintAction, Keys.KitchenReprintNote, Keys.FlashKitchenReprint,
        Keys.TableScheduleAction, Keys.TableScheduleSet, Keys.TableScheduleTitle, Keys.TableScheduleHint,
        Keys.FlashTableScheduled,
        Keys.CourseWaitBadge, Keys.CourseFireWaiting, Keys.PrepAhead, Keys.PrepAheadSent, Keys.PrepBadge,
        Keys.BillCodeCaption, Keys.BillScanNotFound, Keys.BillScanClosed, Keys.BillScanAlreadyOpen,
        Keys.BillScanOpened, Keys.BillScanMergeAsk, Keys.BillScanMergeOk, Keys.BillScanOpenInstead,
        Keys.BillScanMerged, Keys.BillScanTicketBusy,
        Keys.OpenBillsTitle, Keys.OpenBillsMenu, Keys.OpenBillsEmpty,
        Keys.BillKindLabel, Keys.BillKindDineIn, Keys.BillKindTakeout, Keys.BillKindDelivery, Keys.BillKindOnline,
    ];

    #region Static members
    /// <summary>
    /// Each accessor is an expression-bodied property, so Table.Get runs on every read and nothing
    /// is cached in this class. A caller that stores the returned string keeps that value and does
    /// not see what Table.Get would return on a later read.
    /// </summary>
    public static string NoOrders => Table.Get(Keys.NoOrders);
    public static string Refresh => Table.Get(Keys.Refresh);
    public static string Live => Table.Get(Keys.Live);
    public static string Offline => Table.Get(Keys.Offline);
    public static string AuthFailed => Table.Get(Keys.AuthFailed);
    public static string AllLocations => Table.Get(Keys.AllLocations);
    public static string FilterAll => Table.Get(Keys.FilterAll);
    public static string StatusNew => Table.Get(Keys.StatusNew);
    public static string StatusInProgress => Table.Get(Keys.StatusInProgress);
    public static string StatusAwaitingPickup => Table.Get(Keys.StatusAwaitingPickup);
    public static string StatusPending => Table.Get(Keys.StatusPending);
    public static string StatusCompleted => Table.Get(Keys.StatusCompleted);
    public static string StatusCancelled => Table.Get(Keys.StatusCancelled);
    public static string StatusPaid => Table.Get(Keys.StatusPaid);
    public static string StatusReady => Table.Get(Keys.StatusReady);
    public static string StatusDelivering => Table.Get(Keys.StatusDelivering);
    public static string StatusDelivered => Table.Get(Keys.StatusDelivered);
    public static string StatusMerged => Table.Get(Keys.StatusMerged);
    public static string StatusAwaitingGuest => Table.Get(Keys.StatusAwaitingGuest);
    public static string StatusAwaitingCourier => Table.Get(Keys.StatusAwaitingCourier);
    public static string MarkAsPaid => Table.Get(Keys.MarkAsPaid);
    /// <summary>
    /// OrderNumber and ItemsCount are read with Get and take no values. Any number shown next to
    /// them has to be combined by the caller, unlike entries such as ToServeTitle that format n
    /// themselves.
    /// </summary>
    public static string OrderNumber => Table.Get(Keys.OrderNumber);
    public static string ItemsCount => Table.Get(Keys.ItemsCount);
    public static string Unconfirmed => Table.Get(Keys.Unconfirmed);
    public static string OrderItems => Table.Get(Keys.OrderItems);
    public static string Total => Table.Get(Keys.Total);
    public static string Mine => Table.Get(Keys.Mine);
    public static string BrowsingNow => Table.Get(Keys.BrowsingNow);
    public static string BrowsingNoTable => Table.Get(Keys.BrowsingNoTable);
    public static string WaiterCalling => Table.Get(Keys.WaiterCalling);
    public static string WaiterAcknowledged => Table.Get(Keys.WaiterAcknowledged);
    public static string DismissWaiter => Table.Get(Keys.DismissWaiter);
    /// <summary>
    /// ErrorPrefix is a plain text, so the error detail that follows it is joined by the caller,
    /// not by Format.
    /// </summary>
    public static string ErrorPrefix => Table.Get(Keys.ErrorPrefix);
    public static string ErrorFailedToLoadOrder => Table.Get(Keys.ErrorFailedToLoadOrder);
    public static string RefreshFailed => Table.Get(Keys.RefreshFailed);
    public static string Retry => Table.Get(Keys.Retry);
    public static string AddItems => Table.Get(Keys.AddItems);
    public static string PayAndClose => Table.Get(Keys.PayAndClose);
    public static string Settings => Table.Get(Keys.Settings);
    public static string ModeMonitor => Table.Get(Keys.ModeMonitor);
    /// <summary>
    /// The three payment texts are independent properties. Choosing which one applies to an order
    /// is left to the caller.
    /// </summary>
    public static string PaymentCash => Table.Get(Keys.PaymentCash);
    public static string PaymentCardOnDelivery => Table.Get(Keys.PaymentCardOnDelivery);
    public static string PaymentOnline => Table.Get(Keys.PaymentOnline);
    public static string OutsideZone => Table.Get(Keys.OutsideZone);
    public static string CourierNotesLabel => Table.Get(Keys.CourierNotesLabel);
    public static string CustomerNotesLabel => Table.Get(Keys.CustomerNotesLabel);
    public static string ScheduledForLabel => Table.Get(Keys.ScheduledForLabel);
    public static string AsapLabel => Table.Get(Keys.AsapLabel);
    /// <summary>
    /// MinutesShort is a plain unit text, so the caller supplies the number. ScheduleInMinutes, by
    /// contrast, formats its own n.
    /// </summary>
    public static string MinutesShort => Table.Get(Keys.MinutesShort);
    public static string PickupSelfLabel => Table.Get(Keys.PickupSelfLabel);
    public static string PhoneNewCustomer => Table.Get(Keys.PhoneNewCustomer);
    public static string PhonePriorCompleted => Table.Get(Keys.PhonePriorCompleted);
    public static string PhoneLifetimeSpent => Table.Get(Keys.PhoneLifetimeSpent);
    public static string PhoneTotalAll => Table.Get(Keys.PhoneTotalAll);
    /// <summary>
    /// State* accessors mirror the State* keys one for one and stay separate from the Status*
    /// accessors above.
    /// </summary>
    public static string StateNew => Table.Get(Keys.StateNew);
    public static string StateAccepted => Table.Get(Keys.StateAccepted);
    public static string StatePreparing => Table.Get(Keys.StatePreparing);
    public static string StateReady => Table.Get(Keys.StateReady);
    public static string StateServed => Table.Get(Keys.StateServed);
    public static string StatePaid => Table.Get(Keys.StatePaid);
    public static string StateRejected => Table.Get(Keys.StateRejected);
    public static string StateCancelled => Table.Get(Keys.StateCancelled);
    /// <summary>
    /// Flash* accessors here are plain texts. Later Flash* entries such as FlashFireAtSaved and
    /// FlashTableScheduled are methods that format values.
    /// </summary>
    public static string FlashPending => Table.Get(Keys.FlashPending);
    public static string FlashActionFailed => Table.Get(Keys.FlashActionFailed);
    public static string FlashSentToKitchen => Table.Get(Keys.FlashSentToKitchen);
    public static string FlashMarkedCompleted => Table.Get(Keys.FlashMarkedCompleted);
    public static string FlashMarkedPaid => Table.Get(Keys.FlashMarkedPaid);
    public static string FlashAwaitingPickup => Table.Get(Keys.FlashAwaitingPickup);
    public static string FlashOrderCancelled => Table.Get(Keys.FlashOrderCancelled);
    /// <summary>
    /// FlashItemPrefix is plain text, so whatever item text follows it is appended by the caller.
    /// </summary>
    public static string FlashItemPrefix => Table.Get(Keys.FlashItemPrefix);
    public static string AcceptOrder => Table.Get(Keys.AcceptOrder);
    public static string RejectOrder => Table.Get(Keys.RejectOrder);
    public static string CancelOrderAction => Table.Get(Keys.CancelOrderAction);
    public static string DialogKeep => Table.Get(Keys.DialogKeep);
    public static string ReasonLabel => Table.Get(Keys.ReasonLabel);
    public static string ReasonPlaceholder => Table.Get(Keys.ReasonPlaceholder);
    public static string ReasonCashierError => Table.Get(Keys.ReasonCashierError);
    public static string ReasonGuestDecline => Table.Get(Keys.ReasonGuestDecline);
    public static string ReasonDishDefect => Table.Get(Keys.ReasonDishDefect);
    public static string ReasonLongWait => Table.Get(Keys.ReasonLongWait);
    public static string ReasonTestTraining => Table.Get(Keys.ReasonTestTraining);
    /// <summary>
    /// All six courier accessors are properties with no values.
    /// </summary>
    public static string CourierLabel => Table.Get(Keys.CourierLabel);
    public static string AssignToCourier => Table.Get(Keys.AssignToCourier);
    public static string ReassignCourier => Table.Get(Keys.ReassignCourier);
    public static string UnassignCourier => Table.Get(Keys.UnassignCourier);
    public static string FlashCourierAssigned => Table.Get(Keys.FlashCourierAssigned);
    public static string FlashCourierUnassigned => Table.Get(Keys.FlashCourierUnassigned);
    public static string CallReasonBill => Table.Get(Keys.CallReasonBill);
    public static string CallReasonWater => Table.Get(Keys.CallReasonWater);
    public static string CallReasonMenuHelp => Table.Get(Keys.CallReasonMenuHelp);
    public static string CallReasonOther => Table.Get(Keys.CallReasonOther);
    /// <summary>
    /// First accessor that formats: SyncedSecondsAgo(12) calls Table.Format("SyncedSecondsAgo",
    /// ("n", 12)), passing the key and one name-value pair. The parameter is object, so an int, a
    /// string or any other value compiles, and turning it into text is left to Format.
    /// </summary>
    public static string SyncedSecondsAgo(object n) => Table.Format(Keys.SyncedSecondsAgo, ("n", n));
    public static string SyncedMinutesAgo(object n) => Table.Format(Keys.SyncedMinutesAgo, ("n", n));
    /// <summary>
    /// Passes two pairs, ("status", status) then ("n", n). The tuple names, not the argument
    /// positions, label each value for Format.
    /// </summary>
    public static string UnconfirmedOrderStatus(object status, object n) => Table.Format(Keys.UnconfirmedOrderStatus, ("status", status), ("n", n));
    /// <summary>
    /// Pairs its second value with "item", where UnconfirmedOrderStatus uses "n", so the two
    /// entries label their values differently even though both take a status first.
    /// </summary>
    public static string UnconfirmedItemStatus(object status, object item) => Table.Format(Keys.UnconfirmedItemStatus, ("status", status), ("item", item));
    public static string UnconfirmedWaiterCall(object n) => Table.Format(Keys.UnconfirmedWaiterCall, ("n", n));
    /// <summary>
    /// Plain staff-access and dismiss texts with no values.
    /// </summary>
    public static string NoStaffAccess => Table.Get(Keys.NoStaffAccess);
    public static string StaffAccessWarning => Table.Get(Keys.StaffAccessWarning);
    public static string NoticeDismiss => Table.Get(Keys.NoticeDismiss);
    /// <summary>
    /// ToServeTitle, ServeAllReady and ServedUndoMsg are methods taking n, while ServedAction and
    /// UndoAction beside them are properties. If a property's text gains a value, turning it into a
    /// method breaks every call site until each one passes the argument.
    /// </summary>
    public static string ToServeTitle(object n) => Table.Format(Keys.ToServeTitle, ("n", n));
    public static string ServedAction => Table.Get(Keys.ServedAction);
    public static string ServeAllReady(object n) => Table.Format(Keys.ServeAllReady, ("n", n));
    public static string ServedUndoMsg(object n) => Table.Format(Keys.ServedUndoMsg, ("n", n));
    public static string UndoAction => Table.Get(Keys.UndoAction);
    /// <summary>
    /// ItemCancelledMsg is plain, unlike ServedUndoMsg, which formats a count.
    /// </summary>
    public static string ItemCancelledMsg => Table.Get(Keys.ItemCancelledMsg);
    public static string StepBackAction => Table.Get(Keys.StepBackAction);
    public static string MoreActions => Table.Get(Keys.MoreActions);
    public static string CancelItemAction => Table.Get(Keys.CancelItemAction);
    public static string ConfirmCancelCookingItem => Table.Get(Keys.ConfirmCancelCookingItem);
    public static string TakeOrderAction => Table.Get(Keys.TakeOrderAction);
    /// <summary>
    /// The only accessor that passes its value as ("name", name).
    /// </summary>
    public static string OrderWaiterLabel(object name) => Table.Format(Keys.OrderWaiterLabel, ("name", name));
    public static string FlashOrderTaken => Table.Get(Keys.FlashOrderTaken);
    /// <summary>
    /// GuestsLabel and GuestBadge both format n under separate keys. GuestWholeTable takes no
    /// value.
    /// </summary>
    public static string GuestsLabel(object n) => Table.Format(Keys.GuestsLabel, ("n", n));
    public static string GuestBadge(object n) => Table.Format(Keys.GuestBadge, ("n", n));
    public static string GuestWholeTable => Table.Get(Keys.GuestWholeTable);
    /// <summary>
    /// CourseLabel(3) calls Format("CourseLabel", ("n", 3)). CourseHeld and FireCourse use the same
    /// "n" name under their own keys.
    /// </summary>
    public static string CourseLabel(object n) => Table.Format(Keys.CourseLabel, ("n", n));
    public static string CourseHeld(object n) => Table.Format(Keys.CourseHeld, ("n", n));
    public static string FireCourse(object n) => Table.Format(Keys.FireCourse, ("n", n));
    public static string FlashCourseFired => Table.Get(Keys.FlashCourseFired);
    public static string FireAtAction => Table.Get(Keys.FireAtAction);
    /// <summary>
    /// Whatever object is passed, for example a DateTime or an already formatted string, reaches
    /// Format as given under the name "time".
    /// </summary>
    public static string FireAtSet(object time) => Table.Format(Keys.FireAtSet, ("time", time));
    public static string FireAtTitle(object n) => Table.Format(Keys.FireAtTitle, ("n", n));
    public static string FireAtHint => Table.Get(Keys.FireAtHint);
    public static string ScheduleClear => Table.Get(Keys.ScheduleClear);
    public static string ScheduleApply => Table.Get(Keys.ScheduleApply);
    public static string ScheduleCancel => Table.Get(Keys.ScheduleCancel);
    /// <summary>
    /// ScheduleInMinutes(15) passes ("n", 15). The neighbouring Schedule* accessors are plain
    /// button and label texts.
    /// </summary>
    public static string ScheduleInMinutes(object n) => Table.Format(Keys.ScheduleInMinutes, ("n", n));
    public static string ScheduleTimeLabel => Table.Get(Keys.ScheduleTimeLabel);
    public static string ScheduleTooSoon => Table.Get(Keys.ScheduleTooSoon);
    /// <summary>
    /// FlashFireAtSaved(2, t) passes ("n", 2) and ("time", t), so the message carries both a count
    /// and a time.
    /// </summary>
    public static string FlashFireAtSaved(object n, object time) => Table.Format(Keys.FlashFireAtSaved, ("n", n), ("time", time));
    public static string FlashScheduleCleared => Table.Get(Keys.FlashScheduleCleared);
    public static string KitchenReprintAction => Table.Get(Keys.KitchenReprintAction);
    /// <summary>
    /// Same two names as FlashFireAtSaved, but a separate key, so the two texts are set
    /// independently in the catalog.
    /// </summary>
    public static string KitchenReprintNote(object n, object time) => Table.Format(Keys.KitchenReprintNote, ("n", n), ("time", time));
    public static string FlashKitchenReprint => Table.Get(Keys.FlashKitchenReprint);
    public static string TableScheduleAction => Table.Get(Keys.TableScheduleAction);
    /// <summary>
    /// TableScheduleSet and FlashTableScheduled take a time. TableScheduleTitle takes no value,
    /// unlike FireAtTitle, which formats n.
    /// </summary>
    public static string TableScheduleSet(object time) => Table.Format(Keys.TableScheduleSet, ("time", time));
    public static string TableScheduleTitle => Table.Get(Keys.TableScheduleTitle);
    public static string TableScheduleHint => Table.Get(Keys.TableScheduleHint);
    public static string FlashTableScheduled(object time) => Table.Format(Keys.FlashTableScheduled, ("time", time));
    /// <summary>
    /// CourseWaitBadge(2, 10) passes ("n", 2) and ("min", 10). CourseFireWaiting takes only min.
    /// These two are the only accessors using the name "min".
    /// </summary>
    public static string CourseWaitBadge(object n, object min) => Table.Format(Keys.CourseWaitBadge, ("n", n), ("min", min));
    public static string CourseFireWaiting(object min) => Table.Format(Keys.CourseFireWaiting, ("min", min));
    /// <summary>
    /// The Prep* texts are plain properties with no values.
    /// </summary>
    public static string PrepAhead => Table.Get(Keys.PrepAhead);
    public static string PrepAheadSent => Table.Get(Keys.PrepAheadSent);
    public static string PrepBadge => Table.Get(Keys.PrepBadge);
    /// <summary>
    /// BillCodeCaption and the plain BillScan* texts take no values. Only the scanned and merge
    /// messages below are formatted.
    /// </summary>
    public static string BillCodeCaption => Table.Get(Keys.BillCodeCaption);
    public static string BillScanNotFound => Table.Get(Keys.BillScanNotFound);
    public static string BillScanClosed => Table.Get(Keys.BillScanClosed);
    public static string BillScanAlreadyOpen => Table.Get(Keys.BillScanAlreadyOpen);
    /// <summary>
    /// "scanned" is used by BillScanOpened, BillScanMergeAsk, BillScanOpenInstead and
    /// BillScanMerged.
    /// </summary>
    public static string BillScanOpened(object scanned) => Table.Format(Keys.BillScanOpened, ("scanned", scanned));
    /// <summary>
    /// The only accessor with a "current" value, passed after "scanned" as a second pair.
    /// </summary>
    public static string BillScanMergeAsk(object scanned, object current) => Table.Format(Keys.BillScanMergeAsk, ("scanned", scanned), ("current", current));
    public static string BillScanMergeOk => Table.Get(Keys.BillScanMergeOk);
    public static string BillScanOpenInstead(object scanned) => Table.Format(Keys.BillScanOpenInstead, ("scanned", scanned));
    public static string BillScanMerged(object scanned) => Table.Format(Keys.BillScanMerged, ("scanned", scanned));
    public static string BillScanTicketBusy => Table.Get(Keys.BillScanTicketBusy);
    public static string OpenBillsTitle => Table.Get(Keys.OpenBillsTitle);
    /// <summary>
    /// OpenBillsMenu(4) passes ("n", 4). OpenBillsTitle and OpenBillsEmpty are plain texts.
    /// </summary>
    public static string OpenBillsMenu(object n) => Table.Format(Keys.OpenBillsMenu, ("n", n));
    public static string OpenBillsEmpty => Table.Get(Keys.OpenBillsEmpty);
    public static string BillKindLabel => Table.Get(Keys.BillKindLabel);
    public static string BillKindDineIn => Table.Get(Keys.BillKindDineIn);
    public static string BillKindTakeout => Table.Get(Keys.BillKindTakeout);
    public static string BillKindDelivery => Table.Get(Keys.BillKindDelivery);
    /// <summary>
    /// Last accessor. Accessors follow the same order as Keys and AllKeys, which makes a missing
    /// entry easy to spot when the three lists are compared side by side.
    /// </summary>
    public static string BillKindOnline => Table.Get(Keys.BillKindOnline);
    #endregion
}
