/*
 * Runs a web self-service page for one order item link. Depending on the SelfSchedulingType, it
 * shows either a payment-only view or a self-booking view, where the customer schedules, changes,
 * cancels or redeems voucher items through forms held in the shared SelfschedulingModule State.
 * Render picks the view, and the submit callbacks PaymentApply and Apply turn the valid item forms
 * into one BatchCommand of item, scheduling, invoice and payment commands. After the batch
 * succeeds, ShowThankYou switches the page to a thank-you view, and for payment methods other than
 * invoice StartPaymentHelper is called with the freshly created payment ID. Both submit paths set
 * ShowErroneousState before checking HasErrors, so the ToS check starts reporting errors from the
 * first attempt.
 */
using ACL.ES;
using ACL.MQ;
using ACL.MUI.Form;
using ACL.MUI;
using ACL.UI.React;
using static ACL.MUI.DOM;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.OrderItems;
using BC.Webshop.SelfBooking;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Location;
using BC.Location.Command;
using BC.Billing.Invoice;
using BC.Billing.Order.Command;
using BC.Billing.Payment.Command;
using FT = BC.Tr;
using Time = ACL.Sys.Time;
namespace MainApp.Webshop.Controller.CustomFrontends.SelfScheduling
{
    /// <summary>
    /// Form for one self-scheduling link. All item forms, the selection and the open schedule form
    /// live in State, and this class adds the payment method, ToS, voucher-code and thank-you state
    /// on top.
    /// </summary>
    public class SelfSchedulingController : Form
    {
        /// <summary>
        /// Built once in the constructor from the link's order item ID and type. It is the source
        /// of the order, the item forms, the selection, the contact form and the amounts left to
        /// pay.
        /// </summary>
        private readonly SelfschedulingModule State;
        private readonly Style MarkerStyle;
        /// <summary>
        /// Once true, both views render the thank-you page instead of the forms. It is set only in
        /// the success callbacks of the submit paths.
        /// </summary>
        public BoolEditField ShowThankYou = new(() => false);
        /// <summary>
        /// True from the start when the link carried a default order item ID. PaymentApply also
        /// sets it after an invoice payment, which hides the thank-you page's Ok button so the page
        /// cannot be reset.
        /// </summary>
        private bool IsInvalidLink;

        private readonly AggregateID<OrderItem> OrderItemID;
        private readonly SelfSchedulingType SelfSchedulingType;
        private readonly bool IsSelfPayment;
        /// <summary>
        /// Stays None until RenderPaymentMethodSelection first runs, which then picks the first
        /// enabled payment type.
        /// </summary>
        private readonly EditField<EnginePaymentHandlingType> Paymentmethod = new(() => EnginePaymentHandlingType.None);
        private readonly BoolEditField TosAccepted;
        private readonly EditField<string> AdditionalVoucherCode = new(() => null, s => s);
        /// <summary>
        /// Set by AddAdditionalVoucherCode to the invalid-code text on a rejected code. It is
        /// cleared again when a code is accepted.
        /// </summary>
        private string VoucherCodeErrorMessage;
        /// <summary>
        /// Defaults to paying in full unless the order is a deposit order. Its value changes
        /// GetAmountLeftToPay and the amountPaid passed with each payment request.
        /// </summary>
        private readonly BoolEditField PayFullAmount;
        /// <summary>
        /// The payment part (method selection and ToS) is relevant when money is still owed or the
        /// link is payment-only, even with nothing left to pay.
        /// </summary>
        private bool ShowPaymentRender => GetAmountLeftToPay() > 0 || IsSelfPayment;
        /// <summary>
        /// False until the first submit attempt, so an untouched ToS box is not shown as an error.
        /// It is only ever set to true here.
        /// </summary>
        private bool ShowErroneousState = false;

        public SelfSchedulingController(AggregateID<OrderItem> orderItemID, SelfSchedulingType selfSchedulingType)
            : base(false)
        {
            OrderItemID = orderItemID;
            SelfSchedulingType = selfSchedulingType;
            IsSelfPayment = selfSchedulingType == SelfSchedulingType.PaymentOnly;
            // State must be assigned before the PayFullAmount default below, because that default
            // reads State.Order.
            State = new SelfschedulingModule(orderItemID, selfSchedulingType);
            MarkerStyle = ScheduleForm.GetMarkerStyle();
            TosAccepted = new BoolEditField(() => false, GetTosErroneousState);
            IsInvalidLink = orderItemID == default;
            PayFullAmount = new BoolEditField(() => !State.Order.IsDeposit);
            RegisterForms(State);
        }

        /// <summary>
        /// Delegates to the module with the current PayFullAmount choice, so toggling between full
        /// and deposit payment changes every amount shown and sent.
        /// </summary>
        private decimal GetAmountLeftToPay() => State.GetTotalAmountLeftToPay(PayFullAmount.Value);

        /// <summary>
        /// Resolves a link id through SelfBookingProjection and checks whether it points to the
        /// same order item as this controller. An unknown id gives a null order item ID instead of
        /// throwing.
        /// </summary>
        public bool IsTheSameLink(string id)
        {
            AggregateID<OrderItem>? infoOrderItemID = Projection<SelfBookingProjection>.Instance[id]?.Info.OrderItemID;
            return infoOrderItemID == OrderItemID;
        }

        /// <summary>
        /// The ToS box only reports an error after a submit attempt and while the payment part is
        /// shown. Then an unchecked box, state false, gives an erroneous state.
        /// </summary>
        private ErroneousState GetTosErroneousState(bool state)
        {
            if (!ShowErroneousState || !ShowPaymentRender)
                return ErroneousState.False;
            return new ErroneousState(!state);
        }

        /// <summary>
        /// Renders nothing when no payment part is needed. Otherwise it shows the acceptance
        /// checkbox plus links to the configured ToS and right-of-withdrawal texts, and the
        /// checkbox text turns red after a failed submit without acceptance.
        /// </summary>
        protected VNode RenderTos()
        {
            if (!ShowPaymentRender)
                return null;
            var selfSchedulingConfigInfo = Projection<ConfigProjection>.Instance.SelfSchedulingConfig;
            string tos = selfSchedulingConfigInfo.Tos;
            string rightOfWithdrawalLink = selfSchedulingConfigInfo.RightOfWithdrawalLink;
            Style tosStyle = ShowErroneousState && !TosAccepted.Value ? Styles.RedText : null;

            return DOM.Div(CartStyles.EvtaroSelectionContainer & MarkerStyle,
                DOM.Div(CartStyles.Line),
                DOM.Col(CartStyles.TosColumn,
                    DOM.CheckBox(Translation.IReadAndAcceptedTos, () => TosAccepted.Value, state => TosAccepted.Value = state,
                        tosStyle, CartStyles.MarginZero, false),
                    FrontendForms.RenderLink(tos, Translation.ShowTos2, MarkerStyle),
                    FrontendForms.RenderLink(rightOfWithdrawalLink, Translation.RightOfWithdrawal, MarkerStyle)),
                DOM.Div(CartStyles.Line));
        }

        /// <summary>
        /// Hidden only when nothing is left to pay outside payment-only mode. Payment-only mode
        /// shows the plain amount, and self-booking shows it as a "+" price change. Method
        /// selection and ToS are added only for a positive amount, so a payment-only link with 0
        /// left shows the amount without them.
        /// </summary>
        private VNode RenderPriceChange()
        {
            decimal priceDifference = GetAmountLeftToPay();

            if (priceDifference <= 0 && !IsSelfPayment)
                return null;

            return DOM.Div(
                IsSelfPayment
                    ? DOM.Row(
                        DOM.H4($"{FT.Amount}:", CartStyles.SelfSchedulingAmountPayment & Styles.FloatRight),
                        DOM.H4(priceDifference.ToCurrencyString(), Styles.RedText)
                    )
                    : DOM.Row(
                        DOM.H4(Translation.YourBookingsPriceChanged, Styles.FloatRight),
                        DOM.H4("+" + priceDifference.ToCurrencyString(), Styles.RedText)
                    ),
                priceDifference <= 0
                    ? null
                    : DOM.Fragment(
                        RenderPaymentMethodSelection(),
                        RenderTos())
            );
        }


        /// <summary>
        /// The invalid-link page wins unless a thank-you is pending, so the thank-you still appears
        /// after PaymentApply sets IsInvalidLink on success.
        /// </summary>
        public VNode Render(Action additionalOnReset = null)
        {
            if (!ShowThankYou.Value && IsInvalidLink)
                return RenderFaultyLink();
            var orderInfo = Projection<OrderProjection>.Instance[State.OrderID];
            if (IsSelfPayment)
                return RenderPaymentOnly();

                return RenderSelfBooking(additionalOnReset);
        }

        /// <summary>
        /// Lists every item form with ValidTandemOrderItemForm instances first, since ordering
        /// descending by a bool puts true first. The Pay button is enabled only while a positive
        /// amount is left.
        /// </summary>
        private VNode RenderPaymentOnly()
        {
            if (ShowThankYou.Value)
                return RenderThankYou();

            var frontendTextConfig = Projection<ConfigProjection>.Instance.FrontEndTextConfig;
            var frontendLabelText = frontendTextConfig[FrontEndTextType.SelfSchedulingPayOnlyLabel];

            var itemRender =
                State.OrderItems
                    .OrderByDescending(form => form is ValidTandemOrderItemForm)
                    .Select(form => form.Render(State));

            decimal priceDifference = GetAmountLeftToPay();

            return DOM.Div(CartStyles.SelfSchedulingContainer,
                DOM.H3(frontendLabelText, CartStyles.EntryText),
                DOM.Fragment(itemRender),
                RenderPriceChange(),
                DOM.Button(Translation.Pay, ButtonType.Primary, PaymentApply, priceDifference > 0)
                    .WithStyle(CartStyles.ButtonBackground & MarkerStyle));

        }

        /// <summary>
        /// Shows errors from now on and returns no action while the form has errors. Otherwise it
        /// builds item commands, then a RequestInvoice for the existing order, then one
        /// ScheduleOrderItems per location with that location's scheduled items.
        /// </summary>
        private CommandAction PaymentApply()
        {
            if (!ShowErroneousState)
                ShowErroneousState = true;
            if (HasErrors)
                return null;

            var commands = State.ValidOrderItems
                .SelectMany(form => form.GetCommands())
                .WhereNotNull()
                .ToArray();

            commands = commands.Append(new RequestInvoice(State.OrderID)).ToArray();
            var scheduleCommands = State.ValidOrderItems
                .Select(form => form.GetScheduledOrderItem())
                .WhereNotNull()
                .GroupBy(s => s.LocationID)
                .Select(locationGroup => new ScheduleOrderItems(locationGroup.Key, locationGroup.ToArray()));

            commands = commands.Concat(scheduleCommands).ToArray();

            // PayFullAmount true sends 0 as amountPaid, otherwise the smaller of the deposit left
            // and the amount left. Example: 50 deposit left and 120 left to pay give 50.
            decimal priceDifference = GetAmountLeftToPay();
            decimal depositLeftToPay = State.Order.DepositAmountLeftToPay;
            decimal amountPaid = PayFullAmount.Value ? decimal.Zero : Math.Min(depositLeftToPay, priceDifference);

            var paymentID = AggregateID<BC.Billing.Payment.Payment>.Create();
            var orderEntry = Projection<OrderProjection>.Instance[State.OrderID];
            var paymentInfo = new EnginePaymentInfo(State.OrderID, priceDifference, Paymentmethod.Value, amountPaid);
            var paymentCommand = new RequestPayment(paymentID, paymentInfo);

            // Redeem mode takes the contact from the contact form. Otherwise it uses the order's
            // stored contact and falls back to a default contact in the session language when the
            // order is not found.
            var contact = State.IsRedeemVoucher ?
                State.Contact.GetNewContactInfo()
                : Projection<OrderProjection>.Instance[State.OrderID]?.Order.Contact ?? ContactInfo.Default(Session.Instance.Language);
                
            // Invoice payment needs no external step, so the reservation is confirmed in the same
            // batch. On success the thank-you page is shown and the link is marked invalid, which
            // removes the Ok button.
            if(Paymentmethod.Value == EnginePaymentHandlingType.Invoice)
                return new CommandAction(new BatchCommand(commands.Append(paymentCommand).Append(new ConfirmReservation(State.OrderID)).ToArray()),
                    onSuccess: () =>
                    {
                        ShowThankYou.Value = true;
                        IsInvalidLink = true;
                    });

            // For any other method the batch only requests the payment. The external payment is
            // started after the batch succeeds, using the same paymentID.
            return new CommandAction(new BatchCommand(commands.Append(paymentCommand).ToArray()),
                onSuccess: StartEnginePayment);

            // Passes the latest invoice number for the order, or null when the order has no
            // invoice entry.
            void StartEnginePayment()
            {
                StartPaymentHelper.StartPayment(paymentID,
                    priceDifference,
                    contact,
                    Paymentmethod.Value,
                    Projection<InvoiceProjection>.Instance[State.OrderID]?.LatestEntry.Info.Number);
            }
        }

        /// <summary>
        /// Renders nothing when the configuration allows no permit at all or the order has no
        /// items. After that, a pending thank-you takes precedence over the forms.
        /// </summary>
        private VNode RenderSelfBooking(Action additionalOnReset = null)
        {
            if(!Projection<ConfigProjection>.Instance.SelfSchedulingConfig.Permits.Any(p => p.IsAllowed) || !State.OrderItems.Any())
                return null;

            if (ShowThankYou.Value)
                return RenderThankYou();

            var frontendTextConfig = Projection<ConfigProjection>.Instance.FrontEndTextConfig;
            var frontendLabelText = State.IsRedeemVoucher
                ? frontendTextConfig[FrontEndTextType.SelfSchedulingRedeemVoucherLabel]
                : frontendTextConfig[FrontEndTextType.SelfSchedulingBookingLabel];

            var itemRender =
                State.OrderItems
                    .OrderByDescending(form => form is ValidTandemOrderItemForm)
                    .Select(form => form.Render(State));

            // In redeem mode the contact form is shown, and the item list stays hidden until at
            // least one valid item has changed. The open schedule form is drawn last, and its
            // close callback clears it and deselects every valid item.
            return DOM.Div(CartStyles.SelfSchedulingContainer,
                DOM.H3(frontendLabelText, CartStyles.EntryText),
                State.IsRedeemVoucher ? State.Contact.LimitedFrontendRender() : null,
                State.IsRedeemVoucher && !State.ValidOrderItems.Any(a => a.HasChanged) ? null : DOM.Fragment(itemRender),
                RenderButtons(),
                RenderRedeemAdditionalVoucher(),
                RenderPriceChange(),
                RenderApply(additionalOnReset),
                State.CurrentScheduleForm?.Render(() =>
                {
                    State.CurrentScheduleForm = null;
                    foreach (var validTandemOrderItemForm in State.ValidOrderItems)
                    {
                        validTandemOrderItemForm.Deselect();
                    }
                })
            );
        }

        /// <summary>
        /// Static and independent of State, because it is shown when the link had no usable order
        /// item ID.
        /// </summary>
        private static VNode RenderFaultyLink() =>
            DOM.Col(CartStyles.ThankYouContainer,
                DOM.Text(Projection<ConfigProjection>.Instance.FrontEndTextConfig[FrontEndTextType.SelfSchedulingInvalidLink], CartStyles.ThankYouTextBig)
            );

        /// <summary>
        /// The enabled types depend on whether the order contains a BusinessInvoiceOrderItem, and a
        /// null order counts as not containing one. At least one type must be enabled, since First
        /// throws on an empty sequence.
        /// </summary>
        private VNode RenderPaymentMethodSelection()
        {
            var paymentConfig = Projection<ConfigProjection>.Instance.PaymentConfig;
            var types = paymentConfig.GetEnabledEnginePaymentHandlingTypes(State.Order?.OrderItems.Any(o => o.OrderItem is BusinessInvoiceOrderItem) == true).ToArray();
            if (Paymentmethod.Value == EnginePaymentHandlingType.None)
                Paymentmethod.Value = types.First();

            return DOM.Div(CartStyles.EvtaroSelectionContainer,
                DOM.Div(CartStyles.Line),
                DOM.Row(CartStyles.EvtaroSelectionRow,
                    DOM.Col(CartStyles.EvtaroPaymentSelectionText,
                        DOM.Text(T.PaymentMethod)),
                    DOM.Col(CartStyles.EvtaroPaymentSelectionMethods,
                        DOM.Fragment(types.Select(PaymentHandling)))),
                DOM.Div(CartStyles.Line));

            // Works like a radio button: the setter ignores the new checkbox state and always
            // selects this type, so clicking the checked type keeps it selected.
            VNode PaymentHandling(EnginePaymentHandlingType type) => DOM.CheckBox(type.PaymentTranslation(),
                () => Paymentmethod.Value == type, _ => Paymentmethod.Value = type, null, CartStyles.MarginZero, false);
        }

        /// <summary>
        /// Hidden while a schedule form is open. Submitting needs unsaved changes, and in redeem
        /// mode every ValidTandemOrderItemForm must have a date other than DateOnly.MinValue. The
        /// cancel button appears only for changes outside redeem mode.
        /// </summary>
        private VNode RenderApply(Action additionalOnReset)
        {
            if (State.CurrentScheduleForm != null)
                return null;

            var text = State.IsRedeemVoucher ? Translation.FinishVoucherRedemption : Translation.ConfirmChanges;
            var allowSubmit = HasChanged && State.CurrentScheduleForm == null 
                                         && (!State.IsRedeemVoucher || State.OrderItems.All(form => form is not ValidTandemOrderItemForm validForm || validForm.Date.Value != DateOnly.MinValue));
            return DOM.Row(
                DOM.Button(text, ButtonType.Primary, () => Apply(additionalOnReset), allowSubmit).WithStyle(CartStyles.ButtonBackground & MarkerStyle),
                HasChanged && !State.IsRedeemVoucher
                    ? DOM.Button(Translation.CancelChanges, ButtonType.Secondary, Reset)
                    : null);
        }

        /// <summary>
        /// The Ok button resets the form for further changes and is left out once IsInvalidLink is
        /// set.
        /// </summary>
        public VNode RenderThankYou() =>
            DOM.Col(CartStyles.ThankYouContainer,
                DOM.Text(Projection<ConfigProjection>.Instance.FrontEndTextConfig[FrontEndTextType.SelfSchedulingThankYou], CartStyles.ThankYouTextBig),
                IsInvalidLink ? null : DOM.Button("Ok", ButtonType.Primary, Reset).WithStyle(CartStyles.ButtonBackground & MarkerStyle)
            );

        /// <summary>
        /// Builds one action button per permit type for the current selection, or nothing when no
        /// item is selected or a schedule form is open. Redeem is never offered, and Cancel is also
        /// dropped in redeem mode.
        /// </summary>
        private VNode RenderButtons()
        {
            if (!State.Selection.Any() || State.CurrentScheduleForm != null)
                return null;

            var excludedPermits = State.IsRedeemVoucher 
                ? new[] { SchedulePermitType.Cancel, SchedulePermitType.Redeem }
                : new[] { SchedulePermitType.Redeem };

            var content = Enum.GetValues<SchedulePermitType>()
                .Except(excludedPermits)
                .Select(permit =>
                {
                    var config = Projection<ConfigProjection>.Instance.SelfSchedulingConfig;
                    // When both Change and Schedule are allowed and any selected item needs a
                    // change, the Schedule button is suppressed, so only Change is offered for
                    // such a selection.
                    bool shouldDisable = permit == SchedulePermitType.Schedule 
                                         && config.IsAllowed(SchedulePermitType.Change) 
                                         && config.IsAllowed(SchedulePermitType.Schedule) 
                                         && State.Selection.Any(form => form.IsNeeded(SchedulePermitType.Change));
                    // A permit is dropped when the configuration forbids it, a check that is
                    // skipped in redeem mode. It is also dropped when no selected item needs it or
                    // any selected item hides its button.
                    if ((!config.IsAllowed(permit) && !State.IsRedeemVoucher) 
                        || State.Selection.All(form => !form.IsNeeded(permit)) 
                        || shouldDisable
                        || State.Selection.Any(form => !form.ShowButton(permit)))
                        return null;

                    // For this one customer value, Schedule is also hidden in redeem mode once an
                    // item has changed.
                    if (Application.Instance.Customer == Customers.AlvaTro 
                        && State.IsRedeemVoucher 
                        && State.ValidOrderItems.Any(vo => vo.HasChanged) 
                        && permit == SchedulePermitType.Schedule)
                        return null;

                    Action handler = permit switch
                    {
                        SchedulePermitType.Cancel => () =>
                        {
                            // Runs over a copy taken with ToArray, so the loop is not disturbed if
                            // unscheduling alters the selection.
                            foreach (var orderItemEntryForm in State.Selection.ToArray())
                            {
                                orderItemEntryForm.Unschedule();
                            }
                        },
                        SchedulePermitType.Schedule 
                        or SchedulePermitType.Change => () => State.CurrentScheduleForm = new ScheduleForm(State),
                        _ => null
                    };

                    // The label gets whether more than one item is selected.
                    return DOM.Button(permit.T(State.Selection.Count() > 1), ButtonType.Primary, handler, true).WithStyle(CartStyles.ButtonBackground & MarkerStyle);
                })
                .WhereNotNull();

            // When every permit was filtered out, the configured deadline-crossed message is shown
            // above an empty row instead of buttons.
            string deadlineCrossedMessage = Projection<ConfigProjection>.Instance.SelfSchedulingConfig.MessageDeadlineCrossed;
            return DOM.Div(
                content.Any() ? null : DOM.Text(deadlineCrossedMessage, Styles.RedText),
                DOM.Row(DOM.Fragment(content))
                );
        }

        /// <summary>
        /// Offered only in redeem mode after at least one valid item has changed. The entered code
        /// is checked and, if accepted, appended to State.OrderItems as another item form.
        /// </summary>
        private VNode RenderRedeemAdditionalVoucher()
        {
            if (!State.IsRedeemVoucher || !State.ValidOrderItems.Any(o => o.HasChanged))
                return null;

            var content = DOM.Row(
                AdditionalVoucherCode.Render(Translation.VoucherCode, BasicStyles.W10C),
                DOM.Button(Translation.AddAdditionalVoucher, ButtonType.Primary, AddAdditionalVoucherCode));

            return DOM.Div(content,
                DOM.Text(VoucherCodeErrorMessage, BasicStyles.W10C & Styles.RedText)
            );

            void AddAdditionalVoucherCode()
            {
                // The lookup only matches TandemVoucherOrderItems that have no expiry (default) or
                // expire after today and are not already among the page's items.
                var orderItemEntry = Projection<OrderProjection>.Instance.GetOrderItemByVoucherCode(AdditionalVoucherCode.Value,
                    item =>
                    {
                        if (item is TandemVoucherOrderItem tandemVoucherOrderItem && 
                            (tandemVoucherOrderItem.GetExpiry() == default || tandemVoucherOrderItem.GetExpiry() > Time.Today) &&
                            State.OrderItems.All(entry => entry.Entry.OrderItem.OrderItemID != item.OrderItemID))
                            return true;

                        return false;
                    });
                // A match is still rejected if its entry is not a ServiceVoucherOrderItemEntry,
                // already has a resulting ticket, or belongs to an order with an unpaid amount. A
                // missing order entry makes the unpaid check false, so it does not reject.
                if (orderItemEntry == null ||
                    Projection<OrderProjection>.Instance[orderItemEntry.OrderItem.OrderItemID] is not ServiceVoucherOrderItemEntry serviceVoucherOrderItemEntry ||
                    serviceVoucherOrderItemEntry.ResultingTicket != default ||
                    serviceVoucherOrderItemEntry.GetOrderEntry()?.UnpaidAmount > 0)
                    VoucherCodeErrorMessage = Translation.VoucherCodeInvalid;
                else
                {
                    VoucherCodeErrorMessage = null;
                    State.OrderItems.Add(State.GetOrderItemForm(orderItemEntry));
                }
            }
        }

        /// <summary>
        /// Shows errors from now on and returns no action while the module or the form has errors.
        /// Both modes build their command list here and hand it to GetCommandAction, with a success
        /// callback that shows the thank-you page and then runs the caller's callback.
        /// </summary>
        private CommandAction Apply(Action additionalOnSuccess)
        {
            if (!ShowErroneousState)
                ShowErroneousState = true;

            if (State.HasErrors || HasErrors)
                return null;

            var contactInfo = State.IsRedeemVoucher
                ? State.Contact.GetContact()
                : null;

            List<ICommand> commands = new();
            // Redemption creates a new order. SubmitOrder must be in the list because
            // GetCommandAction takes the payment's order ID from the first SubmitOrder command.
            // Scheduling and item commands then refer to the new order ID and to each redeemed
            // ticket's own order item ID.
            if (State.IsRedeemVoucher)
            {
                var orderID = AggregateID<Order>.Create();
                var redeemedTickets = State.ValidOrderItems
                    .Select(form => form.GetRedeemedTicket(contactInfo))
                    .ToArray();

                // Without a contact from the form, a default order contact in the session language
                // is used.
                var orderInfo = new OrderInfo(contactInfo ?? OrderContactInfo.Default(Session.Instance.Language))
                {
                    PointOfSale = PointOfSale.Web,
                    OrderType = OrderType.RedeemVoucher,
                };

                commands.Add(new SubmitOrder(orderID, orderInfo, redeemedTickets.Select(tuple => tuple.OrderItem).ToArray(), VoucherRedemptionDeposit: 10, VoucherCodeProvider: Projection<VoucherCodeProvider>.Instance));

                var scheduleCommands = redeemedTickets
                    .Select(tuple => tuple.Form.GetScheduledOrderItem(orderID, tuple.OrderItem.OrderItemID))
                    .WhereNotNull()
                    .GroupBy(s => s.LocationID)
                    .Select(locationGroup => new ScheduleOrderItems(locationGroup.Key, locationGroup.ToArray()));

                commands.AddRange(scheduleCommands);

                foreach ((TandemTicketOrderItem orderItem, ValidTandemOrderItemForm form) in redeemedTickets)
                    commands.AddRange(form.GetCommands(contactInfo, orderID, orderItem.OrderItemID));

                commands.Add(new RequestInvoice(orderID));
            }
            else
            {
                // Outside redemption there is no contact to pass, so item forms get null.
                // RequestInvoice is added only when the order already has an invoice entry.
                commands.AddRange(State.ValidOrderItems
                    .SelectMany(form => form.GetCommands(contactInfo))
                    .WhereNotNull());

                var scheduleCommands = State.ValidOrderItems
                    .Select(form => form.GetScheduledOrderItem())
                    .WhereNotNull()
                    .GroupBy(s => s.LocationID)
                    .Select(locationGroup => new ScheduleOrderItems(locationGroup.Key, locationGroup.ToArray()));

                commands.AddRange(scheduleCommands);
                if (Projection<InvoiceProjection>.Instance[State.OrderID]?.LatestEntry != null)
                    commands.Add(new RequestInvoice(State.OrderID));
            }

            return GetCommandAction(commands.ToArray(), additionalOnSuccess: () =>
            {
                ShowThankYou.Value = true;
                additionalOnSuccess?.Invoke();
            });

        }

        /// <summary>
        /// Adds payment to the command batch when needed. The payment request names the changed
        /// items' IDs and, in redeem mode, the newly submitted order, whose ID is taken from the
        /// first SubmitOrder command.
        /// </summary>
        private CommandAction GetCommandAction(ICommand[] commands, Action additionalOnSuccess)
        {
            decimal priceDifference = GetAmountLeftToPay();
            decimal depositLeftToPay = State.Order.DepositAmountLeftToPay;
            // Same rule as in PaymentApply: 0 when paying in full, otherwise min(deposit left,
            // amount left). For example, 30 deposit left and 20 left to pay give 20.
            decimal amountPaid = PayFullAmount.Value ? decimal.Zero : Math.Min(depositLeftToPay, priceDifference);
            var paymentType = Projection<ConfigProjection>.Instance.SelfSchedulingConfig.SelfSchedulingPaymentType;

            var scheduled = State.ValidOrderItems
                .Where(item => item.HasChanged)
                .Select(item => item.Entry.OrderItem.OrderItemID);

            var paymentID = AggregateID<BC.Billing.Payment.Payment>.Create();
            var orderID = State.IsRedeemVoucher
                ? commands.OfType<SubmitOrder>().First().ID
                : State.OrderID;
            var paymentInfo = new EnginePaymentInfo(orderID, priceDifference, Paymentmethod.Value, amountPaid, OrderItems: scheduled.ToArray());
            var paymentCommand = new RequestPayment(paymentID, paymentInfo);
            var contact = State.IsRedeemVoucher ?
                State.Contact.GetNewContactInfo()
                : Projection<OrderProjection>.Instance[State.OrderID]?.Order.Contact ?? ContactInfo.Default(Session.Instance.Language);
            
            // No payment is requested when the configured payment type is Receive or nothing is
            // left to pay. The batch then carries only the given commands.
            if(paymentType == SelfSchedulingPaymentType.Receive || priceDifference <= decimal.Zero)
                return new CommandAction(new BatchCommand(commands), onSuccess: additionalOnSuccess);
            // Invoice payment adds the payment request to the batch and ends with the caller's
            // success action, without an external payment step.
            if (Paymentmethod.Value == EnginePaymentHandlingType.Invoice)
                return new (new BatchCommand(commands.Append(paymentCommand).ToArray()), 
                    onSuccess: additionalOnSuccess);
            // Other methods start the external payment first and only then run the success
            // callback that shows the thank-you page.
            return new CommandAction(new BatchCommand(true, commands.Append(paymentCommand).ToArray()),
                onSuccess: () =>
                {
                    StartPaymentHelper.StartPayment(
                        paymentID,
                        priceDifference,
                        contact,
                        Paymentmethod.Value,
                        Projection<InvoiceProjection>.Instance[orderID]?.LatestEntry.Info.Number);
                    additionalOnSuccess();
                });
        }

        public void RunApp()
        {
        }
    }
}
