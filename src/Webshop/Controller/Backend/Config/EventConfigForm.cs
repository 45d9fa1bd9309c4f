/*
 * Edits which catalog products an event configuration allows. The list starts from the stored
 * config's product IDs. A filter widget offers every enabled catalog product and appends the
 * chosen ID to that same list. Render shows each selected product as a pill whose delete button
 * removes it. GetNewConfig copies the list, in its current order, into the new config.
 */
using ACL.MUI;
using ACL.MUI.Form;
using ACL.NUI;
using ACL.UI.React;
using BC.Billing;
using BC.Billing.ProductCatalog;
using BC.Config.Webshop;
using ACL.ES;
using static ACL.MUI.DOM;

namespace MainApp.Webshop.Controller.Backend.Config;

internal class EventConfigForm : ConfigForm<EventConfigInfo> {
    private readonly FilterHelper.FiltersForm<AggregateID<Product>> Filter;
    private readonly EditFieldList<EditField<AggregateID<Product>>> AllowedProducts;

    public EventConfigForm(Func<EventConfigInfo> getConfig) : base(getConfig) {
	// Seeds the editable list from GetConfig().AllowedProducts, wrapping each stored ID in its own
	// field.
	AllowedProducts = new(() => GetConfig().AllowedProducts.Select(p => new EditField<AggregateID<Product>>(() => p)));
	// Disabled catalog entries are left out, so they cannot be offered for adding.
	var availableProducts = Projection<ProductCatalogProjection>.Instance.GetAllProducts()
		.Where(entry => !entry.IsDisabled)
		.Select(e => e.ProductID);

	// This deferred query reads AllowedProducts each time it is enumerated, so the filter sees
	// later adds and removes.
	var selectedProducts = AllowedProducts.Select(p => p.Value);
	// Returns null when the ID is missing from the catalog or has no product info or title.
	string GetProductName(AggregateID<Product> id) => Projection<ProductCatalogProjection>.Instance[id]?.Product.ProductInfo?.Title;
	void AddProduct(AggregateID<Product> id) => AllowedProducts.Add(new(() => id));
	// The search-text delegate yields the title as a one-item sequence, or an empty sequence when
	// there is no title.
	Filter = new(availableProducts, selectedProducts, GetProductName, AddProduct, id => Projection<ProductCatalogProjection>.Instance[id]?.Product.ProductInfo?.Title?.ToString().Yield() ?? Enumerable.Empty<string>(), [FilterHelper.TandemProductFilter, FilterHelper.SportJumpFilter, FilterHelper.SpecialtyJumpFilter, FilterHelper.AffFilter, FilterHelper.TandemInstructorTrainingFilter, FilterHelper.SimpleProductFilter],[FilterHelper.ProductCatalogFilter]);

	RegisterForms(AllowedProducts);
    }

    public override VNode Render() {
	var pillStyle = Styles.RoundedLg & Styles.PX4 & Styles.PY2;
	var containerStyle = Styles.FlexWrap & Styles.GapX3 & Styles.GapY2 & Styles.ML2;
	// Each pill's delete button removes exactly that field from AllowedProducts.
	return DOM.Div(DOM.Row(containerStyle & Styles.MT4 & Styles.MB4,
		   AllowedProducts.Select(f => DOM.Row(Styles.ItemsBaseline & pillStyle & Styles.BgEmerald400,
						       DOM.Text(Projection<ProductCatalogProjection>.Instance[f.Value]?.Product.ProductInfo?.Title),
						       DOM.IconButton(IconButtonType.Delete, () => AllowedProducts.Remove(f))))),
		       Filter.Render());
    }

    protected override EventConfigInfo GetNewConfig() {
	return new(AllowedProducts.Select(f => f.Value).ToArray());
    }
}
