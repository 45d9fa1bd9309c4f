/*
 * Edits a daily gear rental packing product whose only specific data is a price. The constructor
 * wraps the entry's price in a PriceForm, RenderSpecificFields shows it, and GetCurrentProduct
 * builds a fresh product from the edited price.
 */
using ACL.ES;
using ACL.UI.React;
using BC;
using BC.Billing.ProductCatalog;
using BC.Products;
using static MainApp.Billing.Controller.BaseProductController;

namespace MainApp.Controller.ProductView.Manifest
{
    internal class DailyGearRentalPackingProductForm : BaseProductForm<DailyGearRentalPackingProduct>
    {
        private readonly PriceForm Price;

        public DailyGearRentalPackingProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, DailyGearRentalPackingProduct entry) : base(productID, productCatalogID, entry)
        {
            Price = new PriceForm(entry.Price, PriceDefinitionOverride.NoOverride);
        }

        /// <summary>
        /// For a new product the ID is default, and the entry starts at a zero price with an empty
        /// ProductInfo.
        /// </summary>
        public DailyGearRentalPackingProductForm(AggregateID<ProductCatalog> productCatalogID) : this(default,
            productCatalogID, new DailyGearRentalPackingProduct(ProductPrice.Zero) { ProductInfo = new ProductInfo() })
        {
        }

        protected override string TypeTranslation => Tr.DailyGearRentalPacking;

        protected override VNode RenderSpecificFields()
        {
            return Price.Render();
        }

        protected override DailyGearRentalPackingProduct GetCurrentProduct() => new(Price.GetNewPrice());
    }
}
