/*
 * Holds the working state of a backend booking screen: the shown week, month and day, the open
 * order form, a history of earlier forms and the commands of a voucher redemption in progress. The
 * constructor seeds the date fields from today and wires the StartDate and EndDate change events,
 * so that moving the range clears the chosen day and tandem slot. SetOrderForm and ResetOrderForm
 * push the open form into OrderHistory before replacing or dropping it. StartVoucherRedemption
 * opens a fresh form in rescheduling mode and calls RedeemSingleVoucher for each voucher. Each
 * call adds a new order item form and a RegisterPayment command tied to that item, and
 * CompleteRedemption later batches those commands.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI.Form;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.Course;
using MainApp.Manifest.Controller.Backend.PersonView;
using static BC.Webshop.TandemBookingView;
using BC.Location;
using BC.Products;
using BC.OrderItems;
using BC.Person;
using BC.SpecialEvent;
using ACL.MUI;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.Webshop.Helpers;
using BC.Billing.Order;
using System.Diagnostics.CodeAnalysis;


namespace MainApp.Webshop.Controller.Backend.Orchestrator
{
    public class OrchestratorState
    {
        private DateOnly _CurrentDay;

        public ScheduleType Type { get; set; }

        public UITimeSlot? CurrentTandemTimeSlot { get; set; }

        /// <summary>
        /// Init-only; ResetState copies it back into RenderState.
        /// </summary>
        public RenderState OriginalState { get; init; }
        /// <summary>
        /// Together with a non-null CurrentOrderForm, the Rescheduling value makes IsRescheduling
        /// true, which changes how CurrentDay and SetTandemTimeSlot behave.
        /// </summary>
        public RenderState RenderState { get; set; }
        public LocalDateTime LocalDateTime { get; set; }


        public bool HideWeekView { get; }

        public OrderForm? CurrentOrderForm { get; set; }

        public DateEditField CurrentMonth { get; }
        public DateEditField StartDate { get; }
        public DateEditField EndDate { get; }

        public LocationSelectionModule Locations { get; }

        public AggregateID<BC.Webshop.Course.Course> CurrentCourse { get; set; }

        public AggregateID<SpecialEvent>? EventID { get; set; }

        internal PersonController PersonController { get; } = new PersonController();

        public BoolEditField ShowOnlyErrors = new BoolEditField(() => false, null);

        public DateOnly CurrentDay
        {
            get => _CurrentDay;
            set
            {
                // While rescheduling, an assignment is silently ignored unless the general config
                // allows changing the day view, and this also applies to ResetView's reset to
                // default.
                if (!IsRescheduling || Projection<ConfigProjection>.Instance.GeneralConfig.DayViewIsChangeableWhileRescheduling) _CurrentDay = value;
            }
        }

        public HistoryComponent<OrderForm> OrderHistory { get; }

        /// <summary>
        /// Lets the compiler treat CurrentOrderForm as non-null after a true result, as
        /// SetTandemTimeSlot relies on.
        /// </summary>
        [MemberNotNullWhen(true, nameof(CurrentOrderForm))]
        public bool IsRescheduling => RenderState == RenderState.Rescheduling && CurrentOrderForm != null;

        /// <summary>
        /// Filled with RegisterPayment commands by RedeemSingleVoucher; any entry here makes
        /// IsVoucherRedemption true.
        /// </summary>
        private readonly List<ICommand> _RedemptionCommands = new();

        public OrchestratorState(bool hideWeekView = false)
        {
            LocalDateTime = default(LocalDateTime);

            Locations = new LocationSelectionModule(ScheduleType.Normal, null, null);


            // The history renders each form as a clipboard item, hands a picked form to
            // SelectOrderFromHistory and receives OrderIsSimilar as its comparison.
            OrderHistory = new HistoryComponent<OrderForm>(
                of => of.RenderClipboardItem(),
                SelectOrderFromHistory,
                BC.Webshop.Translation.LastEditedOrders,
                OrderIsSimilar);

            HideWeekView = hideWeekView;

            var now = Time.Today;
            // The default is the first of today's month, for example the 17th gives the 1st.
            CurrentMonth = new DateEditField(() => new DateOnly(now.Year, now.Month, 1), null);


            // Item1 is subtracted from today, so with an index of 3 the start date is three days
            // back, and EndDate adds six days to make a seven-day inclusive range.
            var dayIndexInWeek = now.DayOfWeek.GetDayIndexInWeek(Projection<ConfigProjection>.Instance.UiConfig.FirstDayInWeek).Item1;
            var start = now.AddDays(-dayIndexInWeek);
            StartDate = new DateEditField(() => start, null);
            EndDate = new DateEditField(() => start.AddDays(6), null);

            // For this one customer value the screen opens in Search; otherwise RenderState keeps
            // its default.
            if (ACL.UI.Manager.Application<MainApp.Application>.Instance.Customer == Customers.AlvaTro)
            {
                RenderState = RenderState.Search;
            }

            // A new start may push the end forward before the view is reset, and a new end only
            // resets the view.
            StartDate.ValueChanged += (_, _) => StartDateChanged();
            EndDate.ValueChanged += (_, _) => ResetView();
        }

        public void SetTandemTimeSlot(UITimeSlot slot)
        {
            // Goes through the CurrentDay setter, so it may be ignored while rescheduling.
            CurrentDay = slot.Date;
            // When rescheduling, the slot only updates the open form's reschedule values and
            // CurrentTandemTimeSlot is left unchanged.
            if (IsRescheduling)
                CurrentOrderForm.SetRescheduleValues(slot.LocalDateAndTime, slot.LocationID);
            else
                CurrentTandemTimeSlot = slot;
        }

        public void OnclickEmptyAppointment(Action setTimeSlot, int amountOfSlotsToAdd)
        {
            // Runs the callback first so that any slot it sets is read by the code below.
            setTimeSlot();
            // Tickets are added unless the screen is in Rescheduling state with several locations
            // selected; this checks RenderState alone, not IsRescheduling.
            if (RenderState != RenderState.Rescheduling || !Locations.MultipleLocationsSelected)
            {
                // Opens an empty form when none is open, using the slot's time or the default.
                if (CurrentOrderForm == null)
                    SetOrderForm(null, CurrentTandemTimeSlot?.LocalDateAndTime ?? default(LocalDateTime));

                CurrentOrderForm?.AddTandemTickets(amountOfSlotsToAdd, CurrentTandemTimeSlot?.LocalDateAndTime ?? default(LocalDateTime), CurrentTandemTimeSlot?.LocationID ?? default(AggregateID<BC.Location.Location>));
            }
        }

        private void SelectOrderFromHistory(OrderForm form)
        {
            // An edited form is reused to keep unsaved changes, and an unchanged one is rebuilt
            // from the order projection to get the stored data.
            if (form.HasChanged)
                CurrentOrderForm = form;
            else
                CurrentOrderForm = new OrderForm(Projection<BC.Billing.Order.OrderProjection>.Instance[form.OrderID], this);

            // Takes the first tandem item's non-default date and time from the picked form, or the
            // default when none has one.
            LocalDateTime = form.OrderItems.OfType<TandemItemFormBase>().Select(a => a.DateAndTime).Where(dateTime => dateTime != default(LocalDateTime)).FirstOrDefault();
        }

        public void ResetState() => RenderState = OriginalState;

        private void StartDateChanged()
        {
            // Keeps the range at least seven days long: with the start moved to the 10th and the
            // end on the 7th, the difference is -3, so the end becomes the 16th.
            if (EndDate.Value.DayNumber - StartDate.Value.DayNumber < 6)
                EndDate.Value = StartDate.Value.AddDays(6);

            ResetView();
        }

        public virtual void ResetView()
        {
            CurrentDay = default(DateOnly);
            CurrentTandemTimeSlot = null;
        }

        private bool OrderIsSimilar(OrderForm? left, OrderForm? right)
        {
            // Two saved orders match by ID. In every other case, including one new and one saved
            // order, they match only if both are null or have an empty contact and no items.
            if (left?.IsNewOrder == false && right?.IsNewOrder == false)
            {
                // both orders exist => same when their ids are the same
                return left?.Entry?.OrderID == right?.Entry?.OrderID;
            }
            else
            {
                // if orders dont exist compare their contents
                if (IsVoucherOrEmpty(left) &&
                    IsVoucherOrEmpty(right))
                    return true;
                else
                    return false;
            }
        }

        public void ResetOrderForm(bool reloadFromProjection = false)
        {
            if (CurrentOrderForm is null)
                return;

            // Rebuilds from the projection while keeping the form's State, which discards unsaved
            // edits.
            if(reloadFromProjection)
                CurrentOrderForm = new OrderForm(Projection<BC.Billing.Order.OrderProjection>.Instance[CurrentOrderForm.OrderID], CurrentOrderForm.State);

            OrderHistory.Add(CurrentOrderForm);
            CurrentOrderForm = null;
        }

        [MemberNotNull(nameof(CurrentOrderForm))]
        public void SetOrderForm(BC.Billing.Order.OrderEntry orderEntry = null, LocalDateTime localDateTime = default)
        {
            // Archives any open form into the history before it is replaced.
            ResetOrderForm();

            LocalDateTime = localDateTime;
            CurrentOrderForm = new OrderForm(orderEntry, this);
        }

        internal void SetDate(DateOnly date)
        {
            // Same week-start calculation as the constructor, and setting StartDate triggers
            // StartDateChanged.
            var dayIndexInWeek = date.DayOfWeek.GetDayIndexInWeek(Projection<ConfigProjection>.Instance.UiConfig.FirstDayInWeek).Item1;
            StartDate.Value = date.AddDays(-dayIndexInWeek);
            EndDate.Value = StartDate.Value.AddDays(6);
        }

        public IEnumerable<ICommand> RedemptionCommands => _RedemptionCommands;

        public bool IsVoucherRedemption => _RedemptionCommands.Any();

        /// <summary>
        /// Matches the first order item of each payment command against the ticket.
        /// </summary>
        public bool IsVoucherRedemptionResult(AggregateID<OrderItem> ticketID)
        {
            return _RedemptionCommands.Any(rc =>
                rc is RegisterPayment pc && pc.Payment.OrderItems?.FirstOrDefault() == ticketID);
        }

        public void StartVoucherRedemption(IEnumerable<IServiceVoucherOrderItem> vouchersToRedeem, OrderContactInfo? oldContact, bool useOldContact)
        {
            // Discards commands left over from an earlier redemption.
            _RedemptionCommands.Clear();

            // Opens a fresh form, archiving the previous one.
            SetOrderForm(null!, default(LocalDateTime));

            CurrentDay = default(DateOnly);
            // With a form now set, this makes IsRescheduling true.
            RenderState = RenderState.Rescheduling;

            ContactInfo? contactInfo = null;
            var changedPerson = false;

            // foreach vouchersToRedeem create payment command to complete the vouchers
            foreach (var voucher in vouchersToRedeem.ToArray())
            {
                // Passes false so RescheduleItems runs once, after all vouchers are added.
                RedeemSingleVoucher(voucher, false);

                // Only the first voucher's contact is kept: the tandem contact, or the voucher
                // recipient for other kinds.
                contactInfo ??= voucher switch
                {
                    TandemVoucherOrderItem tandem => tandem.Contact,
                    _ => voucher.VoucherInfo.Recipient
                };

                // Set when any AFF voucher appears and useOldContact is true.
                if (voucher is AffVoucherOrderItem)
                    changedPerson |= useOldContact; // add new participant 
            }

            // look for contact info
            CurrentOrderForm!.SetContact(oldContact ?? contactInfo);

            if (changedPerson)
                CurrentOrderForm.CreateNewPerson = true;

            CurrentOrderForm.AllSelected = true;

            CurrentOrderForm.RescheduleItems();
        }

        public void RedeemSingleVoucher(IServiceVoucherOrderItem voucher, bool startRedemption)
        {
            if (voucher == null)
                return;

            // Redeemed items carry the default value, and the expiry is computed with the Tandem
            // voucher type for both kinds.
            var value = ValueInfo.Default;
            var expiry = ExpirationDateHelper.GetNewExpiry(VoucherType.Tandem, voucher);

            // Each new item gets a fresh ID, and an unsupported voucher type throws before any
            // command is recorded.
            OrderItem newItem = voucher switch
            {
                TandemVoucherOrderItem tandem => new TandemTicketOrderItem(
                    AggregateID<OrderItem>.Create(),
                    tandem.Text,
                    tandem.ProductID,
                    value,
                    CodeInfo.Default,
                    expiry,
                    tandem.Contact,
                    decimal.Zero,
                    tandem.TandemInfo,
                    default(AggregateID<BC.Billing.ProductCatalog.Product>),
                    tandem.RestrictionInfo)
                {
                    PointOfSaleForLastChange = PointOfSale.Backend
                },
                AffVoucherOrderItem aff => new AffJumpOrderItem(
                    AggregateID<OrderItem>.Create(),
                    aff.Text,
                    aff.ProductID,
                    value.ApplyQuantity(1, out var quantity),
                    decimal.Zero,
                    quantity,
                    aff.Levels,
                    default(AggregateID<BC.Person.Person>),
                    null,
                    CodeInfo.Default,
                    expiry),
                _ => throw new NotImplementedException($"Type {voucher.GetType()} was not handled in voucher redemption"),
            };

            var voucherCode = voucher.VoucherInfo.Code.Code;
            // Falls back to the default order ID when no form is open.
            var orderID = CurrentOrderForm?.OrderID ?? default(AggregateID<Order>);
            var now = ACL.Sys.Time.Now;
            var nowLocal = ACL.Sys.Time.NowLocal;

            // The payment ties the voucher code to the new item's ID, and
            // IsVoucherRedemptionResult, GetOriginalVoucherEntry and CompleteRedemption all match
            // on that ID.
            _RedemptionCommands.Add(new RegisterPayment(
                AggregateID<BC.Billing.Payment.Payment>.Create(),
                new ServiceVoucherPaymentInfo(
                    orderId: orderID,
                    paymentDate: ACL.Sys.Time.Today,
                    voucherCode: voucherCode,
                    voucherOrderItemId: newItem.OrderItemID)));

            OrderItemForm form = newItem switch
            {
                TandemTicketOrderItem => new TandemItemForm(
                    new OrderItemEntry(orderID, newItem, now),
                    CurrentOrderForm,
                    nowLocal,
                    this,
                    default,
                    isNew: true),
                AffJumpOrderItem => new AffItemForm(
                    new OrderItemEntry(orderID, newItem, now),
                    CurrentOrderForm,
                    nowLocal,
                    this,
                    isNewItem: true),
                _ => throw new NotImplementedException($"Type {newItem.GetType()} was not handled in voucher redemption"),
            };

            // Without an open form the item form is dropped, but its payment command stays
            // recorded.
            CurrentOrderForm?.OrderItems.Add(form);

            // get the corresponding orderItemForm and set it as selected
            form.IsSelected = true;

            if (startRedemption)
                CurrentOrderForm?.RescheduleItems();
        }

        private static bool IsContactEmpty(OrderForm? item)
        {
            // Language is normalized so that a default contact in any language counts as empty.
            var contact = (item?.Contact.GetContact() ?? OrderContactInfo.Default(Languages.Undetermined)) with { Language = Languages.Undetermined };
            // ignore language cause it is unimportant
            return contact == OrderContactInfo.Default(Languages.Undetermined);
        }

        private static bool IsOrderItemsEmpty(OrderForm? item) => item == null || !item.OrderItems.Items.Any();

        private static bool IsVoucherOrEmpty(OrderForm? item) => item == null || (IsContactEmpty(item) && IsOrderItemsEmpty(item));

        /// <summary>
        /// Based on an OrchestratorState, returns all commands to save a redemption of vouchers.
        /// Do not clear the redemption commands
        /// </summary>
        public (ICommand, Action)? CompleteRedemption()
        {
            // Returns null when there is nothing to save, or when any command is neither a payment
            // nor a tandem voucher completion.
            if (!_RedemptionCommands.Any())
                return null;

            if (_RedemptionCommands.Any(a => a is not RegisterPayment && a is not CompleteTandemVoucher))
                return null;

            // Collects the new order item IDs of forms not marked deleted.
            var orderItemIds = CurrentOrderForm?.OrderItems
                .Where(item => !item.IsDeleted.Value)
                .Select(form => form.GetNewOrderItem().OrderItemID) ?? Enumerable.Empty<AggregateID<OrderItem>>();

            // Only payments for items still on the form are kept, so vouchers whose items were
            // removed are not charged.
            var paymentCommands = _RedemptionCommands.OfType<RegisterPayment>()
                .Where(pc => pc.Payment?.OrderItems?.Any(id => orderItemIds.Contains(id)) == true).ToArray();

            // Returns the list's Clear as the action, so the caller decides when to drop the
            // commands.
            return (new BatchCommand(paymentCommands), _RedemptionCommands.Clear);
        }

        public ServiceVoucherOrderItemEntry? GetOriginalVoucherEntry(AggregateID<OrderItem> orderItemID)
        {
            // Finds the payment recorded for the item and takes its voucher code, then looks up
            // that voucher entry in the projection.
            var redemptionCommand = _RedemptionCommands.FirstOrDefault(rc => rc is RegisterPayment pc && pc.Payment?.OrderItems?.FirstOrDefault() == orderItemID);
            var voucherCode = (redemptionCommand as RegisterPayment)?.Payment is ServiceVoucherPaymentInfo sv ? sv.VoucherCode : null;

            var voucher = Projection<OrderProjection>.Instance.GetOrderItemByVoucherCode(voucherCode) as ServiceVoucherOrderItemEntry;
            // Yields the entry only while a redemption is active and the lookup returned a service
            // voucher entry.
            return IsVoucherRedemption && voucher is ServiceVoucherOrderItemEntry voucherEntry ? voucherEntry : null;
        }
    }
}
