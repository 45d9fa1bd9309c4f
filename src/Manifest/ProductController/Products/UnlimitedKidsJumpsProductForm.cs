using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using BC.Billing.ProductCatalog;
using BC.Products;
using MainApp.Billing.Controller.BaseProductController;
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

	protected override UnlimitedSportJumpsProduct GetCurrentProduct() => new UnlimitedSportJumpsProduct(Price.GetNewPrice(), ProductIdentity.Value, DepositAmount.Value);
}
