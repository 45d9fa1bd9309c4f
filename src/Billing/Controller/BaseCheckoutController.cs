/*
 * Runs a point-of-sale checkout: products picked from the quick-select panel become cart items,
 * which sit beside preconfigured order items that subclasses add, and a payment form completes the
 * sale. Through ICheckoutEnvironment, the payment side reads the payable and deposit totals, the
 * error state, the selected cash register and OrderCreation. OrderCreation's strategy calls
 * GetSubmitOrderCommand to turn the current items into a SubmitOrder. ResetPaymentForm clears both
 * item lists and rebuilds the order strategy, tip form and payment form. The nested cart item
 * types let subclasses model quantities, discounts or a manually entered price.
 */
using BC;
using BC.Billing.CashRegister;
using BC.Billing.Invoice;
using BC.Billing.Order.Command;
using BC.Billing.ProductCatalog;
using MainApp.Billing.Style;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using ACL.ES;
using ACL.MQ;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.UI.React;
using BC.Billing.Order;
using System.Diagnostics.CodeAnalysis;

namespace MainApp.Billing.Controller;

internal abstract class BaseCheckoutController : ICheckoutEnvironment {
    private readonly ProductQuickSelectController Products = new();
    private readonly List<BC.Billing.Order.OrderItem> PreconfiguredOrderItems = [];
    private readonly List<BaseCartItem> Cart = [];
    private IPaymentForm CurrentPaymentForm;

    protected abstract CashRegisterModule CashRegisterSelection { get; }
    public abstract string ToCurrencyString(decimal value);
    public abstract AggregateID<BC.Billing.Account.Account> AccountID { get; }
    protected abstract PointOfSale OrderPointOfSale { get; }
    protected abstract IPaymentSettingsProvider GetPaymentSettingsProvider();
    protected abstract BaseCartItem? ProductToCartItem(AggregateID<Product> productID);
    protected abstract OrderContactInfo GetOrderContact();

    public BaseCheckoutController() {
        // InitPaymentForm calls the virtual CreatePaymentForm and the abstract
        // GetPaymentSettingsProvider here. Their overrides therefore run before a derived
        // constructor body has set its own fields.
        InitPaymentForm();
    }

    [MemberNotNull(nameof(OrderCreation), nameof(TipForm), nameof(CurrentPaymentForm))]
    private void InitPaymentForm() {
        OrderCreation = new CreatingOrderStrategy(GetSubmitOrderCommand);
        TipForm = new TipFrontDeskForm();
        CurrentPaymentForm = CreatePaymentForm();
    }

    protected virtual IPaymentForm CreatePaymentForm() {
        return new PaymentForm(GetPaymentSettingsProvider(), this);
    }

    /// <summary>
    /// Nothing from the previous sale carries over, because every per-sale object is replaced.
    /// OnReset runs last so subclasses can clear their own state.
    /// </summary>
    private void Reset() {
        PreconfiguredOrderItems.Clear();
        Cart.Clear();
        InitPaymentForm();
        OnReset();
    }

    /// <summary>
    /// A non-null RenderExtraSelections replaces the cash register picker. The quantity, discount
    /// and manual price parts appear only for items implementing the matching type; otherwise the
    /// as-casts give null. When IsProductSelectable is false, Products.Render gets null and there
    /// is no add callback.
    /// </summary>
    public VNode Render() => DOM.Row(CheckoutStyles.CheckoutContainer,
        DOM.Div(CheckoutStyles.CartPartContainer,
            RenderExtraSelections() ?? CashRegisterSelection.Render(),
            DOM.Div(CheckoutStyles.CartPart,
                DOM.Fragment(PreconfiguredOrderItems.Select(item => DOM.Row(CheckoutStyles.OrderItem,
                        RenderPreconfiguredOrderItem(item),
                        DOM.Text((item as IValueOrderItem)?.ValueInfo.Amount.GrossAmount.ToCurrencyString(), (ACL.UI.React.Style?)null),
                        DOM.DeleteButton(() => PreconfiguredOrderItems.Remove(item))))),
                DOM.Fragment(Cart.Select(item => DOM.Row(CheckoutStyles.OrderItem,
                    item.Render(),
                    DOM.Col(
                        DOM.Row(CheckoutStyles.DeleteBtnPriceRow,
                            (item as QuantityCartItem)?.RenderQuantity(),
                            DOM.Text(item.CurrentPrice.GrossAmount.ToCurrencyString(), CheckoutStyles.SinglePrice),
                            DOM.DeleteButton(() => Cart.Remove(item))),
                        (item as IDiscountableCartItem)?.ModificationForm.Render(),
                        (item as IManualPriceCartItem)?.ManualPriceForm.Render())))),
                CurrentPaymentForm?.Render())),
        DOM.Div(CheckoutStyles.PickerPart,
            Products.Render(IsProductSelectable ? AddToCart : null)));

    private void AddToCart(AggregateID<Product> productID) {
        // ProductToCartItem may return null, and the overload below then adds nothing.
        AddToCart(ProductToCartItem(productID));
    }

    protected void AddToCart(BaseCartItem? item) {
        if (item != null) Cart.Add(item);
    }

    protected void AddPreconfiguredOrderItem(OrderItem orderItem)
        => PreconfiguredOrderItems.Add(orderItem);
    /// <summary>
    /// The default only logs an error, so subclasses that call AddPreconfiguredOrderItem need to
    /// override this.
    /// </summary>
    protected virtual VNode? RenderPreconfiguredOrderItem(OrderItem orderItem) => Log.Error<VNode>("not implemented");

    private SubmitOrder GetSubmitOrderCommand() {
        OrderInfo info = new OrderInfo(GetOrderContact(), GetExtraInfo())
        {
            PointOfSale = OrderPointOfSale
        };
        // Preconfigured items come first, then each cart item's order items, flattened in cart
        // order.
        OrderItem[] items = PreconfiguredOrderItems.Concat(Cart.SelectMany(i => i.GetOrderItems())).ToArray();
        // The strategy calls this through a delegate, so each call builds the items afresh and
        // gets a new order ID.
        AggregateID<BC.Billing.Order.Order> orderID = AggregateID<BC.Billing.Order.Order>.Create();
        return new(orderID, info, items, 10, Projection<VoucherCodeProvider>.Instance);
    }

    /// <summary>
    /// Example: a preconfigured item payable now at 20, plus cart items at 5 and 7.5, gives 32.5.
    /// DepositAmount counts only items implementing INeedDeposit.
    /// </summary>
    public decimal PayableAmount => PreconfiguredOrderItems.Sum(i => i.GetImmediatelyPayableAmount()) 
                                    + Cart.Sum(i => i.PayableAmount);
    public decimal DepositAmount => PreconfiguredOrderItems.OfType<INeedDeposit>().Sum(d => d.NeededDepositAmount)
                                    + Cart.Sum(i => i.DepositAmount);
    void ICheckoutEnvironment.ResetPaymentForm() => Reset();

    /// <summary>
    /// Only cart items are checked, so preconfigured items never make this true. A subclass can
    /// still block submission through IsSubmittable.
    /// </summary>
    public bool HasErrors => Cart.Any(i => i.HasErrors) || !IsSubmittable;

    public OrderCreationStrategy OrderCreation { get; private set; }
    public ITipForm TipForm { get; private set; }
    AggregateID<CashRegister> ICheckoutEnvironment.CashRegisterID => CashRegisterSelection.SelectedCashRegisterID;

    protected virtual bool IsCancelable => false;
    protected virtual bool IsSubmittable => true;
    protected virtual bool IsProductSelectable => true;
    protected virtual void OnReset() {}
    protected virtual VNode? RenderExtraSelections() => null;
    protected virtual IExtraOrderInfo? GetExtraInfo() => null;

    protected abstract class BaseCartItem {
        public abstract VNode Render();
        public abstract IEnumerable<OrderItem> GetOrderItems();
        protected AggregateID<Product> ProductID { get; }
        protected AggregateID<OrderItem> OrderItemID { get; }
        /// <summary>
        /// Sums the amounts of the order items that carry a value. It rebuilds them from
        /// GetOrderItems on every read, as PayableAmount and DepositAmount also do.
        /// </summary>
        public PriceInfo CurrentPrice => GetOrderItems().OfType<IValueOrderItem>().Select(i => i.ValueInfo.Amount).Sum();
        
        public decimal PayableAmount => GetOrderItems().Sum(i => i.GetImmediatelyPayableAmount());
        public decimal DepositAmount => GetOrderItems().OfType<INeedDeposit>().Sum(i => i.NeededDepositAmount);
        
        public BaseCartItem(AggregateID<Product> productID) {
            ProductID = productID;
            // Created once per cart item, so the ID stays the same across repeated GetOrderItems
            // calls that use it.
            OrderItemID = AggregateID<OrderItem>.Create();
        }

        public virtual bool HasErrors {
            get {
                // The base check covers only a manual price form that is switched on and invalid.
                // Subclasses override this to add their own checks.
                if (this is IManualPriceCartItem {ManualPriceForm.HasErrors: true}) return true;
                return false;
            }
        }
    }

    protected abstract class QuantityCartItem : BaseCartItem {
        public abstract VNode RenderQuantity();
        public QuantityCartItem(AggregateID<Product> productID) : base(productID) {}
    }

    protected abstract class DecimalQuantityCartItem : QuantityCartItem {
        /// <summary>
        /// Starts at 1, parses with decimal.Parse and rejects zero or below. The integer variant
        /// below does the same for whole numbers.
        /// </summary>
        public EditField<decimal> Quantity { get; } = new(() => 1M, decimal.Parse, ErroneousState.NoLowerOrEqual0Number);

        public DecimalQuantityCartItem(AggregateID<Product> productID) : base(productID) {}

        public sealed override VNode RenderQuantity() {
            return Quantity.Render(T.Quantity, BasicStyles.W5C);
        }
    }

    protected abstract class IntegerQuantityCartItem : QuantityCartItem {
        public EditField<int> Quantity { get; } = new(() => 1, int.Parse, ErroneousState.NoLowerOrEqual0Number);

        public IntegerQuantityCartItem(AggregateID<Product> productID) : base(productID) {}

        public sealed override VNode RenderQuantity() {
            return Quantity.Render(T.Quantity, BasicStyles.W5C);
        }
    }

    protected class ManualPriceForm {
        private bool UseManualPrice;
        private readonly BaseProductController.PriceForm ManualSinglePriceField;
        /// <summary>
        /// Null while the checkbox is off. Otherwise it is the entered price, read with no
        /// price-definition override.
        /// </summary>
        public PriceInfo? ManualSinglePrice => UseManualPrice ? ManualSinglePriceField.GetNewPrice().GetCurrentPrice(PriceDefinitionOverride.NoOverride) : null;

        public ManualPriceForm()
        {
            // The entered price starts at ProductPrice.Zero.
            ManualSinglePriceField = new BaseProductController.PriceForm(ProductPrice.Zero, PriceDefinitionOverride.NoOverride);
        }

        public VNode Render() {
            return DOM.Col(
                DOM.CheckBox(BC.Webshop.Translation.ManualPrice, () => UseManualPrice, b => UseManualPrice = b),
                !UseManualPrice ? null : ManualSinglePriceField.Render()
            );
        }

        /// <summary>
        /// An invalid price field counts only while the manual price is switched on.
        /// </summary>
        public bool HasErrors => UseManualPrice && ManualSinglePriceField.HasErrors;
    }

    /// <summary>
    /// Cart items opt into the discount and manual price rows in Render by implementing these
    /// interfaces.
    /// </summary>
    protected interface IDiscountableCartItem {
        ModificationForm ModificationForm { get; }
    }

    protected interface IManualPriceCartItem {
        ManualPriceForm ManualPriceForm { get; }
    }
}
