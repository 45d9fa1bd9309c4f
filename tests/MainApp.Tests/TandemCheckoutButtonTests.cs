/*
 * A tandem checkout button is set up through TandemCheckoutButtonController with a name, a display
 * name, the order form switch, a product to sell found by search, and the Type filter. The
 * projection must keep all of these, and the disable must hide the button from the list. After the
 * store is reopened, the same ID, product and filter must come back. Without the Type filter, the
 * button is refused with a message.
 */
using ACL.ES;
using ACL.UI.React;
using BC.Billing.ProductCatalog;
using BC.Webshop.TandemCheckoutButton;
using MainApp.Webshop.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class TandemCheckoutButtonTests
{
	[Fact]
	public void ButtonWithProductAndFilter_SurvivesRestart()
	{
		using var store = new TestStore();
		var productID = SpecialEventTests.AddProduct(store, "Video upgrade");
		var controller = new TandemCheckoutButtonController();
		VNode render() => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());

		Click(render, "Add");
		Type(render, "Name", "Video");
		Type(render, "Display name", "Add a video");
		// Typing true turns the switch on; the assertion below reads it as
		// OrderFormDisplay.IsEnabled.
		Type(render, "Show in order edit", "true");
		PickProduct(render, "Video upgrade");
		// Clicking Type sets the filter to tandems, the ProductTypeFilter checked below.
		Click(render, "Type");
		Click(render, "Apply");
		var entry = Assert.Single(TandemCheckoutButtonProjection.Instance);
		Assert.Equal(("Video", "Add a video", productID, true, true), (entry.Info.Name, (string)entry.Info.DisplayName,
			Assert.Single(entry.Info.ProductsToSell), entry.Info.TandemCheckoutDisplay.IsEnabled, entry.Info.OrderFormDisplay.IsEnabled));
		Assert.Equal(new ProductTypeFilter(ProductType.Tandem), entry.Info.ProductFilter);

		ClickTitled(render, "Disable");
		Assert.True(Assert.Single(TandemCheckoutButtonProjection.Instance).IsDisabled);
		// A disabled button no longer shows in the list.
		Assert.False(Shows(render(), "Video"));

		store.Open();
		var after = Assert.Single(TandemCheckoutButtonProjection.Instance);
		Assert.Equal((entry.TandemCheckoutButtonID, "Video", productID, true), (after.TandemCheckoutButtonID, after.Info.Name, after.Info.ProductsToSell[0], after.IsDisabled));
		Assert.Equal(entry.Info.ProductFilter, after.Info.ProductFilter);
	}

	[Fact]
	public void ButtonWithoutMatchingOrderItems_IsRefused()
	{
		using var store = new TestStore();
		SpecialEventTests.AddProduct(store, "Video upgrade");
		var controller = new TandemCheckoutButtonController();
		VNode render() => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());

		Click(render, "Add");
		Type(render, "Name", "Video");
		Type(render, "Display name", "Add a video");
		PickProduct(render, "Video upgrade");
		Click(render, "Apply");
		// Without the Type filter, the button matches no order items and Apply is refused.
		Assert.True(Shows(render(), "A button needs the order items it matches"));
		Assert.Empty(TandemCheckoutButtonProjection.Instance);
	}


	/// <summary>Searches the products to sell for <paramref name="title"/> and picks it.</summary>
	private static void PickProduct(Func<VNode> render, string title)
	{
		// The search field is the input whose placeholder is Add Product. Typing the title lists
		// the product, which is then clicked.
		All(render()).First(n => n.Attributes.GetValueOrDefault("placeholder") == "Add Product").Change!(title);
		Click(render, title);
	}

	/// <summary>
	/// Finds the first clickable node whose title attribute matches, and clicks it.
	/// </summary>
	private static void ClickTitled(Func<VNode> render, string title) =>
		All(render()).First(n => n.Click != null && n.Attributes.GetValueOrDefault("title") == title).Click!();
}
