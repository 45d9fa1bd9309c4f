/*
 * Changes a number and a switch on the UI-frontend tab and reads them from ConfigProjection before
 * and after TestStore.Open reloads the store. A text that is not a number shows "Invalid value",
 * disables Apply and leaves the fresh value in place.
 */
using ACL.UI.React;
using BC.Webshop.Config;
using MainApp.Webshop.Controller.Backend.Config;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The UI-frontend tab of the webshop's config screen, driven through its form and its Apply button.</summary>
public class WebshopFrontendConfigTests
{
	static Func<VNode> Screen(UIFrontendConfigForm form) => () => ACL.MUI.DOM.Div(form.Render(), form.RenderButtons());

	[Fact]
	public void UiFrontend_ChangedThroughTheForm_SurvivesRestart()
	{
		using var store = new TestStore();
		var render = Screen(new UIFrontendConfigForm(() => ConfigProjection.Instance.UiFrontendConfig));

		// The field takes text; "12" becomes the int MaximumTicketQuantity asserted below.
		Type(render, "Maximum ticket quantity", "12");
		Type(render, "Show gift message to recipient", "true");
		Click(render, "Apply");

		var config = ConfigProjection.Instance.UiFrontendConfig;
		Assert.Equal(12, config.MiscellaneousSettings.MaximumTicketQuantity);
		Assert.True(config.Ticket.GiftMessageInfo.ShowGiftMessage);

		store.Open();
		config = ConfigProjection.Instance.UiFrontendConfig;
		Assert.Equal(12, config.MiscellaneousSettings.MaximumTicketQuantity);
		Assert.True(config.Ticket.GiftMessageInfo.ShowGiftMessage);
		// FrontendOrderContact was never touched, so after the reload it still equals the Default.
		Assert.Equal(UIFrontendConfigInfo.Default.FrontendOrderContact, config.FrontendOrderContact);
	}

	[Fact]
	public void UiFrontend_WrongQuantity_IsNotApplied()
	{
		using var store = new TestStore();
		var render = Screen(new UIFrontendConfigForm(() => ConfigProjection.Instance.UiFrontendConfig));

		Type(render, "Maximum ticket quantity", "many");
		Assert.True(Shows(render(), "Invalid value"));
		Assert.True(All(render()).Single(n => n.Tag == "button" && n.InnerText.Contains("Apply")).Attributes.ContainsKey("disabled"));
		// Ten is the fresh store's maximum ticket quantity; "many" did not replace it.
		Assert.Equal(10, ConfigProjection.Instance.UiFrontendConfig.MiscellaneousSettings.MaximumTicketQuantity);
	}
}
