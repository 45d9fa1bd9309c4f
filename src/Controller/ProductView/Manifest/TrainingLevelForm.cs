/*
 * Edits one row of a training jump price list: quantity, name and price. Render picks the name
 * editor from the row's training level type. Level rows choose from the owner's GetLevels, course
 * rows choose from the configured course types, and any other type gets a free-text title.
 * GetTrainingJumpPrice assembles the current values into a new TrainingJumpPrice. The static
 * ShowAddButton lets the owning form decide whether a course row may still be added.
 */
using ACL.MUI;
using static ACL.MUI.DOM;
using ACL.MUI.Components;
using ACL.MUI.Form;
using BC.Billing.ProductCatalog;
using BC.Manifest.Config;
using BC.OrderItems;
using BC.Products;
using static MainApp.Billing.Controller.BaseProductController;
using MainApp.Controller.ProductView.Webshop;
using T = ACL.MUI.T;
using Tr = BC.Tr;
using Translation = BC.Webshop.Translation;
using VNode = ACL.UI.React.VNode;

namespace MainApp.Controller.ProductView.Manifest;

class TrainingLevelForm : Form<TrainingJumpPrice>
{
	/// <summary>
	/// Supplied by the owning form and called on every render of a level row, not cached.
	/// </summary>
	readonly Func<IEnumerable<string>> GetLevels;
	public EditField<int> Quantity { get; set; }
	public EditField<string> FullName { get; init; }
	public PriceForm Price { get; init; }
	
	public TrainingLevelForm(Func<IEnumerable<string>> getLevels, TrainingLevelType trainingLevelType) : this(getLevels, new TrainingJumpPrice(1, null, trainingLevelType, ProductPrice.Zero)) { }
	public TrainingLevelForm(Func<IEnumerable<string>> getLevels, TrainingJumpPrice item) : base(item, false, false, null)
	{
		GetLevels = getLevels;
		
		// These fields read their starting values from the item captured at construction.
		Quantity = new EditField<int>(() => item.Quantity, int.Parse, ErroneousState.NoLower1Number);
		FullName = new EditField<string>(() => item.FullName, s => s, ErroneousState.NoWhiteSpaceString);
		Price = new PriceForm(item.Price);
		RegisterForms(Price);
	}

	/// <summary>
	/// Course rows show an empty spacer of the same width in place of the quantity field so columns
	/// stay aligned. Their quantity is still passed into GetTrainingJumpPrice unchanged.
	/// </summary>
	public VNode Render() => Row(ACL.NUI.Styles.ItemsBaseline,
		Entry.TrainingLevelType==TrainingLevelType.Course ? Div(BasicStyles.W5C) : Quantity.Render(T.Quantity, BasicStyles.W5C),
		Entry.TrainingLevelType switch
		{
			TrainingLevelType.Level => RenderNamePicker(GetLevels(), Tr.Level),
			TrainingLevelType.Course => RenderNamePicker(ConfigProjection.Instance.CustomJumpTypesConfig.CourseTypeDefinitions?.Select(c=>c.FullName)??[], Tr.CourseType),
			_ => FullName.Render(T.Title)
		},
		Price.Render()
	);

	public TrainingJumpPrice GetTrainingJumpPrice() => new TrainingJumpPrice(Quantity.Value, FullName.Value, Entry.TrainingLevelType, Price.GetNewPrice());

	public static bool ShowAddButton(IEnumerable<TrainingJumpPrice> jumpPrices)
	{
		// When CourseTypeDefinitions is null, the lifted comparison is false. So this returns true
		// only when at least one course type is configured and no course row exists yet.
		return ConfigProjection.Instance.CustomJumpTypesConfig.CourseTypeDefinitions?.Length > 0
			       && !jumpPrices.Any(j => j.TrainingLevelType == TrainingLevelType.Course);
	}

	/// <summary>
	/// The dropdown label is the current name, or the fallback label when no name is set. Choosing
	/// an item writes it into FullName. This form's errors are listed in small red text unless
	/// HideErrors is set.
	/// </summary>
	VNode RenderNamePicker(IEnumerable<string> collection, string fallbackName) => Row(BasicStyles.W20C & ACL.NUI.Styles.ItemsBaseline,
		Div(DropdownPickerComponent<string>.Use((FullName.Value??fallbackName), collection, s => DOM.Text(s), s => FullName.Value = s, PopperComponent.Placement.BottomStart)),
		!HideErrors && HasErrors ? Div(Styles.RedText & ACL.NUI.Styles.GapX1 & ACL.NUI.Styles.TextSm, Errors.Select(e => Text(e))) : null
	);
}
