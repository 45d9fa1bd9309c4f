/*
 * Thin price wrappers that fill in application-specific inputs before delegating to PriceHelperBC.
 */
using BC.OrderItems;
using BC.Webshop;
using ACL.ES;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using ACL.UI.Manager;

namespace MainApp.Webshop
{
    static class PriceHelper
    {
        public static IValueInfo GetValueInfo(BaseTandemOrderItem item, BC.Billing.Order.ServiceVoucherOrderItemEntry? serviceEntry = null)
        {
            // Existing modifiers are reused only when the item's value info is a
            // ModifyableValueInfo. Otherwise pricing runs with no alterations.
            return PriceHelper.GetValueInfo(item.ProductID, item.TandemInfo, (item.ValueInfo as ModifyableValueInfo)?.Modifiers ?? [], item.OrderItemID, serviceEntry);
        }

        public static IValueInfo GetValueInfo(AggregateID<Product> productID, TandemInfo tandemInfo, AlterationItem[] alterationItems, AggregateID<OrderItem> orderItemID, ServiceVoucherOrderItemEntry? serviceEntry = null)
        {
            // The customer check is passed down as a boolean flag, so the shared pricing logic can
            // vary by customer.
            return PriceHelperBC.GetValueInfo(productID, tandemInfo, alterationItems, orderItemID, Application<Application>.Instance.Customer == Customers.AlvaTro, serviceEntry);
        }

        public static IValueInfo GetSinglePriceForSubItem(AggregateID<Product> subProductID, BC.Products.MultipleJumpsProductInfo multipleJumpsProduct, TandemInfo tandemInfo, AlterationItem[] alterations)
        {
            // Forwards unchanged, and is used when building multiple-jumps sub-items.
            return PriceHelperBC.GetSinglePriceForSubItem(subProductID, multipleJumpsProduct, tandemInfo, alterations);
        }
    }
}
