/*
 * Cart entry for a single course product, whose catalog product is read as an AffJumpProduct.
 * GetOrderItem builds a fresh order item on every call. Training levels and a value come from
 * TrainingLevelOrderItemPart, quantity 1 is applied, and the person ID is fetched through the
 * supplied delegate at that moment rather than at construction. Render shows the title and price
 * next to a delete button, and RenderCard offers the same instance for adding to a cart.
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

using static MainApp.Webshop.Controller.CustomFrontends.FrontendForms;

public class CourseCartItem : CartItemBase
{
    private readonly ProductEntry ProductEntry;
    private readonly AffJumpProduct Info;
    /// <summary>
    /// Held as a delegate, so the order item carries whichever person is resolved when the item is
    /// built.
    /// </summary>
    private readonly Func<AggregateID<Person>> GetPersonID;
    public override bool HasErrors => false;

    public CourseCartItem(ProductEntry product, Func<AggregateID<Person>> getPersonID) : base(new PriceAdjustingItemsForm(), Projection<BC.Webshop.Config.ConfigProjection>.Instance.UiFrontendConfig.Aff)
    {
        this.GetPersonID = getPersonID;
        this.ProductEntry = product;
        this.Info = product.Product as AffJumpProduct;
    }

    public override OrderItem GetOrderItem()
    {
        var productID = this.ProductEntry.ProductID;
        var levels = TrainingLevelOrderItemPart.GetLevels(this.Info, default, null, null,
            out var valueInfo);
        IntegerQuantityInfo quantityInfo;

        // A new order item ID is created on every call, so repeated calls yield distinct order
        // items for the same product.
        return new AffJumpOrderItem(
           AggregateID<OrderItem>.Create(),
            this.ProductEntry.Product.ProductInfo.Title,
           productID,
           valueInfo.ApplyQuantity(1, out quantityInfo),
           0,
            quantityInfo,
            levels,
           this.GetPersonID(),
           null,
            Code: CodeInfo.Default);
    }

    public override VNode Render(System.Action<CartItemBase> removeCartItem, int index = 0, Func<OrderItem> getOrderItem = null)
    {
        // A reduced price wins when present; otherwise the price is the sum of quantity times
        // gross over all jump prices, e.g. 2 × 100 + 1 × 50 = 250, shown as 250.00€.
        var price = this.Info.ReducedPrice?.Gross ?? this.Info.JumpPrices.Sum(j => j.Quantity * j.Price.Gross);
        return Row(SolbenoStyles.CartItemRow & SolbenoStyles.BoxWithShadow & Styles.ItemsBaseline,
            DOM.Text(this.Info.ProductInfo?.Title, SolbenoStyles.CartItemText),
            DOM.Text($"{price:N2}€", SolbenoStyles.CartItemPrice),
            IconButton(IconButtonType.Delete, () => removeCartItem?.Invoke(this),
                    SolbenoStyles.CartItemDelete, visible: true));
    }

    /// <summary>
    /// Clicking the card hands this same instance to addToCart.
    /// </summary>
    public VNode RenderCard(System.Action<CartItemBase> addToCart) => BookingPage.ItemCard(this.Info.ProductInfo?.Title, null, () => addToCart(this));

    public override AggregateID<Product> GetProductID()
    {
       return this.ProductEntry.ProductID;
    }
    public override int UsedTimeOrQuantity() => 1;
}
