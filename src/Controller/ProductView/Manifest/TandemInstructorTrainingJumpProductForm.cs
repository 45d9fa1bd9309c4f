/*
 * Edits a tandem instructor training jump product. The constructor seeds edit fields and form
 * lists from the entry, RenderSpecificFields draws them, and GetCurrentProduct reads their values
 * back into a new product. The catalog-only constructor starts from a blank product: prices from
 * ProductController.EmptyPriceArray, each mapped to a level-type TrainingJumpPrice with quantity 1
 * and no name, plus no reduced price, no identity, zero deposit and no restrictions. Every ticket
 * row is a TrainingLevelForm that shares GetLevels, so level dropdowns read the configured
 * training definitions each time they render.
 */
using ACL.ES;
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.MUI.Form;
using BC.Billing.Order;
using static MainApp.Billing.Controller.BaseProductController;
using BC.Billing.ProductCatalog;
using BC.Manifest.Config;
using BC.OrderItems;
using BC.Products;
using BC.Webshop;
using MainApp.Controller.ProductView.Webshop;
using Tr = BC.Tr;
using T = ACL.MUI.T;
using VNode = ACL.UI.React.VNode;


namespace MainApp.Controller.ProductView.Manifest;

class TandemInstructorTrainingJumpProductForm : BaseProductForm<TandemInstructorTrainingJumpProduct>
{
	readonly PriceForm ReducedPrice;
	/// <summary>
	/// Starts checked only when the entry already has a reduced price. GetCurrentProduct keeps
	/// ReducedPrice's value only while this is checked and otherwise stores null, so unchecking
	/// discards whatever price was typed.
	/// </summary>
	readonly BoolEditField HasReducedPrice;
	
	readonly FormList<TrainingLevelForm> Tickets;
	readonly EditField<string> ProductIdentity;
	readonly EditField<decimal> DepositAmount;
	
	readonly FormList<RestrictionBaseForm> Restrictions;
	
	public TandemInstructorTrainingJumpProductForm(AggregateID<ProductCatalog> productCatalogID)
		: this(default, productCatalogID, new TandemInstructorTrainingJumpProduct(ProductController.EmptyPriceArray((ProductPrice p) => new TrainingJumpPrice(1, null, TrainingLevelType.Level, p)), null, null, 0, null)
			{
				ProductInfo = new ProductInfo()
			}) { }
	
	public TandemInstructorTrainingJumpProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, TandemInstructorTrainingJumpProduct product) : base(productID, productCatalogID, product)
	{
		ReducedPrice = new PriceForm(Entry.ReducedPrice ?? ProductPrice.Zero);
		HasReducedPrice = new BoolEditField(() => Entry.ReducedPrice != null);
		
		Tickets = new FormList<TrainingLevelForm>(() => Entry.JumpPrices.Select(a => new TrainingLevelForm(GetLevels, a)));
		// The starting value is read only when the entry implements IIdentityProduct and is null
		// otherwise. Validation calls ProductIdentityHelper.IsUnique with this form's productID,
		// which is default for a new product.
		ProductIdentity = new EditField<string>(() => (Entry as IIdentityProduct)?.ProductIdentity, s => s, s => ProductIdentityHelper.IsUnique(s, productID));
		
		DepositAmount = new EditField<decimal>(() => Entry.DepositAmount, decimal.Parse);
		
		// A null restriction list on the entry gives a null source here. Restrictions for which
		// RestrictionFactory returns null are dropped by WhereNotNull.
		Restrictions = new FormList<RestrictionBaseForm>(() => Entry.Restrictions?.Select(RestrictionHelper.RestrictionFactory).WhereNotNull());
		RestrictionHelper.AddRestrictions(Restrictions);
		
		RegisterForms(Tickets, ReducedPrice, Restrictions);
	}
	
	protected override string TypeTranslation => Tr.CourseJump;

	/// <summary>
	/// Returns the full names of the configured tandem instructor training definitions, or an empty
	/// sequence when none are configured. It is evaluated on each call, so rows pick up the
	/// configuration current at render time.
	/// </summary>
	IEnumerable<string> GetLevels()
		=> ConfigProjection.Instance.CustomJumpTypesConfig.TandemInstructorTrainingDefinitions.EmptyIfNull().Select(tit => tit.FullName);
	
	/// <summary>
	/// The level and freestyle add buttons always show. The course button shows only when
	/// TrainingLevelForm.ShowAddButton allows it, so once one course row exists the button
	/// disappears until that row is removed.
	/// </summary>
	protected override VNode RenderSpecificFields() => Fragment(
		Row(BasicStyles.AlignItemsBaseline, 
			ProductIdentity.Render(Translation.WebsiteProductIdentity),
			DepositAmount.Render(Translation.Deposit)
		),
		
		RestrictionHelper.RenderRestrictions(Restrictions),
		
		Row(
			HasReducedPrice.Render(Tr.SetOverridePrice),
			HasReducedPrice.Value ? ReducedPrice.Render() : null
		),
		
		Fragment(Tickets.Select(a => Row(
			Tickets.RenderUpDownHorizontal(a), 
			a.Render(), 
			Button(T.Remove, ButtonType.Red, () => Tickets.Remove(a), true, Size.Small)))),
		
		RenderAddButton(T.Add2(Tr.Level), TrainingLevelType.Level),
		RenderAddButton(T.Add2(Tr.Text), TrainingLevelType.Freestyle),
		TrainingLevelForm.ShowAddButton(Tickets.Select(a => a.GetTrainingJumpPrice())) ? RenderAddButton(T.Add2(Translation.Course), TrainingLevelType.Course) : null
	);
	
	/// <summary>
	/// Jump prices are taken in the rows' current order, which the up/down controls can change.
	/// Restriction forms that return null from GetNewRestriction are left out.
	/// </summary>
	protected override TandemInstructorTrainingJumpProduct GetCurrentProduct() => new TandemInstructorTrainingJumpProduct(
		Tickets.Select(a => a.GetTrainingJumpPrice()).ToArray(),
		HasReducedPrice.Value ? ReducedPrice.GetNewPrice() : null,
		ProductIdentity.Value,
		DepositAmount.Value,
		Restrictions.Select(r => r.GetNewRestriction()).WhereNotNull().ToArray()
	);
	
	/// <summary>
	/// Each click appends a fresh row of the given type with quantity 1, no name and a zero price.
	/// </summary>
	VNode RenderAddButton(string label, TrainingLevelType trainingLevelType) => Button(label, default(ButtonType),
		() => Tickets.Add(new TrainingLevelForm(GetLevels, trainingLevelType)), true, Size.Small);
}
