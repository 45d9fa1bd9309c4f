/*
 * Base for product forms that adds a product identity text field. It reads the identity only when
 * the entry implements IIdentityProduct and otherwise gets null. The text is kept as typed and
 * checked for uniqueness against this product's ID.
 */
using BC.Webshop;

namespace MainApp.Controller.ProductView.Webshop
{
    internal abstract class ConfiguredLanguagesProductForm<TProduct> : Billing.Controller.BaseProductController.BaseProductForm<TProduct> where TProduct : BC.Billing.ProductCatalog.Product
    {
        protected readonly MUI.Form.EditField<string> ProductIdentity;

        protected ConfiguredLanguagesProductForm(ACL.ES.AggregateID<BC.Billing.ProductCatalog.Product> productID, ACL.ES.AggregateID<BC.Billing.ProductCatalog.ProductCatalog> productCatalogID, TProduct entry) : base(productID, productCatalogID, entry)
        {
            ProductIdentity = new(() => (Entry as BC.Products.IIdentityProduct)?.ProductIdentity, s => s, s => ProductIdentityHelper.IsUnique(s, ProductID));
        }
    }
}
