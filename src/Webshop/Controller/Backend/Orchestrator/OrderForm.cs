/*
 * Edits one order in the backend, either an existing OrderEntry or a new order when the entry is
 * null, as a tree of sub-forms: one form per order item, a contact form, a refund form and sidebar
 * panels for email, payments, comments and history. Rendering builds VNodes from these forms and
 * from projections. Saving goes through ApplyChanges, which calls ApplyForm and then gathers
 * submit, change, schedule, transfer, refund and invoice commands into one BatchCommand. The
 * OrchestratorState is shared with the surrounding calendar view and holds the date, render state
 * and voucher redemption. Rescheduling runs in order: RescheduleItems snapshots the selected
 * items, SetRescheduleValues receives the chosen slot, and Reschedule applies it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Components.Search;
using ACL.MUI.Form;
using ACL.Net;
using ACL.Units;
using ACL.Sys;
using ACL.UI;
using ACL.UI.Manager;
using ACL.UI.React;
using BC;
using BC.Billing;
using BC.Billing.HolidayCalendar;
using BC.Billing.Invoice;
using BC.Billing.Invoice.Command;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.Location.Command;
using BC.Manifest.Person;
using BC.Message.Template;
using BC.OrderItems;
using BC.Person.Command;
using BC.Products;
using BC.SpecialEvent;
using BC.TransferSystem;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.Course;
using BC.Webshop.Course.Command;
using BC.Webshop.Email;
using BC.Webshop.Email.Command;
using BC.Webshop.SelfBooking;
using BC.Webshop.SelfBooking.Command;
using MainApp.Webshop.Controller.CustomFrontends.Sysavia;
using MainApp.Webshop.Invoice;
using MainApp.Webshop.Static;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend.Orchestrator {
  /// <summary>
  /// Entry is the order being edited and is null for a new order, which is how IsNewOrder is set in
  /// the constructor.
  /// </summary>
  public class OrderForm : Form<OrderEntry> {
    private readonly CommentForm CommentForm;
    private readonly OrderEmailForm EmailForm;
    private readonly ManualPaymentForm ManualPayment;
    private readonly HistoryForm History;
    /// <summary>
    /// Service-fee item kept outside OrderItems. It only appears in the displayed list and the
    /// submitted order when its Quantity is non-zero, and only for the customer checked in
    /// SetTelmerioServiceFee.
    /// </summary>
    private readonly ServiceFeeItemForm ServiceFeePlaceHolder;
    private readonly OrderItemButtonTypeForm OrderItemButtonTypeForm;
    /// <summary>
    /// Product chosen in the two-for-one picker. The two-for-one Add button stays disabled while
    /// this is default.
    /// </summary>
    private readonly EditField<AggregateID<Product>> MultipleJumpsProductID;
    private readonly RefundForm Refund;
    /// <summary>
    /// Modal for adding special-event items. It hands its result to AddRange and reads the current
    /// account from PersonIdField through a delegate, so it always sees the latest value.
    /// </summary>
    private readonly EventModalForm EventForm;

    private bool HasCourseItems {
      get => OrderItems.OfType<ICourseItemForm>().Any(c => c.IsCourseItem);
    }

    /// <summary>
    /// Drives account selection on new orders, registration of a missing person on submit, and
    /// hiding the old-customer search in Render.
    /// </summary>
    public bool HasTicketItems {
      get => OrderItems.OfType<ITicketItemForm>().Any(o => o.IsTicketItem);
    }

    /// <summary>
    /// Passed to the contact form as a delegate. It is false only when every item is an AFF or
    /// block-ticket form. An empty item list also yields false, because All is true on an empty
    /// sequence.
    /// </summary>
    private bool NeedsEmailValidation {
      get => !OrderItems.All(o => o is AffItemForm or BlockTicketOrderItemForm);
    }

    /// <summary>
    /// Existing orders containing any block-ticket form get no add button (see RenderAddButton).
    /// New orders are always editable.
    /// </summary>
    private bool IsEditable {
      get => IsNewOrder || !OrderItems.Any(o => o is BlockTicketOrderItemForm);
    }

    public EditField<AggregateID<BC.Person.Person>> PersonIdField { get; }

    public BoolEditField KeepPrices { get; }

    public bool IsCanceled {
      // A new order has no projection entry yet, so this falls back to false.
      get => Projection<OrderProjection>.Instance[OrderID]?.IsCanceled ?? false;
    }

    /// <summary>
    /// Each remaining item contributes the amount of its current edited order item, not the saved
    /// one. Items that are not IValueOrderItem, such as payment tip and fee rows, add nothing.
    /// </summary>
    public PriceInfo TotalAmount {
      get => OrderItems.Items.Where(w => !w.IsRemoved)
                       .Select(s => s.GetNewOrderItem())
                       .OfType<IValueOrderItem>()
                       .Select(s => s.ValueInfo.Amount)
                       .Sum();
    }

    /// <summary>
    /// True from RescheduleItems until Reschedule, CancelRescheduling or OnReset. While true, the
    /// save buttons are disabled and the add buttons are hidden.
    /// </summary>
    public bool ReSchedulingActive { get; private set; }
    public OrchestratorState State { get; }
    public FormList<OrderItemForm> OrderItems { get; }
    public bool IsNewOrder { get; private set; }
    public AggregateID<Order> OrderID { get; }
    public ContactForm Contact { get; }

    /// <summary>
    /// A null IsSelected marks an item that cannot be selected, and the getter treats it as
    /// selected. The first check keeps an empty list from counting as all selected.
    /// </summary>
    public bool AllSelected {
      get => OrderItems.Any(form => form != null) && OrderItems.All(form => form.IsSelected ?? true);

      // Only selectable items are changed, so non-selectable ones keep their null.
      set {
        foreach (var orderItem in OrderItems.Items.Where(form => form.IsSelected.HasValue)) orderItem.IsSelected = value;
      }
    }

    /// <summary>
    /// Slot picked in the calendar while rescheduling. It stays default when rescheduling is
    /// cancelled.
    /// </summary>
    public LocalDateTime ReScheduleSelection { get; private set; }

    private bool ShowMoreOrderComments = false;
    /// <summary>
    /// Snapshot of the selected forms taken in RescheduleItems. Reschedule writes the chosen date,
    /// time and location into these forms only.
    /// </summary>
    private readonly List<OrderItemForm> ItemsToSchedule = new List<OrderItemForm>();
    /// <summary>
    /// Reason and type are passed into every GetScheduledOrderItem call in ApplyChanges. They are
    /// only editable when a saved item's date or time has changed (see RenderReschedulingReasons).
    /// </summary>
    private readonly EditField<string> SchedulingReason = new EditField<string>(() => null, s => s);
    private readonly EditField<SchedulingType> SchedulingType = new EditField<SchedulingType>(() => BC.Location.SchedulingType.Time);
    private readonly BoolEditField UseOrderContactForVoucherRedemption = new BoolEditField(() => false);
    /// <summary>
    /// Set by the exchange button in Render. It makes the contact form create a new person instead
    /// of showing the selected account.
    /// </summary>
    public bool CreateNewPerson = false;
    /// <summary>
    /// The sidebar panel chosen through the icon row. RescheduleItems clears it.
    /// </summary>
    public ISidebarContent Sidebar = null;

    /// <summary>
    /// Choices of the item-type picker. AddAndSetTitle maps most of them to new forms. Event is
    /// handled by EventModalForm, and TwoForOne is expanded into sub-product tandem forms.
    /// </summary>
    public enum OrderItemType {
      Tandem, Tunnel, Aff, Event, MoneyVoucher, SimpleProduct, SimpleCustomItem, SimpleCodeProduct, TwoForOne, ShippingItem, SportJump, SpecialtyJump
    }

    /// <summary>
    /// The order of steps matters: OrderID must exist before the payment, history and item forms
    /// that take it, and Contact is built before EmailForm.
    /// </summary>
    public OrderForm(OrderEntry entry, OrchestratorState orchestratorState) : base(entry) {
      State = orchestratorState;
      // A new order gets its ID once here. Every new item entry and every command built later uses
      // the same ID.
      OrderID = Entry?.OrderID ?? AggregateID<Order>.Create();
      IsNewOrder = entry == null;
      // The item list is produced lazily from Entry. Every item is treated as an event booking as
      // soon as the order holds any special-event item.
      OrderItems = new FormList<OrderItemForm>(() => 
        Entry?.OrderItems.Select(item => GetCorrectOrderItemForm(item, Entry.OrderItems.Any(a => a.OrderItem is SpecialEventOrderItem))) ?? System.Array.Empty<OrderItemForm>());
      ManualPayment = new ManualPaymentForm(OrderID);
      History = new HistoryForm(OrderID);
      // Without a registered customer on the order, a fresh person ID is created. ApplyChanges
      // registers a person under that ID when the order has ticket items and the ID is unknown to
      // the person projection.
      PersonIdField =
        new EditField<AggregateID<BC.Person.Person>>(() => (Entry?.Order.ExtraInfo as RegisteredPersonExtraOrderInfo)?.Customer ?? AggregateID<BC.Person.Person>.Create());
      // SetOverrideEmail is handed over before EmailForm exists. Calls made back during
      // construction therefore find EmailForm null and do nothing.
      Contact = ContactForm.BackendConstructor(Entry?.Order?.Contact ?? ContactInfo.Default(Session.Instance.Language), IsNewOrder,
                                               () => NeedsEmailValidation, SetOverrideEmail);
      EmailForm = new OrderEmailForm(this);
      OrderItemButtonTypeForm = new OrderItemButtonTypeForm();
      KeepPrices = new BoolEditField(() => false);
      CommentForm = new CommentForm(this);

      // The placeholder starts with quantity 0 and a default OrderID. Its price info and the
      // updateInfo produced by ApplyQuantity are passed on together.
      ServiceFeePlaceHolder = new ServiceFeeItemForm(
        new OrderItemEntry(default, new ServiceFeeItem(AggregateID<OrderItem>.Create(), null, default,
          new ValueInfo(ServiceFeeItem.FixedSinglePrice).ApplyQuantity(0, out var updateInfo), updateInfo), Time.Now), this, null);
      this.MultipleJumpsProductID = new EditField<AggregateID<Product>>(() => default);
      EventForm = new EventModalForm(AddRange, () => PersonIdField.Value);
      Refund = new RefundForm(this);
      // Only OrderItems, Contact and Refund are passed to RegisterForms. The sidebar forms and
      // pickers are not.
      RegisterForms(OrderItems, Contact, Refund);
    }

    #region Email

      /// <summary>
      /// Copies an email into the override field of the email panel currently shown. It does
      /// nothing when there is no email form, no current panel or no override field.
      /// </summary>
      private void SetOverrideEmail(string s) {
        var overrideEmail = EmailForm?.CurrentEmailForm?.OverrideEmail;
        if (overrideEmail is null) return;
        overrideEmail.Value = s;
      }

    #endregion

    /// <summary>
    /// Each sidebar button only sets Sidebar. The print button is null when the order has no
    /// invoice, and the person modal button is shown only when PersonIdField resolves to a known
    /// person.
    /// </summary>
    public VNode RenderIconRow() {
      var person = Projection<BC.Manifest.Person.PersonProjection>.Instance[PersonIdField.Value];
      return Row(
                 OrderStyles.IconRow, RenderSidebarButton(EmailForm)?.WithTooltip(Translation.Emails), RenderSidebarButton(ManualPayment)?.WithTooltip(Translation.Payments),
                 RenderSidebarButton(CommentForm)?.WithTooltip(Translation.Comments),
                 RenderSidebarButton(History)?.WithTooltip(Translation.History),
                 RenderPrintLastInvoice(Entry, OrderID)?.WithTooltip(Translation.PrintInvoice),
                 person == null ? null : State.PersonController.RenderOnlyModalOpenButton(PersonIdField.Value)
               );
    }

    private VNode RenderSidebarButton(ISidebarContent content) => IconButton(content.IconString, () => Sidebar = content);

    /// <summary>
    /// A null contact is ignored. Otherwise the new values are copied, and the resulting email is
    /// pushed into the email panel's override field so outgoing mail follows the new contact.
    /// </summary>
    public void SetContact(ContactInfo contact) {
      if (contact is null) return;
      Contact.SetNewValues(contact, SetOverrideEmail);
      SetOverrideEmail(Contact.GetNewContactInfo().EMail);
    }

    /// <summary>
    /// Repeating the same slot is ignored while the calendar did not start in rescheduling mode and
    /// some AFF item is selected. In all other cases the slot is stored.
    /// </summary>
    public void SetRescheduleValues(LocalDateTime rescheduleSelection, AggregateID<BC.Location.Location> locationID) {
      if (rescheduleSelection == ReScheduleSelection && State.OriginalState != RenderState.Rescheduling
                                                     && OrderItems.OfType<AffItemForm>().Where(o => o.IsSelected.Value).Any()) return;

      ReScheduleSelection = rescheduleSelection;
      // A default slot only clears the stored selection; CancelRescheduling and Cancel use this to
      // leave without touching any item.
      if (rescheduleSelection != default) Reschedule(locationID);
    }

    /// <summary>
    /// Writes the stored slot and location into every schedulable form in ItemsToSchedule. When the
    /// location is unknown, the default holiday calendar is used for product checks.
    /// </summary>
    private void Reschedule(AggregateID<BC.Location.Location> locationID) {
      var location = Projection<LocationProjection>.Instance[locationID];
      var calendarID = location?.Info.HolidayCalendarID ?? default(AggregateID<HolidayCalendar>);
      foreach (var item in ItemsToSchedule.OfType<SchedulableOrderItemForm>()) {
        item.Date.Value = ReScheduleSelection.Date;
        item.Time.Value = ReScheduleSelection.Time;
        if (item.LocationID.Value != locationID)
          item.LocationID.Value = locationID;

        // Tandems that belong to a multiple-jump product keep their product, because it is fixed
        // by the parent product.
        if (item.GetNewOrderItem() is BaseTandemOrderItem tandem && tandem.MultipleJumpProductID != default)
          continue;

        // A product not allowed at the new date and time under the holiday calendar is cleared,
        // and the form re-checks which products fit the location. AFF forms always keep their
        // product.
        if (!item.ValueInfoForm.ProductID.Value.IsNotRestrictedAndValid(item.DateAndTime, calendarID) && !(item is AffItemForm)) {
          item.ValueInfoForm.ProductID.Value = default;
          item.RevalidateLocationProduct();
        }
      }

      // Ending the reschedule resets the calendar state, moves the calendar to the new slot and
      // lifts the block on saving. ItemsToSchedule is left filled.
      State.ResetState();
      State.LocalDateTime = ReScheduleSelection;
      ReSchedulingActive = false;
    }

    /// <summary>
    /// Product IDs unknown to the catalog, invalid entries, and products other than jump and AFF
    /// products are dropped. The referral is attached only when referralFrom is set. For example,
    /// three IDs of which one is a simple product add two forms.
    /// </summary>
    public void AddItems(ContactInfo contact, AggregateID<BC.Location.Location> locationID, AggregateID<Product>[] productIDs, AggregateID<OrderItem> referralFrom) {
      var orderItems = productIDs.Select(id => Projection<ProductCatalogProjection>.Instance[id])
                                 .WhereNotNull()
                                 .Where(entry => entry.IsValid(out _))
                                 .Select(entry => GetCorrectOrderItem(entry, contact))
                                 .WhereNotNull()
                                 .Select(o => o with {ReferralSource = referralFrom != default ? new OwnOrderReferral(referralFrom) : null})
                                 .Select(o => GetCorrectOrderItemForm(new OrderItemEntry(OrderID, o, Time.Now), false, locationID));

      foreach (var orderItem in orderItems) OrderItems.Add(orderItem);
    }

    /// <summary>
    /// Turns a catalog entry into a default order item for that product with the given contact.
    /// Product kinds other than the two cases return null, which AddItems filters out.
    /// </summary>
    private OrderItem GetCorrectOrderItem(ProductEntry entry, ContactInfo contact) {
      switch (entry.Product) {
        case JumpProductInfo jumpProduct:
          return GetTandemOrderItem(jumpProduct);
        case AffJumpProduct:
          return GetAffOrderItem();
        default:
          return null;
      }

      BaseTandemOrderItem GetTandemOrderItem(JumpProductInfo jumpProduct) {
        var info = new TandemInfo(CameraPackageInfo.Default, Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeWithUnit, jumpProduct.TandemLevel);
        // A voucher is created when the product offers a Service voucher or lists no voucher types
        // at all; otherwise a ticket is created. For example, VoucherTypes of [Ticket] gives a
        // ticket and an empty list gives a voucher.
        if (jumpProduct.VoucherTypes.Contains(VoucherType.Service) || jumpProduct.VoucherTypes.Length == 0)
          return TandemVoucherOrderItem.Default(info) with {Contact = contact, ProductID = entry.ProductID};
        return TandemTicketOrderItem.Default(info) with {Contact = contact, ProductID = entry.ProductID};
      }

      AffJumpOrderItem GetAffOrderItem() => AffJumpOrderItem.Default() with {ProductID = entry.ProductID};
    }

    /// <summary>
    /// Adds amount new tandem tickets with default camera and altitude at the given slot and
    /// location. An amount of 0 or less adds nothing but still recomputes the service fee.
    /// </summary>
    public void AddTandemTickets(int amount, LocalDateTime localDateTime, AggregateID<BC.Location.Location> locationID) {
      var defaultAltitude = Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeWithUnit;
      for (var i = 0; i < amount; i++) {
        OrderItems.Add(new TandemItemForm(new OrderItemEntry(OrderID, TandemTicketOrderItem.Default(new TandemInfo(CameraPackageInfo.Default, defaultAltitude)), default),
          this, localDateTime, State, locationID, true));
      }

      SetTelmerioServiceFee();
    }
    
    /// <summary>
    /// Applies only to one configured customer. The fee quantity equals the number of new tandem
    /// forms not removed; for example, adding three tandems and removing one new one gives quantity
    /// 2.
    /// </summary>
    public void SetTelmerioServiceFee()
    {
      if (Application.Instance.Customer != Customers.Telmerio) return;
      ServiceFeePlaceHolder.Quantity.Value = OrderItems.Items.OfType<TandemItemFormBase>().Count(c => c.IsNewItem && !c.IsRemoved);
    }

    /// <summary>
    /// Adds amount default AFF jump forms at the given slot without touching the service fee.
    /// </summary>
    public void AddCourseTickets(int amount, LocalDateTime localDateTime) {
      for (var i = 0; i < amount; i++) OrderItems.Add(new AffItemForm(new OrderItemEntry(OrderID, AffJumpOrderItem.Default(), default), this, localDateTime, State));
    }

    #region PaymentsVouchers

      /// <summary>
      /// The filter delegate writes each typed query into searchQuery. redeemedCodes is a deferred
      /// query over State.RedemptionCommands, so it reflects codes queued for redemption at the
      /// time of each search.
      /// </summary>
      private VNode RenderRedeemVoucherWithCode() {
        var searchQuery = SearchQuery.Empty;
        var redeemedCodes =
          State.RedemptionCommands.OfType<RegisterPayment>().Select(sm => sm.Payment).OfType<ServiceVoucherPaymentInfo>().Select(svp => svp.VoucherCode);
        return Div(OrderStyles.RedeemVoucherInput,
                   DropdownSearchComponent<ServiceVoucherOrderItemEntry>.Use(Translation.RedeemVoucher,
                                                                             query => {
                                                                               searchQuery = query.StripWhitespace();
                                                                               // Vouchers qualify only when their order is not
                                                                               // canceled and they have no resulting ticket yet.
                                                                               // The query must match the voucher or the purchaser
                                                                               // contact, and the code must not be queued already.
                                                                               // Choosing a result redeems that voucher through
                                                                               // State.
                                                                               return Projection<OrderProjection>.Instance.Where(order => !order.IsCanceled)
                                                                                                 .SelectMany(order => order.OrderItems)
                                                                                                 .OfType<ServiceVoucherOrderItemEntry>().Where(voucher => {
                                                                                                   var service = voucher as ServiceVoucherOrderItemEntry;
                                                                                                   if (service.ResultingTicket == default) {
                                                                                                     if (searchQuery.Matches(service.OrderItem) || 
                                                                                                         searchQuery.Matches(service.OrderInfo?.Contact))
                                                                                                       if (redeemedCodes?.Any(code => code.Equals(service.OrderItem.GetCode())) != true)
                                                                                                         return true;
                                                                                                   }

                                                                                                   return false;
                                                                                                 });
                                                                             },
                                                                             RenderVoucherCard,
                                                                             voucher => State.RedeemSingleVoucher(voucher.OrderItem as IServiceVoucherOrderItem, true)));
      }

      /// <summary>
      /// Names fall back to the default contact and are trimmed, so a missing first or last name
      /// leaves no stray space. A dollar icon marks vouchers with an unpaid amount.
      /// </summary>
      private static VNode RenderVoucherCard(ServiceVoucherOrderItemEntry entry) {
        var anonContact = ContactInfo.Default(Application.Instance.DefaultLanguage);
        var purchaserName = (entry.OrderInfo?.Contact ?? anonContact) is var contact ? (contact.FirstName + " " + contact.LastName).Trim() : "";
        var redeemerName = (((entry.OrderItem as TandemVoucherOrderItem)?.Contact) ?? anonContact) is var redeemer ? (redeemer.FirstName + " " + redeemer.LastName).Trim() : "";
        var code = entry.OrderItem.GetCode();
        var expiry = (entry.OrderItem as TandemVoucherOrderItem)?.GetExpiry() ?? default;
        // Today plus the configured warning period. With a period of 30, an expiry 10 days away is
        // shown in red and one 40 days away is not.
        var daysUntilExpire = Time.Today.AddDays(Projection<ConfigProjection>.Instance.GeneralConfig.ExpirationWarningPeriod);
        return Div(OrderStyles.RedeemVoucherOrderEntry,
                   Row(Text(purchaserName), entry.UnpaidAmount <= 0 ? null : Icon("fas  fa-dollar-sign", Styles.RedText, Styles.FloatRight)),
                   Text(code),
                   Text(redeemerName),
                   expiry == default ? null : Text(Translation.Expiry + ": " + expiry, daysUntilExpire >= expiry && expiry != default ? Styles.RedText : null));
      }

    #endregion

    /// <summary>
    /// Compact card for the clipboard: contact overview plus the calendar date and time, which are
    /// blank when no slot is set. The card is marked while the form has unsaved changes.
    /// </summary>
    public VNode RenderClipboardItem() {
      var date = State.LocalDateTime != default ? State.LocalDateTime.Date.ToShortDateString() : null;
      var time = State.LocalDateTime != default ? State.LocalDateTime.Time.ToShortTimeString() : null;
      var changed = HasChanged ? OrderStyles.ClipboardChangedMarker : null;
      return Col(OrderStyles.ClipboardItem & changed, Contact.RenderShortOverview(), Text(date, OrderStyles.ClipboardDateTime), Text(time, OrderStyles.ClipboardDateTime & OrderStyles.ClipboardTime));
    }

    /// <summary>
    /// A form is hidden only when it is both deleted and new. Shadow-deleted saved items stay
    /// listed so they can be shown as pending removal.
    /// </summary>
    private IEnumerable<OrderItemForm> GetFittingOrderItems() {
      foreach (var orderItem in OrderItems.Items.Where(w => !w.IsDeleted.Value || !w.IsNewItem)) yield return orderItem;
      if (Application.Instance.Customer == Customers.Telmerio && ServiceFeePlaceHolder.Quantity.Value != 0) yield return ServiceFeePlaceHolder;
      
      // Payments with a non-zero additional cost add read-only rows for a tip and a fee. A row is
      // skipped when its gross amount is zero (see RenderPaymentItemForm).
      var payments = Projection<PaymentProjection>.Instance[OrderID].Where(w => w.AdditionalCost.GrossAmount != decimal.Zero);
      foreach (var payment in payments) {
        var tip = RenderPaymentItemForm(Translation.Tip, payment.PaymentInfo.Tip);
        if (tip is not null) yield return tip;
        var fee = RenderPaymentItemForm(Translation.Fee, payment.PaymentInfo.Fee);
        if (fee is not null) yield return fee;
      }
    }

    private static VNode RenderCloseButton(Action close) => IconButton(IconButtonType.Close, close, OrderStyles.DeleteButton);

    #region PrintAndDownloadSection

      private IMimeContent PrintCoverLetter() {
        return null;
      }

    #endregion

    /// <summary>
    /// Shows the submission time, plus the last edit time in brackets when set, or the new-order
    /// label for a new order.
    /// </summary>
    public VNode Render() {
      string date = Translation.NewOrder;
      if (Entry != null) {
        date = Entry.Submitted.ToString("g");
        if (Entry.Edited != default) date += $" ({Entry.Edited:g})";
      }

      var reference = Entry?.Order.ExternalReference;
      var referenceText = reference == null ? null : $"{Translation.Reference}: {reference}";
      var person = Projection<BC.Manifest.Person.PersonProjection>.Instance[PersonIdField.Value];
      

      // The select-all box is hidden for canceled orders and when no item is selectable. Rows are
      // numbered from 1 in the order GetFittingOrderItems yields them.
      return Col(OrderStyles.OrderForm,
                 HasTicketItems ? null : ContactSearchFlyout.RenderSelectOldCustomer(Contact, SetContact),
                 Row(OrderStyles.DateRow, Text(date, OrderStyles.OrderDateText), Application.Instance.Customer != Customers.Solbeno ? null : Button(Translation.PrintCoverLetter).WithContent(PrintCoverLetter), Text(referenceText, OrderStyles.OrderDateText),
                   RenderCloseButton(() => {
                     // Closing also leaves rescheduling mode by restoring the render state the
                     // calendar started in.
                     State.ResetOrderForm(false);
                     if (State.RenderState == RenderState.Rescheduling) State.RenderState = State.OriginalState;
                   })
                 ),
                 TagHelper.RenderTagSelection(OrderID, false),
                 RenderIconRow(),
                 State.PersonController.RenderOnlyModal().AndStyle(ACL.NUI.Styles.TextBase),
                 !HasTicketItems || !IsNewOrder ? null : Row(ACL.NUI.Styles.ItemsBaseline, RenderPersonSelection(),
                   !HasTicketItems || !IsNewOrder ? null : IconButton("fas fa-exchange-alt", () => { 
                     // The first click clears the contact and opens it for editing. It also gives
                     // a new order a fresh person ID so ApplyChanges registers a new person
                     // instead of reusing the chosen account. The next click only switches back.
                     if (CreateNewPerson) CreateNewPerson = false; else {
                       CreateNewPerson = true;
                       Contact.Reset();
                       Contact.ShowEdit = true;
                       if (IsNewOrder) PersonIdField.Value = AggregateID<BC.Person.Person>.Create();
                     }
                   })),
                 Contact.Render(IsCanceled, CreateNewPerson, !HasTicketItems ? default : PersonIdField.Value),
                 Row(ExpandableTextComponent.Use(Entry?.Order.Remarks, OrderStyles.Remark)),
                 Div(OrderStyles.OrderCardsWrapper,
                   !IsCanceled && !OrderItems.All(i => !i.IsSelected.HasValue)
                     ? Div(OrderStyles.CheckBoxWrapper, CheckBox(Translation.SelectAll, () => AllSelected, set => AllSelected = set)) : null,
                   Fragment(GetFittingOrderItems().Select((s, index) => Row(Text((index + 1).ToString(), OrderStyles.TicketNumber), s.Render()))),
                   RenderButtonsAndToggleContent())).WithKey(this);
    }

    /// <summary>
    /// Picking an account both stores its person ID and fills the order contact from that person.
    /// </summary>
    private VNode RenderPersonSelection() {
      return DropdownSearchComponent<BC.Manifest.Person.PersonProjection.PersonEntry>.Use(Translation.Account,
        query => Projection<BC.Manifest.Person.PersonProjection>.Instance.Search((SearchQuery)query),
        RenderHelper.RenderPersonSearchCard,
        entry => {
          PersonIdField.Value = entry.PersonID;
          SetContact(entry.GetWebshopContact());
        });
    }

    /// <summary>
    /// Comments come newest first. The expand toggle goes only on the first comment, only when
    /// there is more than one and hideIcon is false.
    /// </summary>
    internal IEnumerable<VNode> GetCommentAndSmsCollection(bool showDelete, bool hideIcon) {
      var comments = Projection<OrderProjection>.Instance.GetOrderedCommentsByID(OrderID)
                                                .OrderByDescending(o => o.DateTime);
      var isFirstOfMany = comments.Count() > 1;
      foreach (var comment in comments) {
        yield return RenderComment(comment, showDelete, RenderHiddenCommentsButtonIfNeeded(isFirstOfMany && !hideIcon));
        isFirstOfMany = false;
      }
    }
    /// <summary>
    /// Shows the newest comment and the older ones only while expanded.
    /// </summary>
    private VNode RenderLastComment() {
      var comments = GetCommentAndSmsCollection(false, false);
      return Div(comments.FirstOrDefault(), !ShowMoreOrderComments ? null : Fragment(comments.Skip(1)));
    }

    /// <summary>
    /// Icons only appear for comments sent to the customer: one for email and one for SMS.
    /// </summary>
    private static IEnumerable<VNode> CommentIconRender(Comment comment) {
      if (!comment.SendToCustomer) yield break;
      if (comment.SendAsEmail) yield return Icon("fas fa-at", null);
      if (comment.SendAsSms) yield return Icon("fas fa-sms", null);
    }

    /// <summary>
    /// Customer-visible and private comments get the two colours from the comment config. The
    /// delete button, when requested, confirms and sends a RemoveOrderComment for this order.
    /// </summary>
    private VNode RenderComment(Comment comment, bool showDelete, VNode dropdownIcon = null) {
      if (comment == null) return null;
      var config = Projection<ConfigProjection>.Instance.CommentConfig;
      var color = comment.SendToCustomer ? config.CustomerCommentColor : config.PrivateCommentColor;
      var fullyTransmitted = comment.SendAsEmail && comment.SendAsSms;
      return Row(ACL.NUI.Styles.ItemsCenter,
                 Row(OrderStyles.CommentContainer & BasicStyles.AlignItemsCenter,
                   Col(Text(comment.DateTime.Date.ToShortDateString(), OrderStyles.CommentText),
                     Text(comment.DateTime.Time.ToShortTimeString(), OrderStyles.CommentText)),
                   Col(CommentIconRender(comment)),
                   Text(comment.Message, OrderStyles.CommentText), dropdownIcon
                 ).WithCustomStyle($"background-color: {color};"),
                 !showDelete ? null : DeletionConfirmationComponent.Use(_ => new RemoveOrderComment(OrderID, comment.CommentID), Translation.Delete, null,
                   open => IconButton(IconButtonType.Close, open)));
    }

    /// <summary>
    /// The total line is paid amount over item total plus the gross of all payments' additional
    /// costs. For example, items worth 200 and a payment fee of 15 show paid / 215. The deposit
    /// line appears only when selected deposit amounts add up to more than zero.
    /// </summary>
    private VNode RenderButtonsAndToggleContent() {
      var order = Projection<OrderProjection>.Instance[Entry?.OrderID ?? default];
      var payedDeposits = Entry?.Payments.Select(p => p.AdditionalCost).Sum().GrossAmount ?? 0;
      var deposits = OrderItems.OfType<INeedDepositOrderItemForm>().Sum(d => d.DepositAmount.Value);
      return Div(OrderStyles.ButtonsAndMailContainer,
        deposits > 0 ? Row(OrderStyles.OrderTotalAmount,
          H4($"{Translation.Deposit}: {Entry?.PaidDepositAmount.ToCurrencyString()} / {deposits.ToCurrencyString()}")) : null,
        Row(OrderStyles.OrderTotalAmount,
          H3($"{Entry?.PaidAmount.ToCurrencyString()} / {(TotalAmount.GrossAmount + payedDeposits).ToCurrencyString()}")),
        Refund.Render(false),
        RenderLastComment(),
        RenderRedeemVoucherWithCode(),
        RenderButtons(),
        RenderReschedulingReasons(),
        Row(BasicStyles.FlexWrap & ACL.NUI.Styles.ItemsBaseline,
          order == null ? null : !IsCanceled ? DeletionConfirmationComponent.Use(
                                                 message => new BatchCommand(new RequestOrderCancellation(order.OrderID, message), Refund.GetCommand()),
                                                 Translation.DeleteOrder, Reset, null, Refund.Render(true))
                                               : Button(Translation.RestoreOrder, ButtonType.Reset,
                                                 () => new CommandAction(new RequestCanceledOrderRestoration(order.OrderID), null, Reset), true),
          IsCanceled ? RenderRefundOnly() : Fragment(SaveAndCancelButtons()),
          IsCanceled ? null : RenderReschedulingAndPrintButtons()));
    }

    /// <summary>
    /// Shown only when the refund form renders something, and enabled only when it produces a
    /// command.
    /// </summary>
    private VNode RenderRefundOnly() => Refund.Render(false) == null
      ? null : Button(BC.Tr.Refund, ButtonType.Primary, () => new CommandAction(Refund.GetCommand()), Refund.GetCommand() != null);

    /// <summary>
    /// Appears only when an already saved, scheduled item has a changed date or time, so a
    /// reschedule can be given a type and reason.
    /// </summary>
    private VNode RenderReschedulingReasons() {
      var schedulableItems = OrderItems.OfType<SchedulableOrderItemForm>()
                                       .Where(w => w.HasBeenScheduled && w.GetScheduledOrderItem(default, null, OrderID) != null);

      if (!schedulableItems.Any(i => !i.IsNewItem && (i.Date.HasChanged || i.Time.HasChanged))) return null;

      return Div(Row(BasicStyles.AlignItemsCenter,
                     Text(Translation.ReschedulingType, OrderStyles.SchedulingReasonText),
                     EnumPicker(SchedulingType, type => type.T(), new[] {default(BC.Location.SchedulingType), BC.Location.SchedulingType.Started, BC.Location.SchedulingType.Completion})),
                 SchedulingReason.Render(Translation.ReschedulingReason));
    }

    /// <summary>
    /// Only Ticket and Service voucher types are valid here. Any other type throws.
    /// </summary>
    private static BaseTandemOrderItem GetNewFittingTandemItem(VoucherType voucherType, OrderItemType orderItemType) {
      var defaultAltitude = Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeWithUnit;
      var info = new TandemInfo(CameraPackageInfo.Default, defaultAltitude);
      return voucherType switch {
        VoucherType.Ticket => TandemTicketOrderItem.Default(info),
        VoucherType.Service => TandemVoucherOrderItem.Default(info),
        _ => throw new ArgumentOutOfRangeException(nameof(voucherType), $"type {voucherType} is not handled")
      };
    }

    /// <summary>
    /// Unknown voucher types are logged and fall back to an AFF jump item instead of throwing.
    /// </summary>
    private static OrderItem GetNewFittingAffItem(VoucherType voucherType) {
      return voucherType switch {
        VoucherType.Ticket => AffJumpOrderItem.Default(),
        VoucherType.Service => AffVoucherOrderItem.Default(),
        _ => BC.Log.Error($"{voucherType} not handled", AffJumpOrderItem.Default())
      };
    }

    /// <summary>
    /// New orders pass an empty type list to the picker, and existing orders pass Event, SportJump
    /// and SpecialtyJump. For TwoForOne, the product picker appears only when the catalog has a
    /// multiple-jumps product and lists only enabled ones.
    /// </summary>
    private VNode RenderAddButton() {
      if (!IsEditable) return null;
      var selectedItemType = OrderItemButtonTypeForm.OrderItemButtonType.Value;
      var orderItemTypes = IsNewOrder ? System.Array.Empty<OrderItemType>() : new[] {OrderItemType.Event, OrderItemType.SportJump, OrderItemType.SpecialtyJump};
      return Row(BasicStyles.AlignItemsCenter & BasicStyles.H3C,
        RenderOrderButtonIfVoucherOrMultiple(),
        EnumPicker(OrderItemButtonTypeForm.OrderItemButtonType, type => type.T(), orderItemTypes, PopperComponent.Placement.TopStart),
        selectedItemType == OrderItemType.TwoForOne
          ? Projection<ProductCatalogProjection>.Instance.GetAllProducts().Any(p => p.Product is MultipleJumpsProductInfo)
              ? DropdownPickerComponent<ProductEntry>.Use(
                MultipleJumpsProductID.Value != default
                  ? (string)Projection<ProductCatalogProjection>.Instance[MultipleJumpsProductID.Value]?.Product.ProductInfo?.Title
                  : (string)Translation.SelectProduct,
                Projection<ProductCatalogProjection>.Instance.GetAllProducts().Where(p => !p.IsDisabled && p.Product is MultipleJumpsProductInfo),
                entry => Text((string)entry.Product.ProductInfo?.Title),
                entry => MultipleJumpsProductID.Value = entry.ProductID)
              : null
          : null);
    }

    /// <summary>
    /// Tandem and AFF get separate ticket and voucher buttons. TwoForOne waits for a chosen
    /// product. Event opens the event modal unless the order already has an event item, and any
    /// other type gets a plain Add.
    /// </summary>
    private VNode RenderOrderButtonIfVoucherOrMultiple() {
      var isTandemOrAff = OrderItemButtonTypeForm.OrderItemButtonType.Value is OrderItemType.Tandem or OrderItemType.Aff;
      return isTandemOrAff
        ? Fragment(
          Button(Translation.AddTicket, ButtonType.Primary, () => AddAndSetTitle(VoucherType.Ticket), true),
          Button(Translation.AddVoucher, ButtonType.Primary, () => AddAndSetTitle(VoucherType.Service), true))
        : OrderItemButtonTypeForm.OrderItemButtonType.Value == OrderItemType.TwoForOne
          ? Button(Translation.Add, ButtonType.Primary, () => AddAndSetTitle(VoucherType.None), MultipleJumpsProductID.Value != default)
          : OrderItemButtonTypeForm.OrderItemButtonType.Value == OrderItemType.Event
            ? EventForm.Render(OrderItems.Any(form => form is EventOrderItemForm))
            : Button(Translation.Add, ButtonType.Primary, () => AddAndSetTitle(VoucherType.None), true);
    }

    /// <summary>
    /// Items from the event modal become forms flagged as event bookings.
    /// </summary>
    private void AddRange(IEnumerable<OrderItem> items) {
      foreach (var orderItem in items) OrderItems.Add(GetCorrectOrderItemForm(new OrderItemEntry(OrderID, orderItem), true));
    }

    /// <summary>
    /// The ticket button adds no item: it switches the calendar back to its default view. When the
    /// start date is more than 6 days from today, or no selected tandem location has slots on it,
    /// the window moves to the earliest next open day searched up to 365 days ahead, spanning 7
    /// days. For example, a start date 10 days ahead is moved.
    /// </summary>
    private VNode RenderEvtaroAddButton() {
      return WrappingRow(
        Button(Translation.AddTicket, ButtonType.Primary,
          () => {
            State.RenderState = RenderState.Default;
            var locs = State.Locations.GetSelectedLocations()
                            .Select(s => Projection<LocationProjection>.Instance[s]).OfType<TandemLocationEntry>();
            if (Math.Abs(State.StartDate.Value.DayNumber - Time.Today.DayNumber) > 6 ||
                !locs.Any(a => a.GetSlotsByDate(State.StartDate.Value).Any())) {
              State.StartDate.Value = locs.Select(s => s.GetNextOpenDay(State.StartDate.Value, 365)).OrderBy(o => o)
                                          .FirstOrDefault();
              State.EndDate.Value = State.StartDate.Value.AddDays(6);
            }
          }),
        Button(Translation.AddVoucher, ButtonType.Primary,
          () => OrderItems.Add(new TandemItemForm(
                                 new OrderItemEntry(OrderID, TandemVoucherOrderItem.Default(new TandemInfo(CameraPackageInfo.Default,
                                                      Projection<ConfigProjection>.Instance.GeneralConfig.DefaultAltitudeWithUnit))),
                                 this, default, State, default, true))),
        Button(ACL.MUI.T.Add2(Translation.SimpleProduct), ButtonType.Primary, () => OrderItems.Add(new SimpleItemForm(new OrderItemEntry(OrderID, SimpleOrderItem.Default), this))),
        Button(Translation.SimpleCustomItem, ButtonType.Primary,
          () => OrderItems.Add(new SimpleCustomItemForm(new OrderItemEntry(OrderID, SimpleOrderItem.Default), this))));
    }

    /// <summary>
    /// Add buttons are hidden while rescheduling or while any item is selected, because the
    /// selection bar takes their place. One customer gets its own set of add buttons.
    /// </summary>
    private VNode RenderButtons() {
      return ReSchedulingActive || OrderItems.Items.Any(a => a.IsSelected.GetValueOrDefault()) ? null
        : Div(IsCanceled ? null : Application.Instance.Customer == Customers.AlvaTro ? RenderEvtaroAddButton() : RenderAddButton());
    }

    #region EnableDisable

      /// <summary>
      /// The disable variant needs the address not blocked and the enable variant needs it blocked,
      /// so at most one of the two renders.
      /// </summary>
      public VNode RenderEnableDisable() {
        return Div(RenderEnableDisableReview(true), RenderEnableDisableReview(false));
      }

      private VNode RenderEnableDisableReview(bool isDisableReview) {
        var emailAddress = Contact.GetNewContactInfo().EMail;
        var reviewTemplate = Projection<MessageTemplateProjection>.Instance[MessageKind.WebshopReviewEmail].FirstOrDefault();
        // Requires a saved, non-canceled order, a contact email and an active review-email
        // template.
        var renderCondition = !IsNewOrder && emailAddress != null && reviewTemplate != null && !reviewTemplate.Info.Email.Triggers.IsDisabled &&
                              (isDisableReview ? !Projection<EmailProjection>.Instance.IsBlockedEmailAddress(emailAddress) :
                               Projection<EmailProjection>.Instance.IsBlockedEmailAddress(emailAddress)) && Entry?.IsCanceled != true;
        if (!renderCondition) return null;

        InternationalString buttonText = isDisableReview ? Translation.DisableReviewMail : Translation.EnableReviewMail;
        // The block or unblock records every order with this address and the affected tandem
        // tickets.
        var (orderIDs, orderItemIDs) = GetAffectedOrderItems(emailAddress, isDisableReview);


        EmailBlockInfo CreateEmailBlockInfo(string reason) => new EmailBlockInfo(emailAddress, reason, orderIDs, orderItemIDs);


        ICommand GetCommand(string reason) => isDisableReview
                                                ? new BlockEmailAddress(AggregateID<Email>.Create(), CreateEmailBlockInfo(reason))
                                                : new UnblockEmailAddress(AggregateID<Email>.Create(), CreateEmailBlockInfo(reason));

        return DeletionConfirmationComponent.Use(GetCommand, buttonText, null).WithStyle(OrderStyles.EmailRow);
      }

      /// <summary>
      /// Orders match on contact email ignoring case. Tandem tickets without an appointment in the
      /// location projection are left out. Disabling lists every ticket with an appointment, while
      /// enabling lists only tickets whose appointment is still in the future.
      /// </summary>
      private (AggregateID<Order>[] Orders, AggregateID<OrderItem>[] OrderItems) GetAffectedOrderItems(string emailAddress, bool isDisableReview) {
        var orders = Projection<OrderProjection>.Instance.Where(entry => string.Equals(entry.Order.Contact?.EMail, emailAddress, StringComparison.OrdinalIgnoreCase));
        var orderIDs = orders.Select(entry => entry.OrderID).ToArray();
        var orderItemIDs = orders.SelectMany(entry => entry.OrderItems)
                                 .Where(entry => entry.OrderItem is TandemTicketOrderItem)
                                 .Select(entry => entry.OrderItem.OrderItemID)
                                 .Where(id => {
                                   var locationStarted = Projection<LocationProjection>.Instance[id]?.Info.Appointment ?? default;
                                   if (locationStarted == default) return false;
                                   return isDisableReview || locationStarted > Time.NowLocal;
                                 }).ToArray();

        return (orderIDs, orderItemIDs);
      }

    #endregion


    /// <summary>
    /// Both command sets are built on every render, which runs ApplyForm and
    /// State.CompleteRedemption inside ApplyChanges; the buttons only dispatch the prepared
    /// commands.
    /// </summary>
    private IEnumerable<VNode> SaveAndCancelButtons() {
      var (save, onSave) = ApplyChanges();
      var (saveAndSend, onSaveAndSend) = ApplyChangesAndSendLink();
      // A new order can be saved once it has items and no errors. An existing order also needs
      // changes or a pending command, and no tunnel item for a pro flyer without an account.
      var enableSaveButton = IsNewOrder && !HasErrors && OrderItems.Count != 0 && Contact != null;
      var enableSaveButtonEdit = !IsNewOrder && (HasChanged || save != null) && !HasErrors &&
                                 !OrderItems.Items.OfType<TunnelItemForm>().Any(a => a.HasNoAccountButIsProFlyer);
      var enableCancelButtonEdit = !IsNewOrder && (HasChanged || save != null);
      var showSaveButtons = enableSaveButton || enableSaveButtonEdit || enableCancelButtonEdit;
      var canSave = (enableSaveButton || enableSaveButtonEdit) && !ReSchedulingActive;
      // A payment link needs a positive total.
      var canSaveAndSendLink = (enableSaveButton || enableSaveButtonEdit) && !ReSchedulingActive && TotalAmount.GrossAmount > 0;
      if (showSaveButtons) {
        // When any saved item is marked for deletion, both save buttons ask for confirmation
        // first.
        if (OrderItems.Any(form => form.IsDeleted.Value && !form.IsNewItem)) {
          yield return DeletionConfirmationComponent.Use(_ => save, Translation.DeleteOrderItemsConfirmation, onSave,
                                                         open => Button(Translation.Save, ButtonType.Primary, open, canSave));
          yield return DeletionConfirmationComponent.Use(_ => saveAndSend, Translation.DeleteOrderItemsConfirmation, onSaveAndSend,
                                                         open => Button(Translation.SendLinkAndSave, ButtonType.Primary, open, canSaveAndSendLink));
        } else {
          yield return Button(Translation.Save, ButtonType.Primary, () => new CommandAction(save, null, onSave), canSave);
          yield return Button(Translation.SendLinkAndSave, ButtonType.Primary, () => new CommandAction(saveAndSend, null, onSaveAndSend),
                                                                                     canSaveAndSendLink);
        }
        yield return Button(ACL.MUI.T.Cancel, ButtonType.Success, Cancel, enableCancelButtonEdit);
      } else {
        // Without pending changes, only sending a link is offered, for saved orders with an unpaid
        // amount.
        yield return Button(Translation.SendLink, ButtonType.Primary, () => new CommandAction(saveAndSend, null, onSaveAndSend),
                                                 !ReSchedulingActive && Entry?.UnpaidAmount != 0 && !IsNewOrder);
      }
    }

    /// <summary>
    /// Flips each flag. Callers pass either only unmarked or only marked items, so a flip acts as
    /// mark or unmark.
    /// </summary>
    private static void SetDepositBool(IEnumerable<INeedDepositOrderItemForm> depositItems) {
      foreach (var d in depositItems) d.INeedDeposit.Value = !d.INeedDeposit.Value;
    }

    /// <summary>
    /// Items that cannot be transferred keep their target.
    /// </summary>
    private static void SetTransferLocation(IEnumerable<OrderItemForm> items, AggregateID<TransferSystem> transferTo) {
      foreach (var item in items) {
        if (item.IsTransferable()) item.TransferTo.Value = transferTo;
      }
    }

    /// <summary>
    /// selectedOrderItems is a deferred query, so the transfer and deposit actions read the
    /// selection at click time.
    /// </summary>
    private VNode RenderReschedulingAndPrintButtons() {
      var selectedOrderItems = OrderItems.Items.Where(s => s.IsSelected.GetValueOrDefault());

      var hasSchedulables = selectedOrderItems.Any(s => s.Entry is ISchedulableOrderItem or AffVoucherOrderItem);
      var hasDates = hasSchedulables && selectedOrderItems.OfType<SchedulableOrderItemForm>().Any(schedulable => schedulable.Date.Value != default);

      var hasVouchers = selectedOrderItems.Any(v => v.Entry is TandemVoucherOrderItem or AffVoucherOrderItem);
      var hasTickets = selectedOrderItems.Any(v => v.Entry is TandemTicketOrderItem or AffJumpOrderItem);
      var vouchers = selectedOrderItems.Select(so => so.GetNewOrderItem()).OfType<IServiceVoucherOrderItem>();
      // Every selected voucher must already be saved as a voucher entry with no resulting ticket.
      // A voucher added in this session is not in the projection, which makes the check false.
      var vouchersSelectable = vouchers.All(v => Projection<OrderProjection>.Instance[(v as OrderItem)?.OrderItemID ?? default] is ServiceVoucherOrderItemEntry voucherEntry
                                                 && voucherEntry.ResultingTicket == default);
      var depositAvailable = Projection<ProductCatalogProjection>.Instance.GetAllProducts().Select(e => e.Product).OfType<IDepositProduct>()
                                                                 .Any(d => d.DepositAmount > decimal.Zero);
      var depositItems = selectedOrderItems.OfType<INeedDepositOrderItemForm>();
      var potentialDepositItemsSelected = depositItems.Where(d => !d.INeedDeposit.Value && d.SelectableForDeposit);
      var depositItemsSelected = depositItems.Where(d => d.INeedDeposit.Value);

      var hasNonTransferableItems = selectedOrderItems.Any(i => !i.IsTransferable());

      // Nothing selected and not rescheduling gives no bar. While rescheduling, only the cancel
      // button is offered.
      if (!selectedOrderItems.Any() && !ReSchedulingActive) return null;
      if (ReSchedulingActive)
        return Button(Translation.CancelRescheduling, ButtonType.Cancel, CancelRescheduling);

      // The transfer picker is shown only when every selected item is transferable. The deposit
      // buttons need a catalog product with a positive deposit amount.
      return Fragment(
        Row(
          Button(ACL.MUI.T.Remove, ButtonType.Cancel, () => RemoveItems()),
          hasNonTransferableItems
            ? null
            : DropdownPickerComponent<TransferSystemEntry>.Use("_Transfer To", Projection<TransferSystemProjection>.Instance,
                                                               e => Text(e.Info.Name),
                                                               e => SetTransferLocation(selectedOrderItems, e.TransferSystemID)),
          !hasDates
            ? null
            : Button(Translation.Unschedule, ButtonType.Primary, Unschedule),
          !depositAvailable || !depositItems.Any()
            ? null : Fragment(
              !potentialDepositItemsSelected.Any() ? null : Button(InternationalString.T("Mark as deposit", "Als Deposit markieren"), ButtonType.Primary,
                                                                   () => SetDepositBool(potentialDepositItemsSelected)),
              !depositItemsSelected.Any() ? null : Button(InternationalString.T("Remove deposit", "Deposit entfernen"), ButtonType.Primary,
                                                          () => SetDepositBool(depositItemsSelected))
            )
        ),
        !hasSchedulables
          ? null
          : HasSchedulingErrors(out var errorMessage)
            ? Text(errorMessage, Styles.RedText & ACL.NUI.Styles.PX2)
            : Row(BasicStyles.AlignItemsBaseline,
                State.Locations.EnabledLocations.Count() <= 1
                  ? null
                  : CheckBox(Translation.KeepPricesWhenRescheduling, () => KeepPrices.Value, state => KeepPrices.Value = state),
                hasTickets && !hasVouchers
                  ? Button(Translation.Reschedule, ButtonType.Success, RescheduleItems)
                  : null,
                !hasVouchers || hasTickets || !vouchersSelectable
                  ? null
                  : Row(BasicStyles.AlignItemsCenter,
                      UseOrderContactForVoucherRedemption.Render(Translation.UseOrderContact),
                      Button(Translation.RedeemVoucher, ButtonType.Success,
                             () => State.StartVoucherRedemption(vouchers, Contact.GetContact(), UseOrderContactForVoucherRedemption.Value))))
        );
    }

    /// <summary>
    /// Exactly one kind of schedulable item must be selected: tandem, AFF or event block ticket.
    /// For example, one tandem plus one AFF gives the mixed-type message, and a selection of only
    /// simple items gives the nothing-schedulable message.
    /// </summary>
    private bool HasSchedulingErrors([NotNullWhen(true)] out string errorMessage) {
      errorMessage = null;
      var selected = OrderItems.Where(f => f.IsSelected.GetValueOrDefault());
      var hasTandems = selected.Any(o => o is TandemItemForm);
      var hasAffs = selected.Any(o => o is AffItemForm);
      var hasTransferStations = selected.Any(o => o is BlockTicketOrderItemForm {IsEventBooking: true});
      if (!hasTandems && !hasAffs && !hasTransferStations)
        errorMessage = InternationalString.T("No item selected that could be scheduled", "Kein Bestellposten ausgewählt der einen Termin haben kann.");
      if (hasTandems && hasAffs || hasTandems && hasTransferStations || hasAffs && hasTransferStations)
        errorMessage = InternationalString.T("More than 1 type of order item selected.", "Mehr als 1 Typ von Bestellposten ausgewählt");
      return errorMessage is not null;
    }

    /// <summary>
    /// Only selected schedulable forms are unscheduled; the others keep their dates.
    /// </summary>
    private void Unschedule() {
      foreach (var form in OrderItems.OfType<SchedulableOrderItemForm>().Where(form => form.IsSelected.GetValueOrDefault())) form.Unschedule();
    }

    /// <summary>
    /// Lets item forms know whether they are part of the running reschedule.
    /// </summary>
    public bool ItemIsBeingRescheduled(AggregateID<OrderItem> orderItemID) => ItemsToSchedule.Any(s => s.Entry.OrderItemID == orderItemID);

    /// <summary>
    /// Clears the stored slot before emptying the snapshot, then resets the calendar state.
    /// </summary>
    private void CancelRescheduling() {
      SetRescheduleValues(default, default);
      ItemsToSchedule.Clear();
      State.ResetState();
      ReSchedulingActive = false;
    }

    /// <summary>
    /// The calendar switches to rescheduling only when the selection has a single schedule type.
    /// Otherwise nothing but the sidebar and day are cleared.
    /// </summary>
    public void RescheduleItems() {
      Sidebar = null;
      ItemsToSchedule.Clear();
      State.CurrentDay = default;
      if (TryGetType(out var type)) {
        State.Type = type;
        ItemsToSchedule.AddRange(OrderItems.Items.Where(s => s.IsSelected.GetValueOrDefault()));
        State.RenderState = RenderState.Rescheduling;
        ReSchedulingActive = true;
      }
    }

    /// <summary>
    /// -1 serves as the no-type result. The first rule whose All holds wins, so an empty selection
    /// yields Tandem because All is true on an empty sequence.
    /// </summary>
    private bool TryGetType(out ScheduleType type) {
      type = (ScheduleType)(-1);
      var selected = OrderItems.Items.Where(s => s.IsSelected.GetValueOrDefault());
      if (selected.All(i => i is TandemItemForm)) type = ScheduleType.Tandem;
      else if (selected.All(i => i is BlockTicketOrderItemForm {IsEventBooking: true})) type = ScheduleType.Event;
      else if (selected.All(i => i is AffItemForm)) type = ScheduleType.Aff;

      return type != (ScheduleType)(-1);
    }

    /// <summary>
    /// The selection is copied to an array first because unselected new items are removed from the
    /// list during the loop. Saved items are only shadow-deleted, so saving later issues their
    /// removal.
    /// </summary>
    private void RemoveItems() {
      var selectedItems = OrderItems.Items.Where(s => s.IsSelected.GetValueOrDefault()).ToArray();
      foreach (var item in selectedItems) {
        if (item.IsNewItem)
          OrderItems.Remove(item);
        else
          item.ShadowDelete();
      }

      SetTelmerioServiceFee();
      foreach (var orderItem in OrderItems) orderItem.IsSelected = false;
    }

    /// <summary>
    /// Reset is skipped for new orders, so their items stay in place.
    /// </summary>
    private void Cancel() {
      SetRescheduleValues(default, default);
      if (!IsNewOrder) Reset();
      CommentForm.ShowComment = false;
    }

    /// <summary>
    /// The link points at the first item of State.CurrentOrderForm. A zero link lifetime in the
    /// config becomes 12 hours, and no link is made when the total is not positive.
    /// </summary>
    private (ICommand command, Action OnSuccess) ApplyChangesAndSendLink() {
      var currentOrderForm = State.CurrentOrderForm;
      var orderItemID = currentOrderForm?.OrderItems.FirstOrDefault()?.GetNewOrderItem().OrderItemID ?? default;
      var paymentLinkTTL = Projection<ConfigProjection>.Instance.SelfSchedulingConfig.PaymentLinkTTL;
      if (paymentLinkTTL == TimeSpan.Zero) paymentLinkTTL += TimeSpan.FromHours(12);
      ICommand command = null;
      if (TotalAmount.GrossAmount > 0)
        command = new GenerateLink(AggregateID<SelfBooking>.Create(),
                                   new SelfBookingInfo(orderItemID, Time.Now + paymentLinkTTL, Projection<ConfigProjection>.Instance.GeneralConfig.BaseURL,
                                                       LinkType.Payment), Projection<SelfBookingProjection>.Instance);
      return ApplyChanges(BC.Billing.Order.OrderType.Payment, command);
    }

    /// <summary>
    /// ApplyForm runs first so every GetNewOrderItem and GetScheduledOrderItem below reads the
    /// edited values. A running voucher redemption overrides the order type with Voucher.
    /// </summary>
    private (ICommand command, Action OnSuccess) ApplyChanges(BC.Billing.Order.OrderType orderType = BC.Billing.Order.OrderType.Normal, ICommand sendLinkCommand = null) {
      Action additionalOnSuccess = null;
      ApplyForm();
      if (State.IsVoucherRedemption) orderType = BC.Billing.Order.OrderType.Voucher;
      var payedDeposits = Entry?.Payments.Select(p => p.AdditionalCost).Sum().GrossAmount ?? 0;
      // Add command for new orders
      var commands = new List<ICommand>();
      var voucherRedemptionDeposit = 10;
      // The order info carries the current contact and the account from PersonIdField. Reference
      // and remarks are copied from the saved order.
      var orderInfo = new BC.Billing.Order.OrderInfo(Contact.GetContact(), RegisteredPersonExtraOrderInfo.FromPersonID(PersonIdField.Value)) {
        ExternalReference = Entry?.Order.ExternalReference,
        Remarks = Entry?.Order.Remarks,
        PointOfSale = PointOfSale.Backend,
        OrderType = orderType
      };

      // Scheduled items are grouped into one ScheduleOrderItems command per location. Each course
      // item gets its own ScheduleCourseOrderItem with a freshly created course ID.
      var scheduledOrderItems = OrderItems.OfType<SchedulableOrderItemForm>().Where(w => !w.IsDeleted.Value)
                                          .Select(s => s.GetScheduledOrderItem(SchedulingType.Value, SchedulingReason.Value, OrderID))
                                          .Where(w => w is not null).ToArray();
      var locationGroups = scheduledOrderItems.OfType<ScheduledOrderItem>().GroupBy(g => g.LocationID)
                                              .Select(locationGroup => new ScheduleOrderItems(locationGroup.Key, locationGroup.ToArray()));
      var coursePlanningGroups = scheduledOrderItems.OfType<ScheduledCourseItem>()
                                                    .Select(sci => new ScheduleCourseOrderItem(AggregateID<Course>.Create(), sci));

      // A new order with ticket items whose person is unknown first registers that person from the
      // contact, so the person exists before the order refers to it.
      if (IsNewOrder && HasTicketItems) {
        var person = Projection<BC.Manifest.Person.PersonProjection>.Instance[PersonIdField.Value];
        if (person is null) {
          var contact = Contact.GetNewContactInfo();
          commands.Add(new RegisterPersonFromContact(PersonIdField.Value, contact));
        }
      }

      // A new order submits every non-deleted item at once, plus the service-fee item when its
      // quantity is non-zero.
      if (IsNewOrder) {
        var orderItems = OrderItems.Where(w => !w.IsDeleted.Value).Select(s => s.GetNewOrderItem()).ToArray();
        if (Application.Instance.Customer == Customers.Telmerio && ServiceFeePlaceHolder.Quantity.Value != 0)
          orderItems = orderItems.Append(ServiceFeePlaceHolder.GetNewOrderItem()).ToArray();
        commands.Add(new SubmitOrder(OrderID, orderInfo, orderItems, voucherRedemptionDeposit, Projection<VoucherCodeProvider>.Instance));
      }
      else if (HasChanged && !IsNewOrder) {
        // For saved orders, only a changed contact produces a command here. Item changes come from
        // the per-item commands below.
        if (Contact.HasChanged) commands.Add(new ChangeOrderInfo(OrderID, Entry.Order with {Contact = Contact.GetContact()}));
      }

      // Append commands on added and removed items
      commands.AddRange(locationGroups);
      // Schedule commands come after the submit, so they refer to an order that exists.
      commands.AddRange(coursePlanningGroups);
      if (State.IsVoucherRedemption) {
        // A completed redemption adds its command and an extra success action, which runs after
        // the form reset.
        var redemptionResults = State.CompleteRedemption();
        if (redemptionResults is (var redemptions, var onSuccess)) {
          commands.Add(redemptions);
          additionalOnSuccess = onSuccess;
        }
      }

      // Each form may add its own add, remove or change command, tandems may add an
      // allowed-locations command, and any form may add a transfer command.
      foreach (var orderItem in OrderItems) {
        if (orderItem.GetAddRemoveChangeCommand(OrderID) is { } command1) commands.Add(command1);
        if (orderItem is TandemItemFormBase tandemItem)
          if (tandemItem.GetAllowedLocationsCommand() is { } command2)
            commands.Add(command2);
        if (orderItem.GetTransferCommand(OrderID) is { } command3) commands.Add(command3);
      }

      var refund = Refund.GetCommand();
      if (refund is not null) commands.Add(refund);

      // An invoice is requested only for new orders or orders that already have one, and only when
      // there are other commands. The link command follows the invoice request in the batch, and
      // it is dropped entirely when neither condition holds.
      if (IsNewOrder || Projection<InvoiceProjection>.Instance[OrderID]?.LatestEntry is not null) {
        // Ask for a new invoice before potential sending of a self-order link
        if (commands.Any()) commands.Add(new RequestInvoice(OrderID));
        if (sendLinkCommand is not null) commands.Add(sendLinkCommand);
      }

      // On success the calendar's order form is reset and then any redemption follow-up runs.
      void OnSuccess() {
        State.ResetOrderForm(true);
        additionalOnSuccess?.Invoke();
      }

      // With nothing to do, the command is null but the success action is still returned.
      return !commands.Any() ? (null, OnSuccess) : (new BatchCommand(true, commands.ToArray()), OnSuccess);
    }

    /// <summary>
    /// Reloads items and contact from the saved order, ends any reschedule and clears the
    /// selection. Afterwards the form counts as an existing order.
    /// </summary>
    protected override void OnReset() {
      var entry = Projection<OrderProjection>.Instance[OrderID];
      OrderItems.Reset();
      Contact.Reset();
      IsNewOrder = false;
      ItemsToSchedule.Clear();
      ReSchedulingActive = false;
      State.ResetState();
      OrderItemButtonTypeForm.Reset();
      AllSelected = false;
    }

    /// <summary>
    /// The form type follows the runtime type of the order item. A simple item without a product
    /// becomes a custom item, and any unmatched type falls back to a manifest form without
    /// product-based price. Only block-ticket forms use isEventBooking, and only tandem forms use
    /// locationID.
    /// </summary>
    public OrderItemForm GetCorrectOrderItemForm(OrderItemEntry item, bool isEventBooking,
      AggregateID<BC.Location.Location> locationID = default) => item.OrderItem switch {
      ServiceFeeItem => new ServiceFeeItemForm(item, this, null),
      BaseTandemOrderItem => new TandemItemForm(item, this, State.LocalDateTime, State, locationID, false),
      AffJumpOrderItem => new AffItemForm(item, this, State.LocalDateTime, State, false),
      AffVoucherOrderItem => new AffItemForm(item, this, State.LocalDateTime, State, false),
      TunnelOrderItem => new TunnelItemForm(item, this, State.LocalDateTime, () => Contact?.GetNewContactInfo()?.EMail, State),
      SimpleOrderItem{ ProductID: var productId } => productId == default ? new SimpleCustomItemForm(item, this) : new SimpleItemForm(item, this),
      SimpleCodeOrderItem => new SimpleCodeItemForm(item, this),
      MoneyVoucherOrderItem => new MoneyVoucherForm(item, this),
      ShippingOrderItem => new ShippingItemForm(item, this),
      SpecialEventOrderItem { SpecialEventID: var specialEventID } => new EventOrderItemForm(item, this, specialEventID),
      SportJumpOrderItem => new BlockTicketOrderItemForm(item, this, isEventBooking),
      SpecialJumpOrderItem => new BlockTicketOrderItemForm(item, this, isEventBooking),
      _ => new ManifestItemForm(item, this, isProductBasedPrice: false) };

    /// <summary>
    /// Returns null while the order has no invoice. The icon is orange when the order needs
    /// shipping and none of its invoices is printed yet, and green otherwise. Clicking prints the
    /// latest invoice, and the attached content offers it as a PDF.
    /// </summary>
    public static VNode RenderPrintLastInvoice(OrderEntry entry, AggregateID<Order> orderID) {
      var invoiceEntries = Projection<InvoiceProjection>.Instance[orderID];
      if (invoiceEntries is null || !invoiceEntries.Invoices.Any()) return null;
      var invoiceEntry = invoiceEntries.LatestEntry;
      var style = entry?.NeedsShipping == true && Projection<InvoiceProjection>.Instance[entry?.OrderID ?? default]?.Invoices.Any(a => a.IsPrinted) == false
                    ? OrderStyles.IconButtonColorOrange
                    : OrderStyles.IconButtonColorGreen;
      return IconButton("fas fa-print", () => new CommandAction(new PrintInvoice(invoiceEntry.InvoiceID)), style)
        .WithContent(() => SaveAsPDF(invoiceEntry, entry?.OrderItems.Select(s => s.OrderItem).ToArray() ?? []));
    }

    /// <summary>
    /// Returns null when no PDF bytes can be produced. The file is named after the invoice ID.
    /// </summary>
    public static IMimeContent SaveAsPDF(InvoiceProjection.InvoiceEntry entry, OrderItem[] orderItems) {
      var pdfBytes = InvoiceSaver.GetPdfBytes(entry);
      if (pdfBytes == null) return null;

      return Tools.GetMimeContent($"{entry.InvoiceID.ID}.pdf", pdfBytes);
    }

    /// <summary>
    /// Zero gross amounts give no row, so GetFittingOrderItems skips them.
    /// </summary>
    private OrderItemForm RenderPaymentItemForm(InternationalString title, PriceInfo priceInfo) {
      return priceInfo.GrossAmount == decimal.Zero ? null
               : new PaymentItemForm(this, title.ToLocalizableString(), priceInfo);
    }


    #region Fragments

      /// <summary>
      /// The chevron points down while older comments are expanded.
      /// </summary>
      private VNode RenderHiddenCommentsButtonIfNeeded(bool showIcon) {
        var toggle = !ShowMoreOrderComments ? "fas fa-chevron-left" : "fas fa-chevron-down";
        return !showIcon ? null : IconButton(toggle, () => ShowMoreOrderComments = !ShowMoreOrderComments, Styles.FloatRight);
      }

      /// <summary>
      /// Only non-deleted schedulable forms other than AFF decide the default location and time for
      /// the new item.
      /// </summary>
      private void AddAndSetTitle(VoucherType type) {
        var affectedOrderItemForms = OrderItems
                                                 .Where(w => !w.IsDeleted.Value)
                                                 .OfType<SchedulableOrderItemForm>()
                                                 .Where(w => w is not AffItemForm)
                                                 .ToArray();

        var locationsForForm = affectedOrderItemForms
                                         .Select(form => Projection<LocationProjection>.Instance.GetMostRecentLocation(form.Entry.OrderItemID));

        var firstID = locationsForForm.FirstOrDefault(id => id != default);

        // When several locations are selected: if all those forms share the first known location,
        // that location is used. Otherwise the time is cleared unless the calendar is scheduling
        // AFF. For example, one tandem at A and one at B gives no preset time.
        var defaultLocation = State.Locations.SingleLocationIDOrDefault;
        var localDateTime = State.LocalDateTime;
        if (State.Locations.MultipleLocationsSelected && affectedOrderItemForms.Any()) {
          if (affectedOrderItemForms.All(a => a.LocationID.Value == firstID))
            defaultLocation = firstID;
          else if (State.Type != ScheduleType.Aff)
            localDateTime = default; }

        // AFF forms always take the calendar time, not the adjusted one. Event and TwoForOne
        // create nothing here.
        OrderItemForm newOrderItemForm = OrderItemButtonTypeForm.OrderItemButtonType.Value switch {
          OrderItemType.Tandem => new TandemItemForm(new OrderItemEntry(OrderID, GetNewFittingTandemItem(type, OrderItemButtonTypeForm.OrderItemButtonType.Value)),
                                        this, localDateTime, State, defaultLocation, true),
          OrderItemType.Tunnel => new TunnelItemForm(new OrderItemEntry(OrderID, TunnelOrderItem.Default()), this, localDateTime, () => Contact?.GetNewContactInfo()?.EMail, State),
          OrderItemType.Aff => new AffItemForm(new OrderItemEntry(OrderID, GetNewFittingAffItem(type)), this, State.LocalDateTime, State),
          OrderItemType.MoneyVoucher => new MoneyVoucherForm(new OrderItemEntry(OrderID, MoneyVoucherOrderItem.Default), this),
          OrderItemType.SimpleProduct => new SimpleItemForm(new OrderItemEntry(OrderID, SimpleOrderItem.Default), this),
          OrderItemType.SimpleCustomItem => new SimpleCustomItemForm(new OrderItemEntry(OrderID, SimpleOrderItem.Default), this),
          OrderItemType.SimpleCodeProduct => new SimpleCodeItemForm(new OrderItemEntry(OrderID, SimpleCodeOrderItem.Default), this),
          OrderItemType.ShippingItem => new ShippingItemForm(new OrderItemEntry(OrderID, ShippingOrderItem.Default), this),
          OrderItemType.SportJump or OrderItemType.SpecialtyJump =>
                                    new BlockTicketOrderItemForm(
                                      new OrderItemEntry(OrderID, SportJumpOrderItem.Default), this, false), 
          _ => null
        };

        if (newOrderItemForm is not null) OrderItems.Add(newOrderItemForm);
        
        // Each sub-product of the chosen multiple-jumps product is added Quantity times. For
        // example, sub-products with quantities 2 and 1 add three tandem forms.
        if (OrderItemButtonTypeForm.OrderItemButtonType.Value == OrderItemType.TwoForOne) {
          var entry = Projection<ProductCatalogProjection>.Instance[MultipleJumpsProductID.Value];
          if (entry?.Product is MultipleJumpsProductInfo multipleJumpsProduct) {
            foreach (var subProduct in multipleJumpsProduct.SubProducts) {
              for (var i = 1; i <= subProduct.Quantity; i++)
                OrderItems.Add(new TandemItemForm(new OrderItemEntry(OrderID, MultipleJumpsHelper.GetNewSubProductOrderItem(subProduct, MultipleJumpsProductID.Value, multipleJumpsProduct)), this, localDateTime, State, defaultLocation, false));
            }
          }
        }

        // Runs last so the fee counts any tandems added above.
        SetTelmerioServiceFee();
      }

    #endregion

    /// <summary>
    /// The frontend is created when the modal opens and discarded once its items are applied.
    /// </summary>
    private class EventModalForm(Action<IEnumerable<OrderItem>> apply, Func<AggregateID<BC.Person.Person>> getPersonID) : Form(false) {
      private SysaviaSpecialEventFrontend Frontend;

      public EditField<AggregateID<SpecialEvent>> EventID { get; } = new EditField<AggregateID<SpecialEvent>>(() => default);

      /// <summary>
      /// hideAddButton is true when the order already has an event item. The Add button shows only
      /// after an event is picked.
      /// </summary>
      public VNode Render(bool hideAddButton) {
        return hideAddButton ? null : Row(
          DropdownPickerComponent<SpecialEventEntry>.Use(
            EventID.Value != default
              ? (string)Projection<SpecialEventProjection>.Instance[EventID.Value]?.Info.Title
              : (string)Translation.SelectProduct,
            Projection<SpecialEventProjection>.Instance.Where(p => !p.IsDisabled),
            entry => Text((string)entry.Info.Title),
            entry => EventID.Value = entry.SpecialEventID,
            PopperComponent.Placement.TopStart),
          EventID.Value == default ? null : ModalComponent.Use(
            open => Button(Translation.Add, ButtonType.Primary, () => {
              open();
              Frontend = new SysaviaSpecialEventFrontend(EventID.Value, getPersonID);
            }),
            Translation.Add,
            () => Frontend?.RenderBackend(),
            new Func<Action, VNode>[] {ModalComponent.Cancel, ApplyButton}));
      }

      /// <summary>
      /// Apply is enabled only while a frontend exists and its product forms have no errors. It
      /// passes the resulting items to AddRange, then drops the frontend and closes the modal.
      /// </summary>
      private VNode ApplyButton(Action close) {
        return Button(Translation.Apply, ButtonType.Primary, () => {
          apply(Frontend?.GetResultingItems() ?? Enumerable.Empty<OrderItem>());
          Frontend = null;
          close();
        }, Frontend != null && !Frontend.ProductFormsErroneous);
      }
    }
  }
}
