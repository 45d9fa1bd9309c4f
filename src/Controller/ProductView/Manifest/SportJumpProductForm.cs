/*
 * Block ticket form for sport jumps that adds a single extra field, a product identity shown above
 * the quantity. It otherwise relies on the shared altitude, premium and quantity editing, and
 * GetCurrentProduct passes all four values to SportJumpProduct.
 */
using System.Linq;
using ACL.ES;
using ACL.MUI.Form;
using ACL.UI.React;
using BC;
using BC.Billing.ProductCatalog;
using BC.Products;
using BC.Webshop;
using MainApp.Controller.ProductView.Webshop;

namespace MainApp.Controller.ProductView.Manifest
{
    internal class SportJumpProductForm : BlockTicketProductForm<SportJumpProduct>
    {
        private readonly EditField<string> ProductIdentity;

        public SportJumpProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, SportJumpProduct product) : base(productID, productCatalogID, product)
        {
            // The third argument checks the identity with ProductIdentityHelper.IsUnique against
            // this product's ID, which is default for a new product.
            ProductIdentity = new EditField<string>(() => product.ProductIdentity, s => s,
                s => ProductIdentityHelper.IsUnique(s, productID));
        }

        public SportJumpProductForm(AggregateID<ProductCatalog> productCatalogID) : this(default,
            productCatalogID, new SportJumpProduct([], [], 1, null) { ProductInfo = new ProductInfo() })
        {
        }

        protected override string TypeTranslation => Tr.SportJump;

        protected override VNode RenderExtraFields() =>
            ProductIdentity.Render(Translation.WebsiteProductIdentity);

        protected override SportJumpProduct GetCurrentProduct() =>
            new(
                AltitudePrices.Select(a => a.GetAltitudePrice()).ToArray(),
                PremiumPrices.Select(p => p.GetPremiumPrice()).ToArray(),
                Quantity.Value, ProductIdentity.Value
            );
    }
}
