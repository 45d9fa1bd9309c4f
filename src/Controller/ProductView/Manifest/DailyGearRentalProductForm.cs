/*
 * Edits a daily gear rental product whose product-specific part is a single price. The price is
 * held in a PriceForm built from the entry, rendered as the specific fields, and read back when
 * GetCurrentProduct creates the product.
 */
using ACL.ES;
using ACL.UI.React;
using BC;
using BC.Billing.ProductCatalog;
using BC.Products;
using static MainApp.Billing.Controller.BaseProductController;

namespace MainApp.Controller.ProductView.Manifest
{
    internal class DailyGearRentalProductForm : BaseProductForm<DailyGearRentalProduct>
    {
        private readonly PriceForm Price;

        public DailyGearRentalProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, DailyGearRentalProduct entry) : base(productID, productCatalogID, entry)
        {
            Price = new PriceForm(entry.Price, PriceDefinitionOverride.NoOverride);
        }

        /// <summary>
        /// Creating a product: there is no ID yet (default), the price is zero and ProductInfo is
        /// blank, so the form opens empty.
        /// </summary>
        public DailyGearRentalProductForm(AggregateID<ProductCatalog> productCatalogID) : this(default,
            productCatalogID, new DailyGearRentalProduct(ProductPrice.Zero) { ProductInfo = new ProductInfo() })
        {
        }

        protected override string TypeTranslation => Tr.DailyGearRental;

        protected override VNode RenderSpecificFields()
        {
            return Price.Render();
        }

        protected override DailyGearRentalProduct GetCurrentProduct() => new(Price.GetNewPrice());
    }
}
