/*
 * Renders a shop cart for tunnel products and passes it to the order command. Render picks one of
 * three views by Mode: the cart with product offers, the checkout with contact, shipping, payment
 * and totals, or a thank-you text. Offers are built from the priced tunnel types of the catalog's
 * valid products, and each CartItem keeps its own quantity. The order button hands this object to
 * CommandFactory.Apply as IApplicable. Its members then supply the contact, payment handling,
 * order items and total, and ClearCart resets the view afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACL.MUI;
using ACL.MUI.Form;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.Payment;
using BC.OrderItems;
using BC.Products;
using BC.Billing.ProductCatalog;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using static MainApp.Webshop.Controller.CustomFrontends.Hurricane.HurricaneStyles;
using static ACL.MUI.DOM;
using static ACL.MUI.DOM;
using static ACL.ES.Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>;
using ACL.UI.React;

namespace MainApp.Webshop.Controller.CustomFrontends.Hurricane;

 /// <summary>
 /// Chooses what Render shows: RenderCart's button switches to Checkout, and ClearCart switches to
 /// Cart or Ordered.
 /// </summary>
 enum CartMode
 {
    Cart,
    Checkout,
    Ordered,
 }

 enum PaymentMethod
 {
     PayPal,
     Card,
     BankTransfer
 }

 enum DeliveryMethod
 {
     Email,
     Letter,
 }

 /// <summary>
 /// Wraps one offered order item with a quantity; Subtotal multiplies Price by Quantity, so a gross
 /// price of 40 with Quantity 3 gives 120.
 /// </summary>
 public class CartItem(OrderItem item)
 {
     public OrderItem       OrderItem { get; init; } = item;
     public int             Quantity  { get; set; } = 1;
     /// <summary>
     /// Items that are not IValueOrderItem are priced at PriceInfo.Zero.
     /// </summary>
     public PriceInfo       Price     => (OrderItem as IValueOrderItem)?.ValueInfo.Amount ?? PriceInfo.Zero;
     public PriceInfo       Subtotal  => Price * Quantity;
     /// <summary>
     /// Multiplies the price's VatPercent by 100, so 0.2 becomes 20.
     /// </summary>
     public decimal         VatPercent => Price.VatPercent * 100;
 }

class Cart(Session session) : Form(false), IApplicable
{
    public List<CartItem> CartItems { get; } = [];
    public CartMode       Mode      { get; set; } = CartMode.Cart;

    private readonly Session Session                     = session;
    private          DeliveryMethod             DeliveryMethod         = DeliveryMethod.Email; // default is mail based
    private          PaymentMethod              PaymentMethod          = PaymentMethod.PayPal;
    private readonly ContactForm         BillingContact         = ContactForm.FrontendContact();
    private readonly ContactForm         ShippingContact        = ContactForm.FrontendContact();
    /// <summary>
    /// While this stays false, ShippingContact is neither rendered nor checked in HasErrors.
    /// </summary>
    private readonly BoolEditField       ShipToDifferentAddress = new(() => false);

    /// <summary>
    /// Any Mode outside the three listed values renders null.
    /// </summary>
    public VNode Render() => Mode switch
    {
        CartMode.Cart     => RenderCart(),
        CartMode.Checkout => RenderCheckout(),
        CartMode.Ordered  => Text(BC.Webshop.Config.ConfigProjection.Instance.FrontEndTextConfig[BC.Webshop.Config.FrontEndTextType.PaymentThankYou], TitleText),
        _                 => null!
    };

    public VNode RenderCart()
    {
        var checkout = Mode == CartMode.Checkout;
        
        // Instance is the product catalog projection; with no entries a hint is shown instead of
        // the cart.
        if (!Instance.Any())
            return Text("go to backend and make products first!");

        // Lists the chosen items first, then one offer row per priced tunnel type of every product
        // valid today, then the button that opens the checkout.
        return Div(OrderEntries,
            Fragment(CartItems.Select(RenderCartItem)),
            Fragment(Instance.GetAllValidProducts(ACL.Sys.Time.Today).SelectMany(RenderProducts)),
            Text(HT.ProceedToCheckout, NormalBtn, () => Mode = CartMode.Checkout)
        );
    }

    private VNode RenderCartItem(CartItem item)
    {
        return Row(OrderContainer,
            Text("x", OrderDeleteBtn, () => CartItems.Remove(item)),
            item.OrderItem.Text.Text(OrderTitleText),
            Text(item.Price.GrossAmount.ToString(), OrderSinglePrice),
            Div(OrderInputWrapper,
                InputField(T.Quantity, item.Quantity.ToString(), i => item.Quantity = ParseQuantity(i), OrderInput)
            ),
            Text(item.Subtotal.GrossAmount.ToString(), OrderSubtotal)
        );
    }

    /// <summary>
    /// Only tunnel products give offers, one per price type with a gross price above 0; every other
    /// product adds no rows.
    /// </summary>
    private IEnumerable<VNode> RenderProducts(ProductEntry entry)
        => entry.Product is TunnelProductInfo tunnel ? tunnel.Prices.Where(p => p.Price.Gross > 0).Select(price => RenderProduct(new CartItem(NewTunnelItem(entry.ProductID, tunnel, price)))) : [];

    private VNode RenderProduct(CartItem item)
        => Row(OrderContainer,
            item.OrderItem.Text.Text(OrderTitleText),
            Text(item.Price.GrossAmount.ToString(), OrderSinglePrice),
            Text(BC.Webshop.Translation.AddVoucher, NormalBtn, () => CartItems.Add(item)));

    /// <summary>
    /// Suffixes the title with the price type in brackets and uses the current price for both value
    /// and quantity info. The ID is left default, because GetAdditionalItems gives every copy a new
    /// ID.
    /// </summary>
    private static TunnelOrderItem NewTunnelItem(ACL.ES.AggregateID<Product> productID, TunnelProductInfo tunnel, TunnelTypePrice price)
        => new(default, tunnel.ProductInfo.Title.AppendText($" ({price.Type})"), productID, new ValueInfo(price.Price.GetCurrentPrice()),
            new IntegerQuantityInfo(1, price.Price.GetCurrentPrice()), [], new SimpleTunnelDuration { FlightDuration = tunnel.RoundDuration, NumberOfFligths = tunnel.NumberOfRounds },
            price.Type, SpecialTunnelType.None, null);

    private static readonly Random Random = new();

    /// <summary>
    /// Three columns: billing and optional shipping address, shipping and payment choice, and the
    /// order summary.
    /// </summary>
    public VNode RenderCheckout()
        => Row(OuterCheckoutContainer,
            Col(CheckoutBillingContainer, RenderBillingDetails(), RenderShiptToAnotherAddress()),
            Col(CheckoutShippingPaymentContainer, RenderShippingMethod(), RenderPaymentMenthod()),
            Col(CheckoutOrderContainer, RenderOrders())
        );

    private VNode RenderBillingDetails()
    => Div(Div(TitleText, Text(HT.BillingDetails)),
        BillingContact.FrontendRenderHurricane());

    private VNode RenderShiptToAnotherAddress()
        => Div(Div(TitleText, ShipToDifferentAddress.Render(HT.ShipToADifferentAddress)),
            ShipToDifferentAddress.Value ? ShippingContact.FrontendRenderHurricane() : null);

    /// <summary>
    /// The two checkboxes act as a radio pair. Each setter ignores the box's value and selects its
    /// own method, so unchecking a box does not clear the choice.
    /// </summary>
    private VNode RenderShippingMethod()
        => Div(Div(TitleText, Text(HT.ShippingMethod)),
            CheckBox(HT.VoucherAsEMail, () => DeliveryMethod == DeliveryMethod.Email, _ => DeliveryMethod = DeliveryMethod.Email),
            CheckBox($"{HT.VoucherAsMail} 3.00€", () => DeliveryMethod == DeliveryMethod.Letter, _ => DeliveryMethod = DeliveryMethod.Letter)
        );

    private VNode RenderPaymentMenthod() => Div(Div(TitleText, Text(HT.PaymentMethods)), RenderPayment(HT.PayPal, PaymentMethod.PayPal), RenderPayment(HT.CardPayment, PaymentMethod.Card), RenderPayment(HT.BankTransfer, PaymentMethod.BankTransfer));

    /// <summary>
    /// Works the same way as the shipping boxes: clicking a box always selects its method.
    /// </summary>
    private VNode RenderPayment(string label, PaymentMethod method)
        => CheckBox(label, () => PaymentMethod == method, _ => PaymentMethod = method);

    private VNode RenderOrders()
    {
        // vatAmount covers the item subtotals only, while the total line adds the shipping gross
        // to itemsAmount.
        var vatAmount   = CartItems.Sum(s => s.Subtotal.VatAmount);
        var itemsAmount = CartItems.Sum(s => s.Subtotal.GrossAmount);
        var shipping    = Shipping;
        
        return Div(Div(TitleText, Text(HT.YourOrder)),
            Fragment(CartItems.Select(RenderOrder)),
            Row(CartMoneyContainer, HT.Subtotal.Text(CartMoneyText), $"{itemsAmount:N2}€".Text(CartMoneyAmount)),
            Row(CartMoneyContainer, HT.Shipping.Text(CartMoneyText), $"{shipping.GrossAmount:N2}€".Text(CartMoneyAmount)),
            Row(CartMoneyContainer, HT.Total.Text(CartMoneyText),    HT.IncludesTax(itemsAmount + shipping.GrossAmount, vatAmount).Text(CartMoneyAmount)),
            Text(BC.Webshop.Translation.Order, NormalBtn, () => CommandFactory.Apply(this)?.Execute())
        );
    }

    /// <summary>
    /// A letter costs a fixed gross 3, matching the "3.00€" label. The same value feeds the
    /// summary, the shipping order item and GetTotalAmount.
    /// </summary>
    private PriceInfo Shipping => DeliveryMethod == DeliveryMethod.Letter ? PriceInfo.FromGross(3, decimal.Zero) : PriceInfo.FromGross(0, 0);

    private VNode RenderOrder(CartItem item)
        => Row(CheckoutOrderItem,
            item.OrderItem.Text.Text(CheckoutOrderItemTitle),
            Text("-", CheckoutOrderItemQuantityBtn, () => { if(item.Quantity > 1) item.Quantity -= 1; }),
            item.Quantity.ToString().Text(CheckoutOrderItemQuantity),
            Text("+", CheckoutOrderItemQuantityBtn, () => item.Quantity += 1),
            Text(item.Subtotal.GrossAmount.ToString("N2"), CheckoutOrderItemSubtotal),
            Text("x", CheckoutOrderItemRemoveBtn, () => CartItems.Remove(item)));

    public void RunApp()
    {
    }

    /// <summary>
    /// Fixed answers for the order command: no person ID, an empty remark, no deposit and the
    /// tunnel shop type.
    /// </summary>
    public ACL.ES.AggregateID<BC.Person.Person> PersonID => default;
    public EditField<string> Remark { get; } = new(() => null, s => s);
    public IContactForm Contact => BillingContact;
    public bool UseDeposit => false;
    public BaseBooking.ShopType Type => BaseBooking.ShopType.Tunnel;
    /// <summary>
    /// Bank transfer skips the online payment and maps to Invoice handling, while PayPal and card
    /// start it.
    /// </summary>
    public bool StartEnginePayment => PaymentMethod != PaymentMethod.BankTransfer;
    /// <summary>
    /// The shipping contact counts only when a different delivery address is chosen.
    /// </summary>
    public override bool HasErrors => BillingContact.HasErrors || ShipToDifferentAddress.Value && ShippingContact.HasErrors;
    public FrontendForms.PriceAdjustingItemsForm PriceAdjustingItemsForm { get; } = new();

    public EnginePaymentHandlingType PaymentHandlingType => PaymentMethod switch
    {
        PaymentMethod.PayPal => EnginePaymentHandlingType.OnlinePaymentPayPal,
        PaymentMethod.Card   => EnginePaymentHandlingType.OnlinePaymentCreditCard,
        _                    => EnginePaymentHandlingType.Invoice
    };

    /// <summary>
    /// Returns nothing; the cart's content reaches the order through GetAdditionalItems instead.
    /// </summary>
    public IEnumerable<CartItemBase> GetCartItems() => [];

    // the cart's lines, one order item per piece, and the letter's fee
    public IEnumerable<OrderItem> GetAdditionalItems()
        => CartItems.SelectMany(c => Enumerable.Range(0, c.Quantity).Select(_ => c.OrderItem with { OrderItemID = ACL.ES.AggregateID<OrderItem>.Create() }))
            .Concat(DeliveryMethod == DeliveryMethod.Letter ? [new ShippingOrderItem(ACL.ES.AggregateID<OrderItem>.Create(), HT.Shipping.ToLocalizableString(), default, Shipping, ShippingMethod.Shipping)] : []);

    /// <summary>
    /// Sums the gross subtotals and the shipping, so two items at 50 with letter delivery give 103.
    /// </summary>
    public decimal GetTotalAmount() => CartItems.Sum(c => c.Subtotal.GrossAmount) + Shipping.GrossAmount;

    public void Refresh()
    {
    }

    /// <summary>
    /// Empties the cart, then returns to the cart view after an online payment or shows the
    /// thank-you text for bank transfer.
    /// </summary>
    public void ClearCart()
    {
        CartItems.Clear();
        Mode = StartEnginePayment ? CartMode.Cart : CartMode.Ordered;
    }

    /// <summary>
    /// Values below 2 and unparsable text give 1, so "3" gives 3, while "0", "-2" and "abc" give 1.
    /// </summary>
    internal static int ParseQuantity(string s)
        => int.TryParse(s, out int value) && value > 1 ? value : 1;
}
