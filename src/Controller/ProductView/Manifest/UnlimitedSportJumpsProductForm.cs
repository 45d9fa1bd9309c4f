/*
 * Edits an unlimited sport jumps product: a website product identity, a deposit amount and a
 * price. The catalog-only constructor starts a new product with a zero price, a null identity and
 * a zero deposit. RenderSpecificFields shows identity and deposit on one row above the price, and
 * GetCurrentProduct rebuilds the product from the three current values.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using BC.Billing.ProductCatalog;
using BC.Products;
using static MainApp.Billing.Controller.BaseProductController;
using MainApp.Controller.ProductView.Webshop;
using static ACL.MUI.DOM;
using Tr = BC.Tr;
using Translation = BC.Webshop.Translation;

namespace MainApp.Controller.ProductView.Manifest;

partial class UnlimitedSportJumpsProductForm : BaseProductForm<UnlimitedSportJumpsProduct>
{
	readonly EditField<string> ProductIdentity;
	readonly PriceForm Price;
	readonly EditField<decimal> DepositAmount;

	public UnlimitedSportJumpsProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, UnlimitedSportJumpsProduct entry) : base(productID, productCatalogID, entry)
	{
		// Validation calls ProductIdentityHelper.IsUnique with this form's productID, which is
		// default for a product not yet saved.
		ProductIdentity = new EditField<string>(() => Entry.ProductIdentity, s => s, s => ProductIdentityHelper.IsUnique(s, productID));
		Price = new PriceForm(entry.Price);
		// Parsed with decimal.Parse, which uses the current culture's number format, so the
		// decimal separator depends on the culture.
		DepositAmount = new EditField<decimal>(() => Entry.DepositAmount, decimal.Parse);
		RegisterForms(Price);
	}

	public UnlimitedSportJumpsProductForm(AggregateID<ProductCatalog> productCatalogID) : this(default, productCatalogID, new UnlimitedSportJumpsProduct(ProductPrice.Zero, null, 0)
		{
			ProductInfo = new ProductInfo()
		}) { }

	protected override string TypeTranslation => Tr.UnlimitedSportJumps;
	
	protected override ACL.UI.React.VNode RenderSpecificFields()
	{
		return Fragment(
				Row(
					ProductIdentity.Render(Translation.WebsiteProductIdentity),
					DepositAmount.Render(Translation.Deposit)
					),
				Price.Render());
	}

	/// <summary>
	/// The arguments follow the constructor's order: price, identity, deposit.
	/// </summary>
	protected override UnlimitedSportJumpsProduct GetCurrentProduct() => new UnlimitedSportJumpsProduct(Price.GetNewPrice(), ProductIdentity.Value, DepositAmount.Value);
}
