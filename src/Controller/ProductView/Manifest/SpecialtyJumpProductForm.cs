/*
 * Block ticket form for specialty jumps that adds two fields above the shared quantity and price
 * lists: a product identity checked for uniqueness, and a specialty jump chosen from the
 * configured definitions. RenderExtraFields puts both in one fixed-width column. GetCurrentProduct
 * combines them with the base altitude, premium and quantity values.
 */
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Components;
using ACL.MUI.Form;
using ACL.UI.React;
using BC;
using BC.Billing.ProductCatalog;
using BC.Manifest.Config;
using BC.Products;
using BC.Webshop;
using MainApp.Controller.ProductView.Webshop;
using static ACL.MUI.DOM;

namespace MainApp.Controller.ProductView.Manifest
{
    internal class SpecialtyJumpProductForm : BlockTicketProductForm<SpecialtyJumpProduct>
    {
        private readonly EditField<string> SpecialtyJump;
        private readonly EditField<string> ProductIdentity;

        public SpecialtyJumpProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, SpecialtyJumpProduct product) : base(productID, productCatalogID, product)
        {
            SpecialtyJump = new EditField<string>(() => Entry.SpecialtyJump, s => s, ErroneousState.NoWhiteSpaceString);
            // The identity is read from the constructor argument. The IsUnique check gets this
            // product's ID, which is default when a new product is being created.
            ProductIdentity = new EditField<string>(() => product.ProductIdentity, s => s,
                s => ProductIdentityHelper.IsUnique(s, productID));
        }

        public SpecialtyJumpProductForm(AggregateID<ProductCatalog> productCatalogID) : this(default,
            productCatalogID, new SpecialtyJumpProduct(null, [], [], 1, null) { ProductInfo = new ProductInfo() })
        {
        }

        protected override string TypeTranslation => Tr.SpecialtyJump;

        protected override VNode RenderExtraFields()
        {
            return Div(BasicStyles.W20C,
                ProductIdentity.Render(Translation.WebsiteProductIdentity),
                DropdownPickerComponent<SpecialtyJumpDefinition>.Use((SpecialtyJump.Value ?? Tr.Level),
                    Projection<ConfigProjection>.Instance.CustomJumpTypesConfig.SpecialtyJumpDefinitions.EmptyIfNull(),
                    a => DOM.Text(a.FullName),
                    a => SpecialtyJump.Value = a.FullName)
            );
        }

        protected override SpecialtyJumpProduct GetCurrentProduct() => new(SpecialtyJump.Value,
            AltitudePrices.Select(a => a.GetAltitudePrice()).ToArray(),
            PremiumPrices.Select(p => p.GetPremiumPrice()).ToArray(), Quantity.Value,
            ProductIdentity.Value);
    }
}
