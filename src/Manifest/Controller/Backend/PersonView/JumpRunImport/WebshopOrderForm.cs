/*
 * Builds a backend checkout form for a customer imported from a jump-run record. It prefills a
 * contact form from that customer, lets staff add catalog products to a cart, and renders a
 * payment form bound to this instance. Each cart item turns its editor state into order items,
 * which are summed for the payable and deposit amounts. HasErrors allows checkout only when the
 * payable total is nonzero and matches the imported balance. The order creation strategy calls
 * GetSubmitOrderCommand to gather every cart item's order items into one SubmitOrder, and
 * ResetPaymentForm empties the cart and rebuilds the payment objects.
 */
using ManifestOrderForm = MainApp.Manifest.Controller.Backend.PersonView.JumpRunImport.ManifestOrderForm;
using BC;
using BC.Billing.Account;
using BC.Billing.CashRegister;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Order.Command;
using BC.Billing.ProductCatalog;
using BC.OrderItems;
using BC.Products;
using BC.Webshop;
using BC.Webshop.Config;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using MainApp.Billing.Controller;
using MainApp.Components;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using MainApp.Webshop.Controller.CustomFrontends;
using static MainApp.Billing.Controller.BaseProductController;
using System.Diagnostics.CodeAnalysis;

namespace MainApp.Manifest.Controller.Backend.PersonView.JumpRunImport; 

class WebshopOrderForm : ManifestOrderForm.IJrCheckoutController, ICheckoutEnvironment {

    private readonly JRImport.Customer JrCustomer;

    /// <summary>
    /// The sign is flipped, so a TotalBalance of -250 gives a JrBalance of 250, which HasErrors
    /// compares with PayableAmount.
    /// </summary>
    public decimal JrBalance => -JrCustomer.TotalBalance;

    public int JrAccountNumber => JrCustomer.JumpRunNo;

    private readonly List<CartItem> Cart = [];
	private readonly ContactForm Contact;

	private IPaymentForm PaymentForm;
	/// <summary>
	/// Returns a newly constructed default ID on every read rather than a stored value.
	/// </summary>
	public AggregateID<CashRegister> CashRegisterID => new AggregateID<CashRegister>();

    /// <summary>
    /// Nothing is cached: every read rebuilds the order items from the current cart editors, so
    /// edits show up immediately.
    /// </summary>
    public decimal PayableAmount => Cart.SelectMany(i => i.GetOrderItems()).Sum(i => i.GetImmediatelyPayableAmount());

    public decimal DepositAmount => Cart.SelectMany(i => i.GetOrderItems()).OfType<INeedDeposit>().Sum(d => d.NeededDepositAmount);

    public AggregateID<Account> AccountID => new AggregateID<Account>();
    /// <summary>
    /// With TotalBalance -250, a cart paying 250 passes; an empty cart (0), a cart paying 240, or
    /// any item reporting errors sets HasErrors.
    /// </summary>
    public bool HasErrors => PayableAmount == decimal.Zero || PayableAmount != JrBalance || Cart.Any(i => i.HasErrors());

    public OrderCreationStrategy OrderCreation { get; private set; }
	public ITipForm TipForm { get; private set; }

	public WebshopOrderForm(JRImport.Customer jrCustomer) {
		JrCustomer = jrCustomer;
		// The customer-level contact is built once here from the imported data and later becomes
		// the order's contact in GetSubmitOrderCommand.
		Contact = ContactForm.BackendConstructor( GetContactInfo(), true, () => false );
		InitPaymentForm();
	}

	/// <summary>
	/// The attribute tells the nullable analysis that these three members are set, so both the
	/// constructor and ResetPaymentForm leave them non-null.
	/// </summary>
	[MemberNotNull(nameof(OrderCreation), nameof(TipForm), nameof(PaymentForm))]
	private void InitPaymentForm() {
		OrderCreation = new CreatingOrderStrategy(GetSubmitOrderCommand);
		TipForm = new TipFrontDeskForm();
		// The payment form receives this instance as its controller and checkout environment.
		PaymentForm = new ManifestOrderForm.JrPaymentForm(this);
	}
	private ContactInfo GetContactInfo() {
		// Starts at DateOnly's default value and replaces it only when the imported birthdate is
		// present with a year after 1920; a year of exactly 1920 keeps the default.
		var birthdate = new DateOnly();
		if (JrCustomer.Birthdate.HasValue && JrCustomer.Birthdate.Value.Year > 1920)
			birthdate = DateOnly.FromDateTime(JrCustomer.Birthdate.Value.DateTime);

		// Every imported text goes through TrimToNull, so blank or whitespace-only fields arrive
		// as null rather than empty strings.
		return new ContactInfo(
			TrimToNull(JrCustomer.FirstName),
			TrimToNull(JrCustomer.LastName),
			null,
			TrimToNull(JrCustomer.EMail),
			TrimToNull(JrCustomer.Phone),
			null,
			TrimToNull(JrCustomer.Address),
			null,
			birthdate,
			TrimToNull(JrCustomer.ZIP),
			TrimToNull(JrCustomer.City),
			TrimToNull(JrCustomer.Country),
			TrimToNull(JrCustomer.State),
			Local.DefaultLanguage
		);
	}

    public VNode Render() {
        return DOM.Div(
			DropdownPickerSearchComponent<ProductEntry>.Use(
				Translation.AddShopProduct,
				ACL.ES.Projection<ProductCatalogProjection>.Instance.GetAllEnabledProducts().OrderBy(p => p.GetTitle()),
				e => DOM.Text(e.GetTitle()),
				e => {
					// Product types the factory does not support produce null and are skipped, so
					// choosing them leaves the cart unchanged.
					var item = CartItemFactory(e);
					if (item is not null) {
						Cart.Add(item);
					}
				}
			),
			Contact.Render(false, false),
            DOM.Fragment(
                from i in Cart
                select DOM.Row(
                    i.Render(),
                    DOM.IconButton(
                        DOM.IconButtonType.Cross,
                        () => Cart.Remove(i)
                    )
                )
            ),
            PaymentForm.Render()
        );
    }

    /// <summary>
    /// Only JumpProductInfo maps to a cart item (a TandemCartItem); any other product type is
    /// reported through Log.Error, with a null CartItem passed as its default value.
    /// </summary>
    private CartItem? CartItemFactory(ProductEntry productEntry)
        => productEntry.Product switch {
                JumpProductInfo p => new TandemCartItem(p, productEntry),
                _ => Log.Error($"{productEntry.Product.GetType().FullName} not implemented", default(CartItem?))
            };

    /// <summary>
    /// Common shape of a cart entry: it renders its own editor, yields order items on demand, and
    /// reports no errors unless a subclass overrides HasErrors.
    /// </summary>
    private abstract class CartItem(ProductEntry productEntry)
    {
        public abstract VNode Render();
        public abstract IEnumerable<OrderItem> GetOrderItems();

        protected ProductEntry ProductEntry { get; } = productEntry;

        public virtual bool HasErrors() => false;
    }

    private abstract class CartItem<T>(T productInfo, ProductEntry productEntry) : CartItem(productEntry)
    where T : Product {
        protected T ProductInfo { get; } = productInfo;
    }

    /// <summary>
    /// Editor for one tandem jump; all choices live in the edit fields, and the order item is
    /// rebuilt from them every time it is requested.
    /// </summary>
    private class TandemCartItem : CartItem<JumpProductInfo> {
        private readonly ContactForm Contact;
        private readonly PackageSelection PackageSelection;
        private AltitudePrice SelectedAltitude;
		private readonly WeightEditField Weight;
        private readonly ModificationForm ModificationForm;

		private readonly BoolEditField DoTakeDeposit;
		private readonly PriceEditField DepositAmount;

		private readonly BoolEditField DoOverridePrice;
		private readonly PriceForm OverridePrice;

        public TandemCartItem(JumpProductInfo tandemProductInfo, ProductEntry productEntry) : base(tandemProductInfo, productEntry) {
            Contact = ContactForm.BackendConstructor(ContactInfo.Default(Local.DefaultLanguage), true, () => false);
            PackageSelection = new(tandemProductInfo.PackageGroupID);
            // If the product has no altitudes, a zero-priced default altitude is used, so pricing
            // still works and yields zero for the jump line.
            SelectedAltitude = ProductInfo.Altitudes.FirstOrDefault(new AltitudePrice(new(), ProductPrice.Zero));
			Weight = new(
				() => new(),
				Projection<ConfigProjection>.Instance.GeneralConfig.DefaultWeightUnit,
				null
			);
            ModificationForm = new(GetOrderItem);

			DoTakeDeposit = new(() => false, null);
			DepositAmount = new(() => decimal.Zero, PriceInfo.MoneyRoundingFromString, null);

			DoOverridePrice = new(() => false, null);
			OverridePrice = new(ProductPrice.Zero, PriceDefinitionOverride.NoOverride);
        }

        /// <summary>
        /// Altitude buttons compare against SelectedAltitude to mark the selected one. The deposit
        /// and override fields are styled invisible when their checkbox is off, and while a deposit
        /// is taken the current item's gross amount is shown next to it.
        /// </summary>
        public override VNode Render()
            => DOM.Div(
                BasicStyles.CardChild,
                Contact.RenderOrderItemEdit(),
                DOM.Row(
                    ProductInfo.Altitudes.Select(a => DOM.Button(
                        $"{a.Altitude} {UnitTranslations.I(a.Altitude.Unit)}",
                        SelectedAltitude == a ? DOM.ButtonType.Primary : DOM.ButtonType.Outlined,
                        () => SelectedAltitude = a
                    ))
                ),
                PackageSelection.RenderSelection(false),
                Weight.RenderWithoutUnit(Tr.Weight),
                ModificationForm.Render(),
                DOM.Row(
                    Styles.ItemsBaseline,
                    DoTakeDeposit.Render("_take deposit"),
                    DepositAmount.Render(Translation.Deposit, Styles.W28 & (DoTakeDeposit.Value ? null : Styles.Invisible), "N2"),
                    DoTakeDeposit.Value
                        ? GetOrderItem() switch {
                            IValueOrderItem valueItem => DOM.Text($"/ {valueItem.ValueInfo.Amount.GrossAmount.ToCurrencyString()}"),
                            _ => null
                        }
                        : null
                ),
                DOM.Row(
                    Styles.ItemsBaseline,
                    DoOverridePrice.Render("_override price"),
                    OverridePrice.Render().WithStyle(DoOverridePrice.Value ? null : Styles.Invisible)
                )
            );

        /// <summary>
        /// With the price override on, the price comes only from the override form and the altitude
        /// and package prices are ignored; otherwise it is two lines, the jump at the selected
        /// altitude's price plus the chosen package. Alterations from ModificationForm are applied
        /// in both cases.
        /// </summary>
        private OrderItem GetOrderItem() {
            var packageInfo = PackageSelection.GetNewInfo(null);
            IValueInfo valueInfo;
            if (DoOverridePrice.Value) {
                valueInfo = BaseValueInfo.CreateInfo(OverridePrice.GetNewPrice().GetCurrentPrice(), ModificationForm.GetAlterations(), true);
            } else {
                valueInfo = BaseValueInfo.CreateInfo(
                    [
                        new(
                            Tr.Jump.ToLocalizableString(),
                            SelectedAltitude.Price.GetCurrentPrice()
                        ),
                        new(
                            packageInfo.PackageName,
                            packageInfo.Price
                        ),
                    ],
                    ModificationForm.GetAlterations()
                );
            }
            // Each call creates a new order item ID; the deposit is the entered amount only when
            // the deposit checkbox is on, otherwise zero, and restrictions are wrapped only when
            // the product has them.
            var tandemInfo = new TandemInfo(packageInfo, SelectedAltitude.Altitude, ProductInfo.TandemLevel, Weight.Value);
            return new TandemTicketOrderItem(
                AggregateID<OrderItem>.Create(),
                ProductInfo.ProductInfo?.Title,
                ProductEntry.ProductID,
                valueInfo,
                CodeInfo.Default,
                default,
                Contact.GetNewContactInfo(),
                DoTakeDeposit.Value ? DepositAmount.Value : decimal.Zero,
                tandemInfo,
                default,
                ProductInfo.Restrictions is not null ? new(ProductInfo.Restrictions) : null
            );
        }

        public override IEnumerable<OrderItem> GetOrderItems() {
            // A tandem entry always contributes exactly one order item.
            yield return GetOrderItem();
        }
    }

	/// <summary>
	/// Clears the cart first, then replaces the order strategy, tip form and payment form so that
	/// no earlier payment state remains.
	/// </summary>
	public void ResetPaymentForm() {
		Cart.Clear();
		InitPaymentForm();
	}

    /// <summary>
    /// Each call creates a new order ID and, through GetOrderItem, new item IDs. The contact comes
    /// from the customer-level form, and the point of sale is fixed to the jump operator.
    /// </summary>
    private SubmitOrder GetSubmitOrderCommand() {
        var info = new OrderInfo(
            Contact.GetContact()
        ) {
            PointOfSale = PointOfSale.JumpOperator
        };

		var items = Cart.SelectMany(i => i.GetOrderItems()).ToArray();
        return new SubmitOrder(
            AggregateID<Order>.Create(),
            info,
            items,
            10,
			ACL.ES.Projection<VoucherCodeProvider>.Instance
        );
    }

    /// <summary>
    /// Trims the input and maps null, empty or whitespace-only results to null; for example "  Anna
    /// " gives "Anna" and "   " gives null.
    /// </summary>
    internal static string? TrimToNull(string? s){s=s?.Trim(); return string.IsNullOrWhiteSpace(s)?null:s;}
}
