/*
 * Edits a per-jump gear rental product whose specific data is just a price. The PriceForm is
 * seeded from the entry, rendered by RenderSpecificFields, and read by GetCurrentProduct to build
 * the new product.
 */
using ACL.ES;
using ACL.UI.React;
using BC;
using BC.Billing.ProductCatalog;
using BC.Products;
using static MainApp.Billing.Controller.BaseProductController;

namespace MainApp.Controller.ProductView.Manifest
{
    internal class PerJumpGearRentalProductForm : BaseProductForm<PerJumpGearRentalProduct>
    {
        private readonly PriceForm Price;

        public PerJumpGearRentalProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, PerJumpGearRentalProduct entry) : base(productID, productCatalogID, entry)
        {
            Price = new PriceForm(entry.Price, PriceDefinitionOverride.NoOverride);
        }

        /// <summary>
        /// New-product path: a default ID, a zero-price product and an empty ProductInfo as the
        /// starting entry.
        /// </summary>
        public PerJumpGearRentalProductForm(AggregateID<ProductCatalog> productCatalogID) : this(default,
            productCatalogID, new PerJumpGearRentalProduct(ProductPrice.Zero) { ProductInfo = new ProductInfo() })
        {
        }

        protected override string TypeTranslation => Tr.PerJumpGearRental;

        protected override VNode RenderSpecificFields()
        {
            return Price.Render();
        }

        /// <summary>
        /// Only the edited price is passed to the new product.
        /// </summary>
        protected override PerJumpGearRentalProduct GetCurrentProduct() => new(Price.GetNewPrice());
    }
}
