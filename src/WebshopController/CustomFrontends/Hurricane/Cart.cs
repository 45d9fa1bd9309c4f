using System;
using System.Collections.Generic;
using System.Linq;
using ACL.MUI;
using ACL.MUI.Form;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using MainApp.Webshop.Controller.Backend.Orchestrator;
using static MainApp.Webshop.Controller.CustomFrontends.Hurricane.HurricaneStyles;
using static ACL.MUI.DOM;
using static ACL.MUI.DOM;
using static ACL.ES.Projection<BC.Billing.ProductCatalog.ProductCatalogProjection>;
using ACL.UI.React;

namespace MainApp.Webshop.Controller.CustomFrontends.Hurricane;

 enum CartMode
 {
    Cart,
    Checkout,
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

 public class CartItem(OrderItem item)
 {
     public OrderItem       OrderItem { get; init; } = item;
     public int             Quantity  { get; set; } = 1;
     public PriceInfo       Price     => (OrderItem as IValueOrderItem)?.ValueInfo.Amount ?? PriceInfo.Zero;
     public PriceInfo       Subtotal  => Price * Quantity;
     public decimal         VatPercent => Price.VatPercent * 100;
 }

class Cart(Session session)
{
    public List<CartItem> CartItems { get; } = [];
    public CartMode       Mode      { get; set; } = CartMode.Cart;

    private readonly Session Session                     = session;
    private          DeliveryMethod             DeliveryMethod         = DeliveryMethod.Email; // default is mail based
    private          PaymentMethod              PaymentMethod          = PaymentMethod.PayPal;
    private readonly ContactForm         BillingContact         = ContactForm.FrontendContact();
    private readonly ContactForm         ShippingContact        = ContactForm.FrontendContact();
    private readonly BoolEditField       ShipToDifferentAddress = new(() => false);

    public VNode Render() => Mode switch
    {
        CartMode.Cart     => RenderCart(),
        CartMode.Checkout => RenderCheckout(),
        _                 => null!
    };

    public VNode RenderCart()
    {
        var checkout = Mode == CartMode.Checkout;
        
        if (!Instance.Any())
            return Text("go to backend and make products first!");

        return Div(OrderEntries,
            Fragment(CartItems.Select(RenderCartItem)),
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

    private static readonly Random Random = new();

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

    private VNode RenderShippingMethod()
        => Div(Div(TitleText, Text(HT.ShippingMethod)),
            CheckBox(HT.VoucherAsEMail, () => DeliveryMethod == DeliveryMethod.Email, _ => DeliveryMethod = DeliveryMethod.Email),
            CheckBox($"{HT.VoucherAsMail} 3.00€", () => DeliveryMethod == DeliveryMethod.Letter, _ => DeliveryMethod = DeliveryMethod.Letter)
        );

    private VNode RenderPaymentMenthod() => Div(Div(TitleText, Text(HT.PaymentMethods)), RenderPayment(HT.PayPal, PaymentMethod.PayPal), RenderPayment(HT.CardPayment, PaymentMethod.Card), RenderPayment(HT.BankTransfer, PaymentMethod.BankTransfer));

    private VNode RenderPayment(string label, PaymentMethod method)
        => CheckBox(label, () => PaymentMethod == method, _ => PaymentMethod = method);

    private VNode RenderOrders()
    {
        var vatAmount   = CartItems.Sum(s => s.Subtotal.VatAmount);
        var itemsAmount = CartItems.Sum(s => s.Subtotal.GrossAmount);
        var shipping    = DeliveryMethod == DeliveryMethod.Letter ? PriceInfo.FromGross(3, decimal.Zero) : PriceInfo.FromGross(0, 0);
        
        return Div(Div(TitleText, Text(HT.YourOrder)),
            Fragment(CartItems.Select(RenderOrder)),
            Row(CartMoneyContainer, HT.Subtotal.Text(CartMoneyText), $"{itemsAmount:N2}€".Text(CartMoneyAmount)),
            Row(CartMoneyContainer, HT.Shipping.Text(CartMoneyText), $"{shipping.GrossAmount:N2}€".Text(CartMoneyAmount)),
            Row(CartMoneyContainer, HT.Total.Text(CartMoneyText),    HT.IncludesTax(itemsAmount + shipping.GrossAmount, vatAmount).Text(CartMoneyAmount))
        );
    }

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

    internal static int ParseQuantity(string s)
        => int.TryParse(s, out int value) ? value : 0;
}
