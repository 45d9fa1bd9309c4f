/*
 * Cart entry for a money voucher whose amount is fixed at construction. Each GetOrderItem call
 * creates a new MoneyVoucherOrderItem with a fresh ID, the localized voucher title, default
 * voucher info and that amount. Render shows the amount both in the label and as the price, beside
 * a delete button.
 */
namespace MainApp.Webshop.Controller.CustomFrontends.Solbeno;

using System;

using ACL.ES;
using static ACL.MUI.DOM;
using ACL.NUI;
using ACL.Sys;
using ACL.UI.React;
using DOM = ACL.MUI.DOM;

using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Location;
using BC.OrderItems;
using BC.Person;
using BC.Products;
using BC.Webshop;

public class MoneyVoucher : CartItemBase
{
    public override bool HasErrors => false;
    private decimal Amount;

    public MoneyVoucher(decimal amount) : base(new FrontendForms.PriceAdjustingItemsForm(), ACL.ES.Projection<BC.Webshop.Config.ConfigProjection>.Instance.UiFrontendConfig.MoneyVoucher) => Amount = amount;

    public override OrderItem GetOrderItem() => new MoneyVoucherOrderItem(AggregateID<OrderItem>.Create(),
       BC.Webshop.Translation.MoneyVoucher.ToLocalizableString(), default, VoucherInfo.Default,
        this.Amount);

    public override VNode Render(System.Action<CartItemBase> removeCartItem, int index = 0, Func<OrderItem> getOrderItem = null)
    {
        return Row(SolbenoStyles.CartItemRow & SolbenoStyles.BoxWithShadow & Styles.ItemsBaseline,
            DOM.Text(Translation.MoneyVoucherWithValue(this.Amount), SolbenoStyles.CartItemText),
            DOM.Text($"{this.Amount:N2}€", SolbenoStyles.CartItemPrice),
            IconButton(IconButtonType.Delete, () => removeCartItem?.Invoke(this),
                    SolbenoStyles.CartItemDelete, visible: true));
    }
    /// <summary>
    /// Counts as one unit whatever the voucher amount is.
    /// </summary>
    public override int UsedTimeOrQuantity() => 1;
    /// <summary>
    /// No catalog product ID is returned; the default value stands in its place.
    /// </summary>
    public override AggregateID<Product> GetProductID() => default;
}
