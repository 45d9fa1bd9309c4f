/*
 * Edits an unlimited jumps product, which has a single price. The catalog-only constructor creates
 * a new product with a zero price, and GetCurrentProduct wraps the price form's current value in a
 * new product.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using BC.Billing.ProductCatalog;
using BC.Products;
using static MainApp.Billing.Controller.BaseProductController;
using MainApp.Controller.ProductView.Webshop;
using Tr = BC.Tr;


namespace MainApp.Controller.ProductView.Manifest;

class UnlimitedJumpsProductForm : BaseProductForm<UnlimitedJumpsProduct>
{
	readonly PriceForm Price;

	public UnlimitedJumpsProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, UnlimitedJumpsProduct entry) : base(productID, productCatalogID, entry)
	{
		Price = new PriceForm(entry.Price);
	}
	
	/// <summary>
	/// Passes a default product ID, so this form edits a product that has not been saved yet.
	/// </summary>
	public UnlimitedJumpsProductForm(AggregateID<ProductCatalog> productCatalogID) : this(default, productCatalogID, new UnlimitedJumpsProduct(ProductPrice.Zero)
	{
		ProductInfo = new ProductInfo()
	}) { }

	protected override string TypeTranslation => Tr.UnlimitedJumps;
	protected override ACL.UI.React.VNode RenderSpecificFields() => Price.Render();
	protected override UnlimitedJumpsProduct GetCurrentProduct() => new UnlimitedJumpsProduct(Price.GetNewPrice());
}
