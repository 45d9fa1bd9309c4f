/*
 * Runs a one-product ticket shop, picking the product from the "product" argument. In appointment
 * mode the user picks a date in a calendar and then a time slot, which adds cart items for that
 * course. Otherwise a quantity field and button add plain tickets. Once the cart holds tickets,
 * totals, vouchers, remark, payment choice, terms and contact forms appear. Checkout sends one
 * batch of order, invoice, payment and scheduling commands, then starts payment. Tickets,
 * DateSelection, HideSlotSelection and Quantity are state shared by the render methods and their
 * click handlers.
 */
using System.Diagnostics.CodeAnalysis;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using static ACL.MUI.Components.CalendarComponent;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using ACL.UI.Manager;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.Billing.ProductCatalog;
using BC.Products;
using BC.Webshop.Course;
using static BC.Webshop.Course.CourseProjection;
using MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;
using static MainApp.Webshop.Controller.CustomFrontends.TakeOff.TakeOffBooking;
using Styles = ACL.NUI.Styles;
using BC.Webshop.Config;
using BC.OrderItems;
using BC.Billing.Invoice;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.CustomFrontends.TicketFrontend;

public class TicketFrontend : Form
{
    private readonly ACL.UI.React.Style MarkerStyle = ScheduleForm.GetMarkerStyle();
    private readonly FormList<TicketBase> Tickets;
    private readonly EditField<int> Quantity;
    private readonly EditField<string> Remark;
    private readonly FrontendForms.PaymentSelectionForm PaymentSelectionForm;
    private readonly FrontendForms.TosForm TosForm;
    /// <summary>
    /// True when no product matches the argument, or when its empty template gives no order item.
    /// In that case Render shows nothing.
    /// </summary>
    private readonly bool NoProduct;
    private readonly bool IsAppointmentBooking;
    /// <summary>
    /// The empty cart item matched in the constructor. In appointment mode it supplies the course
    /// type, date selectability and the GetCartItem factory for slots.
    /// </summary>
    private readonly TicketBase? ResultingTicketTemplate;
    protected readonly FrontendForms.ContactOrAccountForm ContactOrAccount = new(FrontendForms.ContactOrAccountForm.FormType.Login);
    private readonly DateEditField DateSelection;
    /// <summary>
    /// Set once a slot has been picked so the slot list collapses. Cleared again when a new date is
    /// clicked.
    /// </summary>
    private bool HideSlotSelection = false;

    private decimal TotalAmount => GetTotalAmount();
    public FrontendForms.PriceAdjustingItemsForm PriceAdjustingItemsForm { get; }

    /// <summary>
    /// These three objects serve only as identities for WithKey and UIContext.ScrollTo, so a
    /// handler can scroll to a section.
    /// </summary>
    private readonly object SlotsKey = new object();
    
    private readonly object CartKey = new object();
    private readonly object CalendarKey = new object();

    public TicketFrontend() : base(true)
    {
        Quantity = new EditField<int>(() => 1, int.Parse, ErroneousState.NoLower1Number);
        Remark = new EditField<string>(() => null, s => s, null);
        Tickets = new FormList<TicketBase>(() => []);
        PaymentSelectionForm = new FrontendForms.PaymentSelectionForm(Projection<ConfigProjection>.Instance.PaymentConfig.GetEnabledEnginePaymentHandlingTypes(false).ToArray());
        TosForm = new FrontendForms.TosForm();
        PriceAdjustingItemsForm = new FrontendForms.PriceAdjustingItemsForm();
        // The template is probed with a default person ID only to learn whether an order item can
        // be built at all.
        NoProduct = !TryGetCorrectTicket(out var ticket) || ticket?.GetOrderItem(default) == null;
        ResultingTicketTemplate = ticket;
        IsAppointmentBooking = ticket is IAppointmentCartItem { IsAppointmentBooking: true };
        DateSelection = new DateEditField(() => default, null);

        RegisterForms(PaymentSelectionForm, TosForm, ContactOrAccount, PriceAdjustingItemsForm);
    }

    /// <summary>
    /// Reads the "product" argument and takes the first product valid today whose identity matches
    /// it ignoring case. Products with blank identities are skipped. The match is mapped to a new,
    /// empty cart item of its type; an unlisted product type gives false. Every call makes a fresh
    /// instance, so each added ticket is a separate object.
    /// </summary>
    protected bool TryGetCorrectTicket([NotNullWhen(true)] out TicketBase? ticket)
    {
        ticket = null;
        var productIdentity = BaseBooking.GetArg("product");
        var correctProductEntry = Projection<ProductCatalogProjection>.Instance.GetAllValidProducts(Time.Today).FirstOrDefault(w =>
            w.Product is IIdentityProduct identityProduct &&
            !string.IsNullOrWhiteSpace(identityProduct.ProductIdentity) &&
            string.Equals(identityProduct.ProductIdentity, productIdentity, StringComparison.OrdinalIgnoreCase));
        
        if (correctProductEntry == null)
        {
            return false;
        }
        
        ticket = correctProductEntry.Product switch
        {
            SportJumpProduct sportJumpProduct => new SportJumpCartItem(),
            SpecialtyJumpProduct specialtyJumpProduct => new SpecialtyJumpCartItem(),
            AffJumpProduct affJumpProduct => new AffCourseCartItem(),
            TandemInstructorTrainingJumpProduct tandemInstructorTrainingJumpProduct => new TandemInstructorTrainingCartItem(),
            UnlimitedSportJumpsProduct unlimitedSportJumpsProduct => new UnlimitedSportJumpCartItem(),
            _ => null
        };

        return ticket != null;
    }

    AggregateID<BC.Person.Person> GetPersonID() => ContactOrAccount.GetPersonID();

    public VNode? Render()
    {
        // A ticket without a product would break the order item and total calculations, so the
        // whole form is suppressed then.
        if (NoProduct || Tickets.Any(a => a.Product == null))
        {
            return null;
        }

        
        // The remark box is shown if at least one ticket in the cart allows a customer remark.
        var disableCustomerRemark = !Tickets.Any(t => t.AllowCustomerRemark);
        
        // Tickets are grouped by product, and all groups must be undiscountable. A null product or
        // a missing ProductInfo counts as undiscountable.
        var allProductsUndiscountable = Tickets.GroupBy(g => g.Product).All(p => p.Key?.Product.ProductInfo?.UnDiscountable ?? true);
        // The Quantity field appears only in the non-appointment branch. The cart-dependent
        // sections appear only once Tickets has an item.
        return Col(Styles.ItemsCenter & Styles.MaxWMd & Styles.WFull,
            IsAppointmentBooking
                ? Fragment(
                    RenderAppointmentBooking(),
                    RenderAvailableTimeSlots()
                )
                : Fragment(
                    Quantity.Render(BC.Webshop.Translation.Quantity, BasicStyles.W28C),
                    Div(CartStyles.CheckoutButton & CartStyles.ButtonBackground & MarkerStyle, AddTickets, BC.Webshop.Translation.AddTickets)
                ),
            Fragment(Tickets.Select(t => t.Render(ticket => Tickets.Remove(ticket)))),
            Tickets.Any() ? Fragment(
                PriceAdjustingItemsForm.Render(allProductsUndiscountable),
                FrontendForms.RenderTotalAmount(Tickets.Select(t => t.GetOrderItem(GetPersonID())).WhereNotNull(), TotalAmount, MarkerStyle, PriceAdjustingItemsForm.GetVoucherPaymentEntries()),
                disableCustomerRemark ? null : Remark.RenderTextArea(InternationalString.T("Order comment", "Orderkommentar"), Styles.W96 & NUI.Styles.BgGray50 & NUI.Styles.Rounded),
                PaymentSelectionForm.Render(MarkerStyle, !Tickets.Any()),
                TosForm.Render(Tickets.Any(), MarkerStyle),
                ContactOrAccount.Render(),
                RenderButtons()) : null);
    }

    /// <summary>
    /// The quantity is handed to EntryIsSelectable, which filters both the calendar's days and the
    /// search for the first bookable date.
    /// </summary>
    VNode? RenderAppointmentBooking(int quantity = 1)
    {
        if (!IsAppointmentBooking || ResultingTicketTemplate is not IAppointmentCartItem appointmentCartItem)
        {
            return null;
        }

        // Only two customers get a custom calendar part renderer. Any other customer passes null
        // and gets the component's default.
        CalendarPartRenderer? calendarPartRenderer = Application<Application>.Instance.Customer switch
        {
            Customers.AlvaTro => new TandemSkyDive.EvtaroCalendarPartRenderer(),
            Customers.TakeOff => new TakeOffCalendarPartRenderer(),
            _ => null
        };

        // Searches forward from today for up to 36 months. The result is passed to the calendar so
        // it can open on the first date that has slots.
        var firstDate = BaseBooking.GetFirstDateWithSlots(
            appointmentCartItem.EntryIsSelectable(quantity),
            Time.Today,
            maxMonths: 36);

        var headline = Projection<ConfigProjection>.Instance.UiFrontendConfig.Headlines.AppointmentDate;
        return Div(CartStyles.CalendarWrapper & MarkerStyle,
            H3(headline, CartStyles.Headline & MarkerStyle),
            Use(
                    appointmentCartItem.EntryIsSelectable(quantity),
                    date => date == DateSelection.Value,
                    date =>
                    {
                        // Clearing HideSlotSelection makes the slot list visible again after an
                        // earlier pick. The scroll then brings that list into view.
                        HideSlotSelection = false;
                        DateSelection.Value = date;
                        UIContext.ScrollTo(SlotsKey, UI.React.FocusFlags.None);
                    },
                    calendarPartRenderer,
                    firstDate
                )
                .WithKey(CalendarKey)
        );
    }



    /// <summary>
    /// Lists the courses of the template's course type on the selected date, ordered by start time.
    /// Each slot gets the cart's current appointment items so it can subtract places already taken
    /// locally.
    /// </summary>
    VNode? RenderAvailableTimeSlots()
    {
        if (ResultingTicketTemplate is not IAppointmentCartItem appointmentCartItem)
        {
            return null;
        }

        var courseTimeSlots = Projection<CourseProjection>
            .Instance
            .GetCourses(DateSelection.Value, appointmentCartItem.CourseType)
            .OrderBy(s => s.FirstLocalDateTime)
            .Select(s => new UICourseTimeSlot(s.CourseID, s.FirstLocalDateTime,
                Tickets.OfType<IAppointmentCartItem>(), s.AvailableCapacity))
            .ToArray();

        var headline = Projection<ConfigProjection>.Instance.UiFrontendConfig.Headlines.AppointmentTime;
        
        // Nothing is shown after a slot has been picked or when no course runs on the chosen date.
        if (DateSelection == null || HideSlotSelection || courseTimeSlots.Length == 0)
        {
            return null;
        }
        
        return Fragment(
            H3(headline, CartStyles.Headline & MarkerStyle),
            WrappingRow(CartStyles.QuantityTimeRowSingleSlot,
                Fragment(courseTimeSlots
                    .Select(s =>
                        s.RenderSingleSlot(ts =>
                        {
                            // Adds Quantity.Value separate cart items for the same course and
                            // time. For example, with a quantity of 2 the cart gains two items for
                            // that slot. Afterwards the view scrolls to the cart, the slot list is
                            // hidden and the quantity is set back to 1.
                            for (int i = 0; i < Quantity.Value; i++)
                                Tickets.Add(appointmentCartItem.GetCartItem(ts.DateTime, ts.CourseID));

                            UIContext.ScrollTo(CartKey, UI.React.FocusFlags.None);
                            HideSlotSelection = true;
                            Quantity.Value = 1;
                        }))
                )
            )
        ).WithKey(SlotsKey);
    }

    /// <summary>
    /// Builds one new ticket per unit of quantity via TryGetCorrectTicket, so quantity 3 adds three
    /// distinct items. Quantity.Reset returns the field to its initial value of 1.
    /// </summary>
    private void AddTickets()
    {
        for (int i = 0; i < Quantity.Value; i++)
        {
            if (TryGetCorrectTicket(out var ticket))
            {
                Tickets.Add(ticket);
            }
        }
        Quantity.Reset();
    }

    /// <summary>
    /// The checkout button appears only when the cart has tickets, and clicking it runs Apply.
    /// </summary>
    protected virtual VNode? RenderButtons()
    {
        if (!Tickets.Any())
        {
            return null;
        }

        return Div(CartStyles.CheckoutButton & CartStyles.ButtonBackground & MarkerStyle, Apply, BC.Webshop.Translation.Checkout);
    }

    /// <summary>
    /// AvailableSpace is the course capacity minus cart items whose DateTime equals this slot's.
    /// For example, a capacity of 4 with one matching item in the cart gives 3. Only the time is
    /// compared, not the course ID.
    /// </summary>
    public record UICourseTimeSlot(AggregateID<Course> CourseID, LocalDateTime DateTime, IEnumerable<IAppointmentCartItem> ExistingItems, int AvailableSpaceInSlot)
    {
        public bool HasSpace => AvailableSpace() > 0;

        private int QuantityUsedLocally() => ExistingItems.Where(w => w.DateTime == DateTime).Count();

        public int AvailableSpace() => AvailableSpaceInSlot - QuantityUsedLocally();
        
        public VNode RenderSingleSlot(Action<UICourseTimeSlot> selectTimeSlot)
            => Text(
                DateTime.Time.ToShortTimeString(),
                CartStyles.QuantityTimeChildSingleSlot & ScheduleForm.GetMarkerStyle(),
                () => selectTimeSlot(this)
            );
    }


    /// <summary>
    /// Returns null, meaning no action, unless the form has no errors, login or contact is valid
    /// and the terms are accepted.
    /// </summary>
    private CommandAction Apply()
    {
        ApplyForm();
        if (!HasErrors && ContactOrAccount.IsLoginOrContactOK() && TosForm.TosAccepted.Value)
        {
            List<IAggregateCommand> commands = [];

            var customer = ContactOrAccount.GetContact();
            var orderInfo = new OrderInfo(customer, new RegisteredPersonExtraOrderInfo(GetPersonID()))
            {
                PointOfSale = PointOfSale.OnlineShop
            };

            // The same person ID goes to every order item, so all tickets are booked for the
            // logged-in or contact person.
            var ticketOrderItems = Tickets.Select(t => t.GetOrderItem(GetPersonID())).ToArray();
            var orderId = AggregateID<Order>.Create();
            var submitOrderCommand = new SubmitOrder(orderId, orderInfo, ticketOrderItems, OrderSource.Tickets,
                Projection<VoucherCodeProvider>.Instance);
            commands.Add(submitOrderCommand);

            var requestInvoiceCommand = new RequestInvoice(orderId);
            commands.Add(requestInvoiceCommand);

            var paymentId = AggregateID<BC.Billing.Payment.Payment>.Create();
            var valueOrderItems = ticketOrderItems.OfType<IValueOrderItem>();
            decimal amount = 0;
            decimal deposits = 0;
            // A deposit item adds only its deposit to the charged amount, and the deposit is also
            // tallied separately. Other items add their full gross amount. For example, a 300 item
            // with a 100 deposit plus a 50 item gives amount 150 and deposits 100.
            foreach (var orderItem in valueOrderItems)
            {
                if (orderItem is INeedDeposit needDepositOrderItem && needDepositOrderItem.NeededDepositAmount > 0)
                {
                    amount += needDepositOrderItem.NeededDepositAmount;
                    deposits += needDepositOrderItem.NeededDepositAmount;
                }
                else
                {
                    amount += orderItem.ValueInfo.Amount.GrossAmount;
                }
            }

            var paymentInfo = new EnginePaymentInfo(
                orderId,
                amount,
                PaymentSelectionForm.PaymentHandling.Value,
                deposits
            );
            var requestPaymentCommand = new RequestPayment(paymentId, paymentInfo);
            commands.Add(requestPaymentCommand);


            // Scheduling commands come after the order, invoice and payment commands in the batch.
            // Items that return no command are dropped.
            var schedulingCommands = Tickets.OfType<IAppointmentCartItem>()
                .Select(a => a.GetSchedulingCommand(orderId))
                .WhereNotNull();
            commands.AddRange(schedulingCommands);
            // The continuation starts payment with the same payment ID and amount. It passes the
            // latest invoice number for the order, or null if the invoice projection has no entry.
            return new CommandAction(
                new BatchCommand(commands.ToArray()),
                null,
                () => StartPaymentHelper.StartPayment(paymentId, amount, ContactOrAccount.GetContact(), PaymentSelectionForm.PaymentHandling.Value, Projection<InvoiceProjection>.Instance[orderId]?.LatestEntry.Info.Number));
        }

        return null;
    }

    /// <summary>
    /// Sums the full gross amounts of billable tickets without deducting deposits. This displayed
    /// total can therefore be higher than the amount Apply charges: 350 instead of 150 in the
    /// deposit example above.
    /// </summary>
    private decimal GetTotalAmount()
    {
        var billableItems = Tickets.Select(t => t.GetOrderItem(GetPersonID()))
            .WhereNotNull()
            .OfType<IValueOrderItem>();

        return billableItems.Sum(i => i.ValueInfo.Amount.GrossAmount);
    }
}
