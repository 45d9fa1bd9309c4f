/*
 * An order item form for entries that carry a fixed value rather than a product. It builds no new
 * item, offers no products, flags no product as invalid and renders no edit view. The card shows
 * only the entry's gross amount.
 */
using ACL.MUI.Form;
using static ACL.MUI.Tools;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.Order;
using BC.Billing.ProductCatalog;
using BC.Webshop;
using BC.Webshop.Config;
using MainApp.Webshop;
using ACL.ES;

namespace MainApp.Webshop.Controller.Backend.Orchestrator {
    public class ManifestItemForm : ValueOrderItemForm {
        public ManifestItemForm(OrderItemEntry entry, OrderForm orderForm, bool isProductBasedPrice) : base(
            entry, orderForm, isProductBasedPrice) {
        }

        protected override OrderItem GetNewOrderItemWithoutMetadata() => null;

        public override void CalculatePrice() {
            // No price is computed here. The entry's own ValueInfo goes into the value form, and
            // ValueInfo.Default is used when the entry is not an IValueOrderItem or has no
            // ValueInfo.
            ValueInfoForm.SetValueInfo((Entry as IValueOrderItem)?.ValueInfo ?? ValueInfo.Default);
        }

        protected override LocalizableString AlternateTitleString() => Entry.Text;

        protected override OrderItemForm.OrderItemCardRenderObject GetCurrentRenderObject() {
            string color = Projection<ConfigProjection>.Instance.UiConfig.OtherOrderItemColor;
            var valueEntry = Entry as IValueOrderItem;
            // When Entry is not an IValueOrderItem, the amount text passed to the card is null.
            return OrderItemForm.OrderItemCardRenderObject.FromSimpleProduct(color, valueEntry?.ValueInfo.Amount.GrossAmount.ToCurrencyString());
        }

        protected override ProductEntry[] GetProducts() => System.Array.Empty<ProductEntry>();
        protected override bool InvalidProduct(ProductEntry product) => false;

        protected override VNode RenderEdit() => null;
    }
}
