/*
 * Builds the order item for an accelerated free fall course ticket. The item is priced from its
 * AffJumpProduct's training levels at quantity one. It carries a deposit only when the booking is
 * a deposit booking. The constructor ties the item to the Aff entry of the frontend config.
 */
using ACL.ES;
using ACL.Sys;
using BC.Billing.Invoice;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.OrderItems;
using BC.Products;
using BC.Webshop.Config;
using BC.Webshop.Course;
using MainApp.Webshop.Controller.CustomFrontends.SelfScheduling;

namespace MainApp.Webshop.Controller.CustomFrontends.TicketFrontend;

public class AffCourseCartItem : TrainingJumpCartItem
{
    public AffCourseCartItem(LocalDateTime dateTime, AggregateID<Course> courseID) : base(dateTime, courseID, Projection<ConfigProjection>.Instance.UiFrontendConfig.Aff)
    {
        
    }

    /// <summary>
    /// Used as the empty template when a product is first matched. Date and course stay at their
    /// defaults until a slot is picked.
    /// </summary>
    public AffCourseCartItem() : this(default(LocalDateTime), default(AggregateID<Course>))
    {
        
    }

    public override OrderItem? GetOrderItem(AggregateID<BC.Person.Person> personID)
    {
        // Any other product type, or no product at all, yields no order item, so the frontend
        // treats the ticket as unbillable.
        if (Product?.Product is not AffJumpProduct affJumpProduct)
        {
            return null;
        }

        // The deposit is the product's full DepositAmount for deposit bookings and zero otherwise.
        // Apply reads it back through INeedDeposit to decide what gets charged.
        var deposit = IsDepositBooking ? affJumpProduct.DepositAmount : decimal.Zero;
        var orderItemParts = TrainingLevelOrderItemPart.GetLevels(affJumpProduct, 0, null, null, out var priceInfo);
        // The title falls back to the config display name when the product has no ProductInfo
        // title.
        return new AffJumpOrderItem(OrderItemID, Product.Product.ProductInfo?.Title ?? Config.DisplayName, Product.ProductID, priceInfo.ApplyQuantity(1, out var quantityInfo), deposit, quantityInfo, orderItemParts, personID, Comment: null, CodeInfo.Default, DateOnly.MinValue);
    }
}
