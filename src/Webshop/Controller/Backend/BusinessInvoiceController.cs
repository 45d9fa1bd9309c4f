/*
 * Provides a backend screen that lists business-invoice orders and edits one order at a time. The
 * controller shows a search header, then two columns: on the left either the open form's sidebar
 * or the order list, on the right the open order form. BusinessOrderForm owns a contact subform
 * and a list of item subforms. Its Apply turns their edits into one batch of order commands, and
 * the batch always ends with an invoice request. Each item form keeps its net and gross single
 * prices in step through the VAT value, and a reentrancy flag stops the two price fields from
 * updating each other in a loop. The email sidebar builds SendEmail commands for the order's
 * selected items, or for all items that aren't deleted.
 */
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.Billing.TaxRate;
using BC.Location;
using BC.Message.Template;
using BC.Person;
using BC.Webshop;
using BC.Webshop.Config;
using BC.Webshop.Email;
using BC.Webshop.Email.Command;
using MainApp.Webshop.Static;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Components.Search;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;

namespace MainApp.Webshop.Controller.Backend;

public class BusinessInvoiceController : Form
{
    /// <summary>
    /// The order currently open for editing, or null when none is open. Every close callback passed
    /// to BusinessOrderForm sets it back to null.
    /// </summary>
    private BusinessOrderForm? OrderForm;
    private SearchQuery Query = SearchQuery.Empty;
    /// <summary>
    /// Starts as false, so canceled orders stay out of the list until the user ticks the box.
    /// </summary>
    private BoolEditField ShowDeletedOrders = new(() => false);

    public BusinessInvoiceController() : base(false)
    {
    }

    /// <summary>
    /// The new-order button passes an OrderEntry whose ID is default. BusinessOrderForm reads that
    /// as a new order and creates a fresh aggregate ID.
    /// </summary>
    public VNode RenderHeader() =>
        DOM.Row(Styles.ItemsBaseline,
            DOM.SearchInput(BC.Webshop.Translation.Search, Query.Query, s => Query = s),
            ShowDeletedOrders.Render(BC.Webshop.Translation.ShowDeletedEntries, null),
            DOM.Button(BC.Webshop.Translation.NewOrder,
                onClick: () => OrderForm = new(new OrderEntry(default, new(ContactInfo.Default(Local.DefaultLanguage).ToOrderContact(false), null), default, Projection<PaymentProjection>.Instance), () => OrderForm = null)));

    /// <summary>
    /// The left column shows the sidebar only when its Render returns a node. The email sidebar
    /// returns null when no template kind is left to pick, and in that case the order list shows
    /// instead. The reload callback rebuilds the form from the projection entry with the given ID.
    /// </summary>
    public VNode Render()
    {
        // Keeps only orders sold through BusinessInvoice. Canceled ones are kept only while
        // ShowDeletedOrders is ticked.
        var orders = Projection<OrderProjection>.Instance.Where(entry => entry.Order.PointOfSale == PointOfSale.BusinessInvoice && (!entry.IsCanceled || ShowDeletedOrders.Value));

        return DOM.Row(Styles.WFull & Styles.H6 & Styles.Grow,
            OrderForm?.Sidebar?.Render() != null
                ? DOM.Col(Orchestrator.OrderStyles.OrderExtenstionsWrapper,
                    DOM.Row(Orchestrator.OrderStyles.OrderExtenstionsLeft,
                        OrderForm?.Sidebar?.Render(),
                        DOM.IconButton(DOM.IconButtonType.Close, () => OrderForm!.Sidebar = null, Orchestrator.OrderStyles.CloseSidebarButton, null, styleAbsolute: true)))
                : DOM.Col(Orchestrator.TandemStyles.SearchViewContainer,
                    DOM.Fragment(orders.OrderByDescending(o => o.Submitted).Select(o => Orchestrator.Orchestrator.RenderOrderSingleColumn(o, OrderForm?.OrderID == o.OrderID, c => OrderForm = new(c, () => OrderForm = null)))))
            ,
            DOM.Col(
                OrderForm?.Render(id => OrderForm = new(ACL.ES.Projection<OrderProjection>.Instance[id], () => OrderForm = null)))
        );
    }

    private class BusinessOrderForm : Form
    {
        private readonly bool IsNewOrder;
        private readonly Action Close;
        private readonly BusinessOrderEmailForm EmailForm;
        private readonly Orchestrator.ManualPaymentForm ManualPayment;
        private readonly Orchestrator.HistoryForm History;
        private readonly OrderEntry Order;

        /// <summary>
        /// Read from the projection on every call. An unsaved new order has no entry there yet, so
        /// it counts as not canceled.
        /// </summary>
        public bool IsCanceled => ACL.ES.Projection<OrderProjection>.Instance[OrderID]?.IsCanceled ?? false;

        public FormList<BusinessInvoiceController.BusinessInvoiceOrderItemForm> OrderItems { get; }
        public Orchestrator.ContactForm Contact { get; }

        public Orchestrator.ISidebarContent? Sidebar { get; set; }

        public AggregateID<Order> OrderID { get; }

        public BusinessOrderForm(OrderEntry order, Action close) : base(false)
        {
            Order = order;
            // An order ID equal to default marks an order that has not been submitted. That flag
            // decides whether Apply submits a whole order or sends commands for each item.
            IsNewOrder = order.OrderID == default;
            OrderID = IsNewOrder ? AggregateID<Order>.Create() : order.OrderID;
            var contact = IsNewOrder ? ContactInfo.Default(Local.DefaultLanguage) : order.Order.Contact;
            Contact = Orchestrator.ContactForm.BackendConstructor(contact, IsNewOrder, () => true);
            // Only items of type BusinessInvoiceOrderItem become editable rows. Any other item
            // type on the order is filtered out here.
            OrderItems = new(() => order.OrderItems.Select(entry => entry.OrderItem).OfType<BusinessInvoiceOrderItem>().Select(i => new BusinessInvoiceController.BusinessInvoiceOrderItemForm(i)));
            EmailForm = new(this);
            ManualPayment = new(order.OrderID);
            History = new(order.OrderID);
            // Registers the contact and item subforms with the base form, so ApplyForm, HasErrors
            // and HasChanged also cover them.
            RegisterForms(Contact, OrderItems);
            Close = close;
        }

        /// <summary>
        /// The heading total adds TotalAmountNet over rows that aren't deleted. The create-invoice
        /// button is enabled only when something has changed. On a canceled order the add, create
        /// and delete buttons are hidden, and a restore button replaces the cancel button.
        /// </summary>
        public VNode Render(Action<AggregateID<Order>> reload) =>
            DOM.Col(Styles.BgWhite & Styles.Rounded & Styles.P2,
                RenderIconRow(),
                ContactSearchFlyout.RenderSelectOldCustomer(Contact, SetContact, true),
                Contact.Render(false, false),
                DOM.Fragment(OrderItems.Where(o => !o.IsDeleted.Value).Select(o => o.Render(RemoveItem))),
                !OrderItems.Any() ? null : DOM.H2(OrderItems.Where(b => !b.IsDeleted.Value).Sum(b => b.TotalAmountNet).ToCurrencyString(), Styles.MLAuto),
                DOM.Row(
                    IsCanceled ? null : DOM.Fragment(
                            DOM.Button(BC.Webshop.Translation.Add, () => OrderItems.Add(new BusinessInvoiceOrderItemForm(
                                new BusinessInvoiceOrderItem(default,
                                    null,
                                    ValueInfo.Default,
                                    DecimalQuantityInfo.Default,
                                    UnitType.Pieces,
                                    BC.Billing.Order.PriceDefinition.Net,
                                    default)))),
                            OrderItems.Any() ? DOM.Button("Create invoice".T(de: "Rechnung anlegen"), Apply, HasChanged) : null,
                            OrderItems.Any(a => a.IsSelected.Value) ? DOM.Button(BC.Webshop.Translation.Delete, () =>
                                {
                                    // Iterates over a copy, because RemoveItem may take a row out
                                    // of OrderItems while the loop is running.
                                    foreach (var s in OrderItems.ToArray())
                                        if (s.IsSelected.Value) RemoveItem(s);
                                }) : null),
                    IsNewOrder ? null :
                    !IsCanceled ? DeletionConfirmationComponent.Use(
                        message => new BatchCommand(new BC.Billing.Order.Command.RequestOrderCancellation(Order.OrderID, message)), BC.Webshop.Translation.DeleteOrder, Reset) :
                    DOM.Button(BC.Webshop.Translation.RestoreOrder, DOM.ButtonType.Outline, () => new CommandAction(new BC.Billing.Order.Command.RequestCanceledOrderRestoration(Order.OrderID), onSuccess: () =>
                    {
                        // Resets the form and then reloads it from the projection, so the buttons
                        // that depend on IsCanceled show the restored state.
                        Reset();
                        reload(Order.OrderID);
                    })))
            );

        /// <summary>
        /// Returns null when any registered field has errors, so nothing is sent.
        /// </summary>
        public CommandAction? Apply()
        {
            ApplyForm();
            if (HasErrors) return null;

            var commands = new List<IAggregateCommand>();
            // Items are built for every row, but only the new-order branch uses them. RemoveItem
            // drops rows from a new order outright, so no deleted rows remain to be submitted.
            var items = OrderItems.Select(s => s.GetNewOrderItem()).ToArray();
            var orderInfo = new OrderInfo(Contact.GetContact(), null) with { OrderType = OrderType.Default, PointOfSale = PointOfSale.BusinessInvoice };
            if (IsNewOrder)
            {
                commands.Add(new SubmitOrder(OrderID, orderInfo, items, 8, Projection<VoucherCodeProvider>.Instance));
            }
            else
            {
                // Each row decides its own command (add, cancel, change, or nothing). Rows that
                // return null add nothing to the batch.
                foreach (var item in OrderItems.ToArray())
                {
                    var command = item.GetAddRemoveChangeCommand(OrderID);
                    if (command is not null) commands.Add(command);
                }

                if (Contact.HasChanged) commands.Add(new ChangeOrderInfo(OrderID, orderInfo));
            }

            // Added in both branches, so every successful Apply also requests an invoice for the
            // order.
            commands.Add(new RequestInvoice(OrderID));

            // All commands go out as one batch. On success, Close clears the controller's open
            // form.
            return new CommandAction(new BatchCommand(commands.ToArray()), onSuccess: Close);
        }

        public VNode RenderIconRow() =>
            DOM.Row(Orchestrator.OrderStyles.IconRow,
                RenderSidebarButton(EmailForm)?.WithTooltip(BC.Webshop.Translation.Emails),
                RenderSidebarButton(ManualPayment)?.WithTooltip(BC.Webshop.Translation.Payments),
                RenderSidebarButton(History)?.WithTooltip(BC.Webshop.Translation.History),
                Orchestrator.OrderForm.RenderPrintLastInvoice(Order, this.OrderID)?.WithTooltip(BC.Webshop.Translation.PrintInvoice));

        /// <summary>
        /// A null contact is ignored. After the contact fields are filled, the email sidebar's
        /// override address is set to the new contact's email.
        /// </summary>
        public void SetContact(ContactInfo contact)
        {
            if (contact != null)
            {
                Contact.SetNewValues(contact, EmailForm.SetOverrideEmail);
                EmailForm.SetOverrideEmail(Contact.GetNewContactInfo().EMail);
            }
        }
        /// <summary>
        /// Clicking sets Sidebar, which the controller then renders in place of the order list.
        /// </summary>
        VNode? RenderSidebarButton(Orchestrator.ISidebarContent content) => DOM.IconButton(content.IconString, () => Sidebar = content, styleAbsolute: true);

        /// <summary>
        /// A row that already exists on the stored order is only marked deleted and unselected, so
        /// Apply later sends a cancellation for it. A row not yet stored is removed from the list
        /// and so produces no command.
        /// </summary>
        private void RemoveItem(BusinessInvoiceController.BusinessInvoiceOrderItemForm item)
        {
            if (!IsNewOrder && Order.OrderItems.Any(e => e.OrderItem.OrderItemID == item.OrderItemID))
            {
                item.IsSelected.Value = false;
                item.IsDeleted.Value = true;
            }
            else OrderItems.Remove(item);
        }
    }

    private class BusinessInvoiceOrderItemForm : Form<BusinessInvoiceOrderItem>
    {
        private readonly LanguagePicker Language;
        private readonly LocalizableStringEditField Text;
        private readonly EditField<decimal> Quantity;
        private readonly EditField<UnitType> Unit;
        private readonly PriceEditField SinglePriceNet;
        private readonly PriceEditField SinglePriceGross;
        private readonly EditField<decimal> VatPercent;
        private readonly bool IsNewItem;
        private readonly EditField<BC.Billing.Order.PriceDefinition> PriceDefinition;
        private readonly DateEditField DateOfService;
        /// <summary>
        /// Set while one price field is updating the other. The ValueChanged handler that fires in
        /// response then returns at once instead of writing back.
        /// </summary>
        private bool AlreadyChangingPrice;

        public AggregateID<OrderItem> OrderItemID { get; }
        public BoolEditField IsDeleted { get; private set; } = new(() => false);
        public BoolEditField IsSelected { get; } = new(() => false);

        /// <summary>
        /// Builds the complete item from the current field values, so the total follows the
        /// authoritative price side and the quantity.
        /// </summary>
        public decimal TotalAmountNet => GetNewOrderItem().ValueInfo.Amount.NetAmount;
        public BusinessInvoiceOrderItemForm(BusinessInvoiceOrderItem orderItem) : base(orderItem, false)
        {
            IsNewItem = orderItem.OrderItemID == default;
            // A new item gets its ID here, so later add commands and email selections can refer to
            // it before it is saved.
            OrderItemID = orderItem.OrderItemID == default ? AggregateID<OrderItem>.Create() : orderItem.OrderItemID;
            Language = new(Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages);
            Text = new(() => orderItem.Text, Language, ErroneousState.NoWhiteSpaceString);
            Quantity = new(() => orderItem.QuantityInfo.Quantity, decimal.Parse, GetQuantityErroneousState);
            Unit = new(() => orderItem.UnitType);
            SinglePriceNet = new(() => orderItem.QuantityInfo.SingleItemAmount.NetAmount, decimal.Parse);
            SinglePriceGross = new(() => orderItem.QuantityInfo.SingleItemAmount.GrossAmount, decimal.Parse);
            // Uses the first enabled tax rate, or 0 when there is none. Existing items keep the
            // VAT value stored on their single-item amount instead.
            var taxRate = Projection<TaxRateProjection>.Instance.FirstOrDefault(f => !f.IsDisabled)?.TaxRateInfo.TaxRate ?? 0;
            var taxRatePercent = IsNewItem ? taxRate : orderItem.QuantityInfo.SingleItemAmount.VatPercent;
            VatPercent = new(()=>taxRatePercent, decimal.Parse);
            PriceDefinition = new(()=>orderItem.PriceDefinition);
            DateOfService = new(() => orderItem.DateOfService);

            // Editing either price recomputes the other one through ApplyOtherPrice, which blocks
            // the echo back from the other field.
            SinglePriceGross.ValueChanged += (sender, e) => ApplyOtherPrice(ApplyGrossToNet, e.NewValue);
            SinglePriceNet.ValueChanged += (sender, e) => ApplyOtherPrice(ApplyNetToGross, e.NewValue);

            // A VAT change recomputes the derived price from whichever side PriceDefinition marks
            // as authoritative.
            VatPercent.ValueChanged +=
                OnTaxRateChange;
        }

        /// <summary>
        /// Only zero is rejected here. Negative quantities pass this check.
        /// </summary>
        private ErroneousState GetQuantityErroneousState(decimal value)
        {
            if (value==0)
                return new ErroneousState(true, "Quantity cannot be 0".T(de: "Anzahl kann nicht 0 sein"));
            return ErroneousState.False;
        }

        /// <summary>
        /// Returns null when the order is not in the projection yet. Otherwise: a new row that
        /// isn't deleted is added, a stored row marked deleted is cancelled, a new row that is
        /// deleted yields nothing, and a stored row yields a change only if its fields changed.
        /// </summary>
        public IAggregateCommand? GetAddRemoveChangeCommand(AggregateID<Order> orderID)
        {
            if (ACL.ES.Projection<OrderProjection>.Instance[orderID] is null)
                return null;

            if (IsNewItem && !IsDeleted.Value) return new AddOrderItem(orderID, GetNewOrderItem(), 10, ACL.ES.Projection<VoucherCodeProvider>.Instance);
            if (!IsNewItem && IsDeleted.Value) return new RequestOrderItemCancellation(orderID, OrderItemID);
            if (IsNewItem && IsDeleted.Value) return null;
            if (this.HasChanged) return new RequestOrderItemChange(orderID, GetNewOrderItem());
            return null;
        }

        /// <summary>
        /// The name dropdown offers one entry per distinct item text across all business-invoice
        /// orders, taking the first item found with each text. Picking an entry copies its text
        /// and, for business-invoice items, its unit; other item types get Pieces. The shown total
        /// is the net single price times the quantity.
        /// </summary>
        public VNode Render(Action<BusinessInvoiceOrderItemForm> remove)
        {
            var totalNet = "Total net".T(de: "Netto gesamt");
            var names = Projection<OrderProjection>.Instance
                .Where(o => o.Order.PointOfSale == PointOfSale.BusinessInvoice)
                .SelectMany(o => o.OrderItems)
                .GroupBy(o => o.OrderItem.Text)
                .Select(g => g.First());
            return DOM.Div(
                Projection<ConfigProjection>.Instance.GeneralConfig.LanguagePickerLanguages.Length == 1 ? null : Language.Render(),
                DOM.Row(Styles.BgGray100 & Styles.Rounded & Styles.P2 & Styles.MB1,
                    IsSelected.Render("", Styles.MTAuto & Styles.MBAuto),
                    DOM.Col(
                        Text.Render(BC.Webshop.Translation.Name, Styles.WFull),
                        DOM.Row(Styles.ItemsBaseline,
                            DropdownSearchComponent<OrderItemEntry>.Use("Select name".T(de: "Name auswählen"),
                                names,
                                (o, s) => SearchQuery.FromString(s).Matches(o, e => e.OrderItem.Text.ToString().Yield()),
                                o => DOM.Text(o.OrderItem.Text.ToString()),
                                o =>
                                {
                                    Text.Value = o.OrderItem.Text;
                                    Unit.Value = o.OrderItem is BusinessInvoiceOrderItem s ? s.UnitType : UnitType.Pieces;
                                }),
                            DateOfService.Render("Date of service".T(de:"Leistungsdatum"))),
                        DOM.Row(
                            Quantity.Render(BC.Webshop.Translation.Quantity, Styles.W20),
                            DOM.Div(Styles.W24 & Styles.PL2, DOM.EnumPicker(Unit, t => t.TrShort(), UnitType.Pieces.Yield())),
                            SinglePriceNet.Render("Single price - Net".T(de: "Einzelpreis - Netto"), Styles.W32, "N2"),
                            SinglePriceGross.Render("Single price - Gross".T(de: "Einzelpreis - Brutto"), Styles.W32, "N2"),
                            VatPercent.Render("Vat percent".T(de:"Steuersatz"),Styles.W20)),
                        DOM.H4($"{totalNet}: {((SinglePriceNet.Value*Quantity.Value).ToCurrencyString())}", Styles.WFit & Styles.MLAuto)),
                    DOM.IconButton(DOM.IconButtonType.Close, () => remove(this), Styles.MLAuto & Styles.MTAuto & Styles.MBAuto)));
        }

        /// <summary>
        /// Raises the flag around apply, so the ValueChanged event caused by apply returns early
        /// instead of converting back.
        /// </summary>
        private void ApplyOtherPrice(Action<decimal> apply, decimal value)
        {
            if (AlreadyChangingPrice) return;
            AlreadyChangingPrice = true;
            apply(value);
            AlreadyChangingPrice = false;
        }

        /// <summary>
        /// Marks net as the authoritative price. The VAT value is used as a fraction: net 100 with
        /// VAT 0.19 gives gross 100 × 1.19 = 119.00 after money rounding.
        /// </summary>
        private void ApplyNetToGross(decimal net)
        {
            PriceDefinition.Value = BC.Billing.Order.PriceDefinition.Net;
            SinglePriceGross.Value = PriceInfo.MoneyRounding(net * (1 + VatPercent.Value));
        }

        /// <summary>
        /// Marks gross as the authoritative price. Gross 119 with VAT 0.19 gives net 119 / 1.19 =
        /// 100.00 after money rounding.
        /// </summary>
        private void ApplyGrossToNet(decimal gross)
        {
            PriceDefinition.Value = BC.Billing.Order.PriceDefinition.Gross;
            SinglePriceNet.Value = PriceInfo.MoneyRounding(gross / (1 + VatPercent.Value));
        }

        /// <summary>
        /// Holds the flag for the whole switch, so writing the derived price does not fire the
        /// opposite conversion. An unknown PriceDefinition leaves both prices as they are.
        /// </summary>
        private void OnTaxRateChange(object sender, ValueChangedEventArgs<decimal> args)
        {
            AlreadyChangingPrice = true;
            switch (PriceDefinition.Value)
            {
                case BC.Billing.Order.PriceDefinition.Net:
                    ApplyNetToGross(SinglePriceNet.Value);
                    break;
                case BC.Billing.Order.PriceDefinition.Gross:
                    ApplyGrossToNet(SinglePriceGross.Value);
                    break;
            }
            AlreadyChangingPrice = false;
        }

        public BusinessInvoiceOrderItem GetNewOrderItem()
        {
            DecimalQuantityInfo quantityInfo = default;
            // The payment due date comes from the entry the form was built from.
            var dueDate = Orchestrator.OrderItemForm.GetDueDate(default, Entry.PaymentDueDate, true);
            // The price is built from the authoritative side so it does not pick up rounding drift
            // from the derived field. Any other PriceDefinition value falls back to net.
            var price = PriceDefinition.Value switch
            {
                BC.Billing.Order.PriceDefinition.Net => PriceInfo.FromNet(SinglePriceNet.Value, VatPercent.Value),
                BC.Billing.Order.PriceDefinition.Gross => PriceInfo.FromGross(SinglePriceGross.Value, VatPercent.Value),
                _ => PriceInfo.FromNet(SinglePriceNet.Value, VatPercent.Value)
            };
            var valueInfo = new ValueInfo(new PriceItem(Text.Value, price));
            // ApplyQuantity returns the value for the whole quantity and fills quantityInfo
            // through the ref parameter. That is why quantityInfo starts as default.
            return new BusinessInvoiceOrderItem(OrderItemID, Text.Value, valueInfo.ApplyQuantity(Quantity.Value, ref quantityInfo), quantityInfo, Unit.Value, PriceDefinition.Value, DateOfService.Value)
            {
                PaymentDueDate = dueDate,
                PointOfSaleForLastChange = PointOfSale.BusinessInvoice,
            };
        }
    }

    private class BusinessOrderEmailForm : Form, Orchestrator.ISidebarContent
    {
        private readonly BusinessOrderForm OrderForm;

        public string IconString => "fas fa-at";

        public BusinessEmailForm? CurrentEmailForm { get; private set; }

        public BusinessOrderEmailForm(BusinessOrderForm orderForm) : base(false)
        {
            OrderForm = orderForm;
            // The sidebar starts on the MyOrder kind, and OnReset returns it to that kind.
            CurrentEmailForm = new(MessageKind.MyOrder, OrderForm);
        }

        /// <summary>
        /// Does nothing when there is no current email form or it has no override field.
        /// </summary>
        public void SetOverrideEmail(string? s)
        {
            if (CurrentEmailForm?.OverrideEmail != null) CurrentEmailForm.OverrideEmail.Value = s;
        }

        public VNode? Render()
        {
            // These kinds are left out of the picker. OrderConfirmation is also left out while the
            // order is active, so it is offered only for canceled orders.
            var kinds = new HashSet<MessageKind>()
            {
                MessageKind.FirstPaymentOverdue,
                MessageKind.SecondPaymentOverdue,
                MessageKind.LastPaymentOverdue,
                MessageKind.PaymentOrderCancelReminder,
                MessageKind.OrderCancelled,
                MessageKind.FormsMissing,
                MessageKind.FormsMissingReminder,
            };
            if (!OrderForm.IsCanceled) kinds.Add(MessageKind.OrderConfirmation);
            // Offers each kind that has at least one business-email template and is not excluded,
            // sorted by kind.
            var sortedKinds = Projection<MessageTemplateProjection>.Instance
                .Where(template => template.Info.Email.IsBusinessEmail)
                .Select(template => template.Info.Kind)
                .Distinct()
                .Except(kinds)
                .OrderBy(kind => kind)
                .ToArray();
            // Returning null makes the controller show the order list instead of this sidebar.
            if (!sortedKinds.Any()) return null;
            return DOM.Div(Orchestrator.OrderStyles.ListContainer,
                DOM.Row(Orchestrator.OrderStyles.EmailRow,
                    DropdownPickerComponent<MessageKind>.Use(
                        CurrentEmailForm.Kind.T(),
                        sortedKinds,
                        kind => DOM.Text(kind.T()),
                        kind => CurrentEmailForm = new BusinessOrderEmailForm.BusinessEmailForm(kind, OrderForm))),
                CurrentEmailForm?.Render(Reset)
            );
        }
        protected override void OnReset() => CurrentEmailForm = new(MessageKind.MyOrder, OrderForm);

        public class BusinessEmailForm : Form
        {
            private readonly BusinessOrderForm OrderForm;
            public MessageKind Kind { get; }
            public EditField<string> OverrideEmail { get; }

            public BusinessEmailForm(MessageKind kind, BusinessOrderForm orderForm) : base(false)
            {
                Kind = kind;
                OrderForm = orderForm;
                // The override address starts as the contact's current email.
                OverrideEmail = new(() => OrderForm.Contact.GetNewContactInfo().EMail, s => s);
            }

            /// <summary>
            /// Creates one SendEmail with a fresh email ID for each AutomaticEmail. On success it
            /// resets this form, then runs the caller's callback; the sidebar passes its Reset,
            /// which returns it to MyOrder.
            /// </summary>
            private CommandAction SendMail(Action onSuccess)
            {
                var cmds = GetMails().Select(email => new SendEmail(AggregateID<Email>.Create(), email)).ToArray();
                return new CommandAction(new BatchCommand(cmds), onSuccess: () =>
                {
                    Reset();
                    onSuccess();
                });
            }

            /// <summary>
            /// The send button is enabled only when the contact has a non-empty email address.
            /// </summary>
            public VNode Render(Action onSuccess) =>
                DOM.Div(
                    OverrideEmail.Render(BC.Webshop.Translation.OverrideEmail),
                    DOM.Button(BC.Webshop.Translation.SendMail, () => SendMail(onSuccess), !string.IsNullOrEmpty(OrderForm.Contact.GetNewContactInfo().EMail)));

            private IEnumerable<AutomaticEmail> GetMails()
            {
                // Selected rows that aren't deleted decide the items. When none are selected,
                // every row that isn't deleted is used.
                var selectedOrderItems = OrderForm.OrderItems.Items.Where(form => form.IsSelected.Value && !form.IsDeleted.Value);
                var orderItemIDs = selectedOrderItems.Select(f => f.OrderItemID).ToArray();
                if (!orderItemIDs.Any())
                    orderItemIDs = OrderForm.OrderItems.Items.Where(form => !form.IsDeleted.Value).Select(s => s.OrderItemID).ToArray();
                var location = Projection<LocationProjection>.Instance[ScheduleType.ClubBeach]?.FirstOrDefault()?.LocationID ?? default;
                // Uses the first business-email template of the chosen kind, or the default ID
                // when there is none.
                var template = Projection<MessageTemplateProjection>.Instance[Kind].FirstOrDefault(t=>t.Info.Email.IsBusinessEmail)?.MessageTemplateID ?? default;
                var email = OrderForm.Contact.GetNewContactInfo().EMail;
                // An override that is empty or the same as the contact's address is passed on as
                // null.
                var overrideEmail = string.IsNullOrEmpty(OverrideEmail.Value) || OverrideEmail.Value == OrderForm.Contact.GetNewContactInfo().EMail ? null : OverrideEmail.Value;
                // An unknown contact language falls back to the default language.
                var language = OrderForm.Contact.GetNewContactInfo().Language == Languages.Unknown ? Local.DefaultLanguage : OrderForm.Contact.GetNewContactInfo().Language;
                // Yields exactly one email, which covers all the chosen item IDs.
                yield return new(template, Kind, email, OrderForm.OrderID, orderItemIDs, language, overrideEmail);
            }
        }

    }
}
