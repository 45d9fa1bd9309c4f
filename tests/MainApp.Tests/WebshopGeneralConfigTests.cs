/*
 * Changes the currency, the payment due date and the contact-search waiver types on the general
 * tab. It checks them in ConfigProjection before and after TestStore.Open reloads the store. A
 * currency longer than three characters is shown as an error, and the stored value stays "EUR".
 */
using ACL.Sys;
using ACL.UI.React;
using BC.Webshop.Config;
using MainApp.Webshop.Controller.Backend.Config;
using VTurnIt.Waiver.Api;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>The general tab of the webshop's config screen, driven through its form and its Apply button.</summary>
public class WebshopGeneralConfigTests
{
	static Func<VNode> Screen(GeneralConfigForm form) => () => ACL.MUI.DOM.Div(form.Render(), form.RenderButtons());

	[Fact]
	public void General_ChangedThroughTheForm_SurvivesRestart()
	{
		using var store = new TestStore();
		var render = Screen(new GeneralConfigForm(() => ConfigProjection.Instance.GeneralConfig));

		Type(render, "Currency", "CHF");
		Type(render, "Due date enabled", "true");
		Type(render, "Days after ordering", "10");
		// "Tandem" is a waiver type checkbox; once ticked, EnabledWaiverTypesForContactSearch
		// holds only WaiverType.Tandem.
		Type(render, "Tandem", "true");
		Click(render, "Apply");

		var config = ConfigProjection.Instance.GeneralConfig;
		// ToCurrencyString(10) gives "10 CHF", which shows that the new currency also reaches
		// amount formatting.
		Assert.Equal(("CHF", 10, "10 CHF"), (config.Currency, config.PaymentDueDate.NumberOfDays, config.ToCurrencyString(10)));
		Assert.Equal([WaiverType.Tandem], config.EnabledWaiverTypesForContactSearch);
		// The language picker was not touched; German then English is what a fresh store holds.
		Assert.Equal([Languages.German, Languages.English], config.LanguagePickerLanguages);

		store.Open();
		config = ConfigProjection.Instance.GeneralConfig;
		Assert.Equal(("CHF", 10), (config.Currency, config.PaymentDueDate.NumberOfDays));
		Assert.Equal([WaiverType.Tandem], config.EnabledWaiverTypesForContactSearch);
	}

	[Fact]
	public void General_TooLongCurrency_IsNotApplied()
	{
		using var store = new TestStore();
		var render = Screen(new GeneralConfigForm(() => ConfigProjection.Instance.GeneralConfig));

		Type(render, "Currency", "EURO");
		// "EURO" has four characters, one over the limit, so the message shows and the stored
		// "EUR" stays.
		Assert.True(Shows(render(), "At most 3 characters"));
		Assert.True(All(render()).Single(n => n.Tag == "button" && n.InnerText.Contains("Apply")).Attributes.ContainsKey("disabled"));
		Assert.Equal("EUR", ConfigProjection.Instance.GeneralConfig.Currency);
	}
}
