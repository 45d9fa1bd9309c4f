/*
 * Changes colours and a sidebar switch on the UI-Backend tab and checks them in ConfigProjection
 * before and after TestStore.Open reloads the store. A fresh form over the reloaded config then
 * shows that a blank colour disables Apply and keeps the stored colour. TypeColor stands in for
 * Ui.Type because a colour field holds two inputs.
 */
using ACL.UI.React;
using BC.Webshop.Config;
using MainApp.Webshop.Controller.Backend.Config;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The UI-Backend tab of the webshop's config screen (colours, search results, item values), driven through its form.</summary>
public class WebshopUiConfigTests
{
	/// <summary>
	/// The function renders anew on each call, so the helpers see the form after every change.
	/// </summary>
	static Func<VNode> Screen(UiConfigForm form) => () => ACL.MUI.DOM.Div(form.Render(), form.RenderButtons());

	/// <summary>A colour field has a text and a colour input: types into the text one.</summary>
	static void TypeColor(Func<VNode> render, string label, string text) =>
		All(All(render()).Last(n => n.Children.Any(c => c.InnerText.Trim() == label) && All(n).Any(c => c.Change != null))).First(c => c.Change != null).Change!(text);

	[Fact]
	public void UiConfig_ChangedThroughTheForm_SurvivesRestart_EmptyColourRefused()
	{
		using var store = new TestStore();
		var render = Screen(new UiConfigForm(() => ConfigProjection.Instance.UiConfig));

		// Ui.Type's Field only matches a label whose subtree holds exactly one input. A colour
		// field holds two inputs, so TypeColor picks the first one, which is the text input.
		TypeColor(render, "Deposit booking color", "#123456");
		// The "Voucher" colour is stored per order item type and read back through
		// GetOrderItemColor(OrderItemType.Voucher).
		TypeColor(render, "Voucher", "#00ff00");
		Type(render, "Hide the sidebar's submenu icons", "true");
		Click(render, "Apply");
		Assert.Equal(("#123456", "#00ff00", true), (ConfigProjection.Instance.UiConfig.DepositColor,
			ConfigProjection.Instance.UiConfig.GetOrderItemColor(OrderItemType.Voucher), ConfigProjection.Instance.UiConfig.HideSidebarSubMenuIcons));

		store.Open();
		var config = ConfigProjection.Instance.UiConfig;
		Assert.Equal(("#123456", "#00ff00", true), (config.DepositColor, config.GetOrderItemColor(OrderItemType.Voucher), config.HideSidebarSubMenuIcons));
		// The PDF entry of the item properties is read back from the reloaded store as exactly a
		// PdfProperty.
		Assert.IsType<PdfProperty>(config.OrderItemPropertyInfo.OrderItemProperties[PropertyType.PDF]);

		// A new form over the reloaded config, so the refused blank is tested against stored
		// values.
		render = Screen(new UiConfigForm(() => ConfigProjection.Instance.UiConfig));
		TypeColor(render, "Deposit booking color", " ");
		Assert.True(All(render()).Single(n => n.Tag == "button" && n.InnerText.Contains("Apply")).Attributes.ContainsKey("disabled"));
		// The colour stored before the reload is still there after the blank was refused.
		Assert.Equal("#123456", ConfigProjection.Instance.UiConfig.DepositColor);
	}
}
