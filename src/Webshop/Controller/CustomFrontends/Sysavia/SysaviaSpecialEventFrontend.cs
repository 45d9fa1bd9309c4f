/*
 * Registers the logged-in or supplied person for a special event and turns the selection into one
 * batch that submits the order, requests an invoice and requests an invoice-handled payment. Once
 * that batch is built, a follow-up action starts the payment for the same payment ID and amount.
 * The order items are the event's registration fee followed by the items of each selected product
 * form. The nested product form builds those items according to the product type, and each item's
 * person is resolved through the frontend's person lookup at the moment it is built.
 */
using System.Linq;
using ACL.ES;
using ACL.MQ;
using ACL.Sys;
using ACL.UI.Manager;
using ACL.UI.React;
using BC.Billing.CashRegister;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.Payment;
using BC.Billing.Payment.Command;
using BC.Billing.ProductCatalog;
using BC.OrderItems;
using BC.Person;
using BC.Products;
using BC.SpecialEvent;
using BC.Webshop;
using BC.Webshop.Config;
using MainApp.Controller;
using ACL.MUI;

namespace MainApp.Webshop.Controller.CustomFrontends.Sysavia;

internal class SysaviaSpecialEventFrontend : BaseSpecialEventFrontend
{
    /// <summary>
    /// This is null when the parameterless constructor is used, and GetPersonID then falls back to
    /// Login.GetPersonID().
    /// </summary>
    private readonly Func<AggregateID<Person>> _GetPersonID;

    // ---------------------------------------- Constructors ----------------------------------------

    public SysaviaSpecialEventFrontend() : base(GetEventArgument())
    {
    }

    public SysaviaSpecialEventFrontend(AggregateID<SpecialEvent> id, Func<AggregateID<Person>> getPersonID)
        : base(id)
    {
        _GetPersonID = getPersonID;
    }

    // ---------------------------------------- Specialisations ----------------------------------------

    private AggregateID<Person> GetPersonID() => _GetPersonID?.Invoke() ?? Login.GetPersonID();

    private static string GetEventArgument()
    {
        IArguments embedArgs = BaseSession<Session>.Instance.StartupInfo.AppContainerArguments;
        IArguments args = BaseSession<Session>.Instance.StartupInfo.Arguments;

        // Arguments from the embedding container win over plain startup arguments; if neither has
        // the key, the result is null.
        return embedArgs["specialevent"] ?? args["specialevent"];
    }

    // ------------------------------------------------------------------------------------------------
    // Overrides
    // ------------------------------------------------------------------------------------------------

    protected override bool UseNetPrices => true;

    /// <summary>
    /// A method group is passed rather than a resolved ID, so each order item asks for the person
    /// when it is built.
    /// </summary>
    protected override EventProductForm GetProductForm(EventProduct eventProduct)
        => new SysaviaEventProductForm(eventProduct, GetPersonID);

    protected override string ToCurrencyString(decimal value) => value.ToCurrencyString();

    protected override CommandAction Apply()
    {
        ApplyForm();

        // Errors stay visible from the first apply attempt onward, even when one of the checks
        // below aborts this attempt.
        if (!ShowErroneousState)
            ShowErroneousState = true;

        // Returning null issues no command, so nothing is ordered unless the form is valid, login
        // or contact data is complete and the terms are accepted.
        if (HasErrors
            || !Login.IsLoginOrContactOK()
            || !TosAccepted
            ) return null;

        List<IAggregateCommand> commands = [];

        // create order
        OrderInfo orderInfo = new(Login.GetContact(), new RegisteredPersonExtraOrderInfo(GetPersonID()))
        {
            OrderType = OrderType.Normal,
            PointOfSale = PointOfSale.Webshop,
            Remarks = Remark.Value
        };
        // The items are computed once and used for both the order and the payment amount, so the
        // charged sum matches the submitted items.
        var totalOrderItems = GetResultingItems();

        // The ID is created locally so that the invoice and payment commands in the same batch can
        // refer to the order before it exists.
        var orderID = AggregateID<Order>.Create();
        commands.Add(new SubmitOrder(orderID, orderInfo, totalOrderItems, StockOperationHandlingType.Stock,
            Projection<VoucherCodeProvider>.Instance));

        commands.Add(new RequestInvoice(orderID));

        // start payment
        var paymentID = AggregateID<Payment>.Create();
        // Only items implementing IValueOrderItem count, and their gross amounts are summed; for
        // example, a fee of 100 plus a ticket of 250 gives 350.
        var amount = totalOrderItems.OfType<IValueOrderItem>().Sum(v => v.ValueInfo.Amount.GrossAmount);

        const EnginePaymentHandlingType handlingType = EnginePaymentHandlingType.Invoice;
        var enginePayment = new EnginePaymentInfo(orderID, amount, handlingType);
        commands.Add(new RequestPayment(paymentID, enginePayment));

        // The commands keep the order in which they were added: order, then invoice, then payment.
        var batchCommand = new BatchCommand(commands.ToArray());
        // The follow-up action reuses the payment ID and amount from above and reads the invoice
        // number by order ID; it passes null when the projection has no invoice for the order.
        return new CommandAction(batchCommand, null,
            // ReSharper disable once AccessToModifiedClosure since it is only read
            () => StartPaymentHelper.StartPayment(paymentID, amount,
                Login.GetContact(), handlingType,
                Projection<InvoiceProjection>.Instance[orderID]?.LatestEntry.Info.Number));
    }

    /// <summary>
    /// The registration fee item always comes first, priced with GetCurrentPrice(0); after it come
    /// the items of each selected form, in form order.
    /// </summary>
    public OrderItem[] GetResultingItems()
    {
        return EventProductForms.Where(f => f.Selected.Value).SelectMany(f => f.GetResultingOrderItems())
            .Prepend(new SpecialEventOrderItem(AggregateID<OrderItem>.Create(), SpecialEventEntry.Info.Title, default,
                new ValueInfo(SpecialEventEntry.Info.RegistrationFee.GetCurrentPrice(0)), SpecialEventEntry.SpecialEventID))
            .ToArray();
    }

    /// <summary>
    /// Builds the order items for one event product, choosing a builder by product type and
    /// applying the entry's inclusion option to the price.
    /// </summary>
    private class SysaviaEventProductForm : EventProductForm
    {
        private readonly Func<AggregateID<Person>> GetPersonID;

        private readonly CharacteristicsSelection CharacteristicsSelection;

        public SysaviaEventProductForm(EventProduct eventProduct, Func<AggregateID<Person>> getPersonID) : base(eventProduct)
        {
            GetPersonID = getPersonID;
            // Only characteristics products get a selection; otherwise the field stays null, and
            // RenderAdditionalContent and GetCharacteristicsValue then use no characteristics.
            if (ProductEntry?.Product is ICharacteristicsProduct c)
                CharacteristicsSelection = new CharacteristicsSelection(c.CharacteristicsInfo);

            RegisterForms([CharacteristicsSelection]);
        }

        // ------------------------------------------------------------------------------------------------
        // Overrides
        // ------------------------------------------------------------------------------------------------

        public override VNode RenderAdditionalContent()
        {
            return CharacteristicsSelection?.Render();
        }

        public override IEnumerable<OrderItem> GetResultingOrderItems()
        {
            // product has already been instantiated?
            if (Entry.OrderItemBlueprint is PersonTicketOrderItem blueprint)
            {
                // A prebuilt ticket is copied with a fresh ID and the current person, and its
                // value is scaled by the quantity, so this branch yields exactly one item.
                var personTicketOrderItem = blueprint with
                {
                    OrderItemID = AggregateID<OrderItem>.Create(), PersonID = GetPersonID.Invoke(),
                    ValueInfo = blueprint.ValueInfo.ApplyQuantity(Quantity.Value, out var quantityInfo),
                    QuantityInfo = quantityInfo
                };

                yield return personTicketOrderItem;
            }
            else
            {
                Product product = ProductEntry?.Product;

                // A missing product or a quantity below 1 produces no items.
                if (product is null || Quantity.Value < 1)
                    yield break;

                // Product types not listed here produce no items.
                IEnumerable<OrderItem> items = product switch
                {
                    JumpProductInfo jumpInfo => GetTandemTickets(jumpInfo),
                    SimpleProductInfo simple => GetSimpleOrderItems(simple),
                    SimpleCodeProductInfo simpleCode => GetSimpleCodeOrderItems(simpleCode),
                    AffJumpProduct course => GetCourseOrderItems(course, GetPersonID),
                    _ => []
                };
                foreach (var item in items)
                    yield return item;
            }
        }

        private IEnumerable<TandemTicketOrderItem> GetTandemTickets(JumpProductInfo jumpInfo)
        {
            var config = Projection<ConfigProjection>.Instance.GeneralConfig;

            var altitudes = jumpInfo.Altitudes;
            // The entry matching the configured default altitude is preferred. On no match,
            // FirstOrDefault returns a default entry whose altitude value is 0, which triggers the
            // fallback to the first listed altitude. For example, with 3000 and 4000 listed, a
            // default of 4000 picks 4000, and a default of 5000 picks 3000.
            var altitude = altitudes.FirstOrDefault(f => f.Altitude.Value == config.DefaultAltitude).Altitude;
            if (altitude.Value == 0)
                altitude = altitudes.FirstOrDefault().Altitude;

            // Without a jump price for that altitude, no tickets are produced.
            if (!PriceHelperBC.TryGetJumpPrice(jumpInfo, altitude, out var singlePrice))
                yield break;

            // Each ticket is a single unit at the single price, so a quantity of 3 yields three
            // tickets priced singly, or at ValueInfo.Default when the entry is included free.
            var price = Entry.IncludeOption != IncludeOption.Included_Otherwise_Free
                ? new ValueInfo(new PriceItem(Title, singlePrice))
                : ValueInfo.Default;

            foreach (var _ in Enumerable.Range(0, Quantity.Value))
                yield return new TandemTicketOrderItem(AggregateID<OrderItem>.Create(), Title, ProductEntry?.ProductID ?? default, price, CodeInfo.Default,
                    default, default,
                    0, new TandemInfo(CameraPackageInfo.Default, altitude, jumpInfo.TandemLevel, default));
        }

        private IEnumerable<SimpleOrderItem> GetSimpleOrderItems(SimpleProductInfo info)
        {
            // One item carries the whole quantity, folded into its value and quantity info by the
            // price helper.
            var valueInfo = GetCharacteristicsValue(info.Price, out var cInfo, out var quantityInfo);

            yield return new SimpleOrderItem(AggregateID<OrderItem>.Create(), Title, ProductEntry?.ProductID ?? default
                , cInfo ?? new CharacteristicsInfo(null), valueInfo, quantityInfo);
        }

        private IEnumerable<SimpleCodeOrderItem> GetSimpleCodeOrderItems(SimpleCodeProductInfo info)
        {
            // The quantity info is dropped here, because the code order item has no field for it.
            var valueInfo = GetCharacteristicsValue(info.Price, out var cInfo, out _);

            yield return new SimpleCodeOrderItem(AggregateID<OrderItem>.Create(), Title, ProductEntry?.ProductID ?? default
                , cInfo ?? new CharacteristicsInfo(null), valueInfo, BC.Billing.Order.CodeInfo.Default);
        }

        private IValueInfo GetCharacteristicsValue(ProductPrice basePrice, out CharacteristicsInfo cInfo, out IntegerQuantityInfo quantityInfo)
        {
            cInfo = CharacteristicsSelection?.GetInfo();
            // This default of 1 at zero price stays in place for free included entries, which
            // report quantity 1 whatever the form's quantity.
            quantityInfo = new IntegerQuantityInfo(1, PriceInfo.Zero);

            if (Entry.IncludeOption is IncludeOption.Included_Otherwise_Free)
                return ValueInfo.Default;

            return Manifest.PriceHelper.GetValue(Quantity.Value, basePrice, cInfo, null, out quantityInfo);
        }

        private IEnumerable<AffJumpOrderItem> GetCourseOrderItems(AffJumpProduct info, Func<AggregateID<Person>> getPersonID)
        {
            // The levels and price come from the course product; free included entries replace the
            // price with ValueInfo.Default. One item is created per unit, each priced for quantity
            // 1 and tied to the person resolved at that moment.
            var levels = TrainingLevelOrderItemPart.GetLevels(info, 0, null, null, out var price);
            price = Entry.IncludeOption is IncludeOption.Included_Otherwise_Free
                ? ValueInfo.Default
                : price;

            foreach (var _ in Enumerable.Range(0, Quantity.Value))
                yield return new AffJumpOrderItem(AggregateID<OrderItem>.Create(), Title, ProductEntry?.ProductID ?? default,
                    price.ApplyQuantity(1, out var quantity), 0, quantity, levels, getPersonID.Invoke());
        }
    }
}
