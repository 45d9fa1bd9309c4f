/*
 * Tests the product catalog screen, mostly through a controller limited to gear-rental forms. Each
 * test adds a catalog, then a product priced by its gross amount under a 19 % tax rate registered
 * by OpenScreen. The tests read ProductCatalogProjection before and after store.Open(). They check
 * that disabling drops a product from the enabled list and that invalid input stores nothing. The
 * last test uses the full ProductController to check that untouched new forms offer Close and to
 * list the AFF form's type choices.
 */
using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using BC.Billing.ProductCatalog;
using BC.Billing.TaxRate;
using BC.Products;
using BC.Billing.TaxRate.Command;
using MainApp.Billing.Controller;
using MainApp.Controller.ProductView.Manifest;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class ProductTests
{
	/// <summary>
	/// The product screen as ProductController makes it, with the gear-rental forms only: ProductController itself joins
	/// when every product type's form is in the build.
	/// </summary>
	class GearProductController : BaseProductController
	{
		/// <summary>
		/// Any other product type throws NotSupportedException, so this screen can only open
		/// gear-rental products. A copy passes default in place of the product's ID.
		/// </summary>
		protected override IProductForm MakeForm(ProductEntry product, bool makeCopy) => product.Product switch
		{
			PerJumpGearRentalProduct p => new PerJumpGearRentalProductForm(makeCopy ? default : product.ProductID, product.ProductCatalogID, p),
			_ => throw new NotSupportedException()
		};

		/// <summary>
		/// This is the only new-product button, so "New gear rental" in the tests opens an empty
		/// form for the current catalog.
		/// </summary>
		protected override VNode RenderNewProductButtons(AggregateID<ProductCatalog> productCatalogID, Action<IProductForm> setNewProduct) =>
			ACL.MUI.DOM.Button("New gear rental", () => setNewProduct(new PerJumpGearRentalProductForm(productCatalogID)));
	}

	/// <summary>
	/// Registers the tax rate before the controller is made. It returns the rate so tests can
	/// compare the product's price against it.
	/// </summary>
	static (Func<VNode> Render, AggregateID<TaxRate> Vat) OpenScreen(TestStore store)
	{
		var vat = AggregateID<TaxRate>.Create();
		// The rate is 0.19, so a gross of 23.80 gives a net of 23.80 / 1.19 = 20.00.
		store.Bus.Send(new RegisterTaxRate(vat, new TaxRateInfo("VAT", [new Tax("VAT", 0.19m)], 0.19m)));
		var controller = new GearProductController();
		return (() => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render()), vat);
	}

	/// <summary>Types the title in each of the languages the form offers (German and English).</summary>
	static void TypeTitle(Func<VNode> render, string title)
	{
		// The first Title is typed in the form's starting language; clicking EN switches the field
		// to English for the second.
		Type(render, "Title", title);
		Click(render, "EN");
		Type(render, "Title", title);
	}

	static void AddCatalogAndRigRental(Func<VNode> render)
	{
		Click(render, "Add Product catalog");
		Type(render, "Name", "Summer");
		Click(render, "Apply");
		Click(render, "New gear rental");
		TypeTitle(render, "Rig rental");
		// Picks the registered rate by the start of its label.
		Click(render, "VAT (");
		Type(render, "Gross", "23.80");
		Click(render, "Apply");
	}

	[Fact]
	public void CatalogAndProductWithPrice_SurviveRestart()
	{
		using var store = new TestStore();
		var (render, vat) = OpenScreen(store);
		AddCatalogAndRigRental(render);

		var catalog = Assert.Single(ProductCatalogProjection.Instance);
		// The catalog's start defaults to today, and the catalog is not disabled.
		Assert.Equal(("Summer", Time.Today, false), (catalog.Info.Name, catalog.Info.Begin, catalog.IsDisabled));
		var product = Assert.Single(catalog.Products.Values);
		var rental = Assert.IsType<PerJumpGearRentalProduct>(product.Product);
		// The typed gross of 23.80 is stored with a net of 20.00 under the chosen rate.
		Assert.Equal(("Rig rental", vat, 20.00m, 23.80m), (product.GetTitle(), rental.Price.TaxRateID, rental.Price.NetAmount, rental.Price.GrossAmount));
		// The projection also finds the product by its ID alone, returning the same object.
		Assert.Same(product, ProductCatalogProjection.Instance[product.ProductID]);
		Assert.True(Shows(render(), "Rig rental"));

		store.Open();
		var after = Assert.Single(ProductCatalogProjection.Instance.GetAllEnabledProducts());
		Assert.Equal((product.ProductID, catalog.ProductCatalogID, "Summer"), (after.ProductID, after.ProductCatalogID, after.ProductCatalog.Info.Name));
		Assert.Equal(rental, after.Product);
		// After reopening, the current price keeps its net, gross and rate.
		Assert.Equal(new BC.Billing.Invoice.PriceInfo(20.00m, 23.80m, 0.19m), after.Product is PerJumpGearRentalProduct p ? p.Price.GetCurrentPrice() : null);
	}

	[Fact]
	public void DisabledProduct_LeavesTheEnabledList()
	{
		using var store = new TestStore();
		var (render, _) = OpenScreen(store);
		AddCatalogAndRigRental(render);
		Assert.Single(ProductCatalogProjection.Instance.GetAllEnabledProducts());

		Click(render, "Disable");
		Assert.Empty(ProductCatalogProjection.Instance.GetAllEnabledProducts());
		Assert.True(Assert.Single(ProductCatalogProjection.Instance.GetAllProducts()).IsDisabled);
		// A disabled product is hidden until "Show disabled" is set.
		Assert.False(Shows(render(), "Rig rental"));
		Type(render, "Show disabled", "true");
		Assert.True(Shows(render(), "Rig rental"));

		store.Open();
		Assert.Empty(ProductCatalogProjection.Instance.GetAllEnabledProducts());
		// After reopening, the product stays disabled, and IsValid gives ProductDisabled as the
		// reason.
		Assert.False(Assert.Single(ProductCatalogProjection.Instance.GetAllProducts()).IsValid(out var reason));
		Assert.Equal(InvalidReason.ProductDisabled, reason);
	}

	[Fact]
	public void WrongInput_ShowsErrorAndIsNotSaved()
	{
		using var store = new TestStore();
		var (render, _) = OpenScreen(store);
		Click(render, "Add Product catalog");
		Type(render, "Name", "Summer");
		Click(render, "Apply");
		Click(render, "New gear rental");

		// A negative gross shows its error at once, and Apply with it still saves nothing.
		Type(render, "Gross", "-5");
		Assert.True(Shows(render(), "Must not be negative"));
		TypeTitle(render, "Rig rental");
		Click(render, "Apply");
		Assert.Empty(ProductCatalogProjection.Instance.GetAllProducts());

		Type(render, "Gross", "10");
		// An end long before the start fails with the start/end error, although the gross is now
		// valid.
		Type(render, "End", "2000-01-01");
		Click(render, "Apply");
		Assert.True(Shows(render(), "The start must not be after the end"));
		Assert.Empty(ProductCatalogProjection.Instance.GetAllProducts());
	}

	[Fact]
	public void NewProducts_Untouched_ShowClose_AffProductTypeOffersEachTypeOnceWithItsLabel()
	{
		using var store = new TestStore();
		var controller = new MainApp.Controller.ProductView.ProductController();
		Func<VNode> render = () => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());
		Click(render, "Add Product catalog");
		Type(render, "Name", "Summer");
		Click(render, "Apply");
		Click(render, "Sport jump");
		Assert.True(Shows(render(), "Close")); // an untouched new form is unchanged
		Click(render, "Close");
		Click(render, "AFF jump");
		Assert.True(Shows(render(), "Close")); // also where the form adds its restriction rows while it is built

		// Finds the row whose first child reads "Type" and collects the clickable labels in its
		// second child.
		var types = All(All(render()).First(n => n.Children.Count == 2 && n.Children[0].InnerText == "Type").Children[1]).Where(n => n.Click != null).Select(n => n.InnerText);
		// Each type is offered once, in this order.
		Assert.Equal(["Voucher", "Ticket", "VoucherCourse", "ServiceVoucher", "AFF", "Code", "Print", "Donation", "Jump", "TandemVideo"], types);
	}
}
