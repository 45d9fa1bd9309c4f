/*
 * Holds the Solbeno shopping cart as a form: a list of cart items, price-adjusting items, payment
 * selection, terms acceptance and a contact form, all registered with the base Form in the
 * constructor. Render turns the item list into order items to show a total, and each item's remove
 * callback edits that same list. The checkout button passes the whole cart to
 * CommandFactory.Apply, while IsApplicable reports true only once the terms are accepted and the
 * list is non-empty. GetTotalAmount prices the items on its own path, by expanding every item into
 * all of its order items.
 */
using MainApp.Webshop.Controller.CustomFrontends.Solbeno;

namespace MainApp.Webshop.Controller.CustomFrontends.Solbeno
{
    using System.Collections.Generic;
    using System.Linq;

    using ACL.ES;
    using ACL.MUI;
    using DOM = ACL.MUI.DOM;
    using ACL.MUI.Form;
    using ACL.NUI;
    using ACL.UI.React;

    using BC.Billing.Order;
    using BC.Billing.Payment;
    using BC.Billing.ProductCatalog;
    using BC.Location;
    using BC.Person;
    using BC.Products;
    using BC.Webshop;

    using static MainApp.Webshop.Controller.CustomFrontends.FrontendForms;

    public class Cart : Form, IApplicable
    {
        /// <summary>
        /// Voucher and payment-engine handling, exposed statically on the class.
        /// </summary>
        public static EnginePaymentHandlingType[] PaymentHandlingTypes { get; } = new[] {EnginePaymentHandlingType.Voucher, EnginePaymentHandlingType.PaymentEngine};

        /// <summary>
        /// Callback supplied by the owner; the continue-shopping button and ClearCart both invoke
        /// it.
        /// </summary>
        private readonly System.Action ResetView;

        public BaseBooking.ShopType Type => BaseBooking.ShopType.Tandem;
        public IContactForm Contact => this.ContactOrAccountForm;
        public bool ShowErroneousState { get; set; }
        /// <summary>
        /// Both conditions must hold, so an empty cart is never applicable even when the terms
        /// checkbox is ticked.
        /// </summary>
        public bool IsApplicable => this.TosForm.TosAccepted.Value && CartItems.Count != 0;
        public AggregateID<Person> PersonID => this.ContactOrAccountForm.GetPersonID();

        public PaymentSelectionForm PaymentSelectionForm { get; }
        public EditField<string> Remark { get; } = new EditField<string>(() => null, s => s);
        public ContactOrAccountForm ContactOrAccountForm { get; }
        public EnginePaymentHandlingType PaymentHandlingType => this.PaymentSelectionForm.PaymentHandling.Value;
        /// <summary>
        /// Render, RenderContactForm, IsApplicable and GetTotalAmount all read this list, while
        /// item removal and ClearCart change it.
        /// </summary>
        public FormList<CartItemBase> CartItems { get; } = new FormList<CartItemBase>(() => null);
        public PriceAdjustingItemsForm PriceAdjustingItemsForm { get; } = new();
        protected readonly TosForm TosForm = new();

        public Cart(System.Action resetView) : base(false)
        {
            this.ResetView = resetView;
            this.ContactOrAccountForm = new ContactOrAccountForm(ContactOrAccountForm.FormType.ContactOnly);
            // Only the handling types enabled in the shop's payment configuration are offered, and
            // PaymentHandlingType reads the user's choice back from this form.
            this.PaymentSelectionForm = new PaymentSelectionForm(Projection<BC.Webshop.Config.ConfigProjection>.Instance.PaymentConfig.GetEnabledEnginePaymentHandlingTypes());
            RegisterForms(this.TosForm, this.ContactOrAccountForm, this.PriceAdjustingItemsForm, CartItems);
        }

        public VNode Render()
        {
            // Items whose GetOrderItem returns null are dropped here, so they add nothing to the
            // displayed total.
            var orderItems = this.CartItems.Select(t => t.GetOrderItem())
                .WhereNotNull()
                .ToArray();
            // Only value-carrying order items count: gross amounts 40 and 25.50 give 65.50, and an
            // item that is not IValueOrderItem adds nothing.
            var amountSum = orderItems
                .OfType<IValueOrderItem>()
                .Sum(o => o.ValueInfo.Amount.GrossAmount);
            // Each item's remove callback deletes that item from CartItems, and the payment
            // selection is told whether the cart is empty.
            return DOM.Div(
                DOM.Fragment(this.CartItems.Select(s => s.Render(ci => this.CartItems.Remove(ci)))),
                this.PriceAdjustingItemsForm.Render(false).AndStyle(Styles.ML8),
                FrontendForms.RenderTotalAmount(orderItems, amountSum, BaseBooking.MarkerStyle, this.PriceAdjustingItemsForm.GetVoucherPaymentEntries()),
                this.PaymentSelectionForm.Render(BaseBooking.MarkerStyle, this.CartItems.Count == 0),
                this.TosForm.Render(true, BaseBooking.MarkerStyle),
                RenderContactForm(),
                DOM.Row(
                    DOM.Button(BC.Webshop.Translation.Checkout, DOM.ButtonType.Primary, () => CommandFactory.Apply(this), true).WithStyle(SolbenoStyles.ButtonBlueMarker & SolbenoStyles.ButtonMargin),
                    DOM.Button(Translation.ContinueShopping, DOM.ButtonType.Primary, this.ResetView, true).WithStyle(SolbenoStyles.ButtonBlueMarker)));
        }

        private VNode RenderContactForm()
        {
            // Returning null leaves the billing address section out entirely while the cart has no
            // items.
            if (this.CartItems.Count == 0) return null;
            return DOM.Div(
                    Styles.ML2,
                    DOM.H4(BC.Webshop.Translation.BillingAddress, CartStyles.Text & BaseBooking.MarkerStyle & CartStyles.Left),
                    this.ContactOrAccountForm.Render()?.AndStyle(CartStyles.ContactField)
                )
                ;
        }

        public void RunApp()
        {
        }

        public IEnumerable<CartItemBase> GetCartItems() => this.CartItems.Items;
        public IEnumerable<OrderItem> GetAdditionalItems() => [];
        public bool StartEnginePayment => true;
        public bool UseDeposit => false;
        public ShippingMethod ShippingMethodType => ShippingMethod.Delivery;

        public void ClearCart()
        {
            // The owner's view is reset first, and only then is the item list emptied.
            this.ResetView();
            this.CartItems.Clear();
        }

        public decimal GetTotalAmount()
        {
            // Unlike Render, every item contributes all of its GetOrderItems, each mapped to a
            // gross amount and a deposit, and null results are skipped.
            var amounts =
                this.CartItems.SelectMany(ticket => ticket.GetOrderItems().Select(BaseBooking.GetAmountAndDeposit))
                    .WhereNotNull();
            // With UseDeposit false this plain gross sum is the result, for example 30 + 20 = 50.
            var total = amounts.Sum(tuple => tuple.grossAmount);
            if (UseDeposit) total = amounts.Sum(tuple => tuple.deposit > 0 ? tuple.deposit : tuple.grossAmount);
            return total;
        }

        public void Refresh()
        {
        }
    }
}
