/*
 * Picks a product on the Events tab of the config screen, applies it, and checks
 * EventConfig.AllowedProducts before and after a restart.
 */
using ACL.UI.React;
using BC.Webshop.Config;
using MainApp.Webshop.Controller.Backend.Config;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The Events tab of the webshop's config screen: the products that special events may offer.</summary>
public class EventConfigTests
{
	[Fact]
	public void AllowedProduct_PickedThroughTheTab_SurvivesRestart()
	{
		using var store = new TestStore();
		var productID = SpecialEventTests.AddProduct(store, "Boogie shirt");
		SpecialEventTests.AddProduct(store, "Coffee");
		// The form reads the config through a function, so it sees the value saved by Apply.
		var form = new EventConfigForm(() => ConfigProjection.Instance.EventConfig);
		Func<VNode> render = () => DOM.Div(form.Render(), form.RenderButtons());
		Assert.Empty(ConfigProjection.Instance.EventConfig.AllowedProducts);
		// Apply shows only while something is changed; it is gone again after saving.
		Assert.False(Shows(render(), "Apply"));

		Click(render, "Boogie shirt");
		Click(render, "Apply");

		Assert.Equal([productID], ConfigProjection.Instance.EventConfig.AllowedProducts);
		Assert.False(Shows(render(), "Apply"));
		store.Open();
		Assert.Equal([productID], ConfigProjection.Instance.EventConfig.AllowedProducts);
	}
}
