/*
 * Personal team ticket form that reuses all the block ticket editing from its base. It only
 * supplies the type label, a blank starting product, and the mapping from the child forms back to
 * a PersonalTeamTicketProduct.
 */
using System.Linq;
using ACL.ES;
using BC;
using BC.Billing.ProductCatalog;
using BC.Products;

namespace MainApp.Controller.ProductView.Manifest
{
    class PersonalTeamJumpProductForm : BlockTicketProductForm<PersonalTeamTicketProduct>
    {
        public PersonalTeamJumpProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, PersonalTeamTicketProduct product) : base(productID, productCatalogID, product)
        {
        }

        public PersonalTeamJumpProductForm(AggregateID<ProductCatalog> productCatalogID) : this(default,
            productCatalogID, new PersonalTeamTicketProduct([], [], 1) { ProductInfo = new ProductInfo() })
        {
        }

        protected override string TypeTranslation => Tr.PersonalTeamTicket;

        protected override PersonalTeamTicketProduct GetCurrentProduct() => new(
            AltitudePrices.Select(a => a.GetAltitudePrice()).ToArray(),
            PremiumPrices.Select(p => p.GetPremiumPrice()).ToArray(),
            Quantity.Value);
    }
}
