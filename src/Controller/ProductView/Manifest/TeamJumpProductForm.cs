/*
 * Edits a team ticket product by adding a team size field to the block-ticket form. The altitude
 * prices, premium prices and quantity come from the base form, and GetCurrentProduct combines them
 * with the team size into a new TeamTicketProduct.
 */
using ACL.ES;
using ACL.MUI;
using ACL.MUI.Form;
using BC.Billing.ProductCatalog;
using BC.Manifest.Config;
using BC.Products;
using static MainApp.Billing.Controller.BaseProductController;
using Tr = BC.Tr;


namespace MainApp.Controller.ProductView.Manifest;

class TeamJumpProductForm : BlockTicketProductForm<TeamTicketProduct>
{
	readonly EditField<int> TeamSize;

	public TeamJumpProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, TeamTicketProduct product) : base(productID, productCatalogID, product)
	{
		// Parsed with int.Parse and flagged by ErroneousState.NoLower1Number, so a team of 0 or
		// fewer members is an error.
		TeamSize = new EditField<int>(()=>Entry.TeamSize, int.Parse, ErroneousState.NoLower1Number);
	}

	/// <summary>
	/// A new product starts with a team size of 1, empty altitude and premium price arrays, and a
	/// quantity of 1.
	/// </summary>
	public TeamJumpProductForm(AggregateID<ProductCatalog> productCatalogID) : this(default, productCatalogID, new TeamTicketProduct(1, [], [], 1)
	{
		ProductInfo = new ProductInfo()
	}) { }

	protected override string TypeTranslation => Tr.TeamTicket;
	protected override ACL.UI.React.VNode RenderExtraFields()
	{
		return TeamSize.Render(Tr.Members);
	}
	
	protected override TeamTicketProduct GetCurrentProduct() => new(
		TeamSize.Value,
		AltitudePrices.Select(a => a.GetAltitudePrice()).ToArray(),
		PremiumPrices.Select(p => p.GetPremiumPrice()).ToArray(),
		Quantity.Value
	);
}
