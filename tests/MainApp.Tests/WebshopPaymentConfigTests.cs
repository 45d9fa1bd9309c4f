/*
 * Tests for the webshop payment settings form that drive it through its rendered node tree, typing
 * into fields and clicking buttons. Each test builds the form from a lambda that reads
 * ConfigProjection.Instance.PaymentConfig, applies changes and checks the stored config, and some
 * checks are repeated after store.Open().
 */
using ACL.UI.React;
using BC.Billing.Payment;
using BC.Webshop.Config;
using MainApp.Webshop.Controller.Backend.Config;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>Settings › Webshop config › Payment: a manual payment type switched off and the tip tax, through the tab's form.</summary>
public class WebshopPaymentConfigTests
{
	/// <summary>
	/// Returns a renderer rather than a tree, so each call re-renders the form and its buttons and
	/// shows the state after the last interaction.
	/// </summary>
	static Func<VNode> Screen(PaymentConfigForm form) => () => DOM.Div(form.Render(), form.RenderButtons());

	[Fact]
	public void CashSwitchedOff_AndTipTax_SurviveRestart()
	{
		using var store = new TestStore();
		var render = Screen(new PaymentConfigForm(() => ConfigProjection.Instance.PaymentConfig));

		Type(render, "Cash", "false");
		Type(render, "Tip tax %", "19");
		Click(render, "Apply");
		Check();

		store.Open();
		Check();
		Assert.False(Field(Screen(new PaymentConfigForm(() => ConfigProjection.Instance.PaymentConfig))(), "Cash").Attributes.ContainsKey("checked"));
	}

	[Fact]
	public void OnlineTypeMovedFirst_KeepsItsPlace_AlsoAfterRestart()
	{
		using var store = new TestStore();
		var render = Screen(new PaymentConfigForm(() => ConfigProjection.Instance.PaymentConfig));
		// Re-evaluated on each call, so the second click finds the row at the place the first
		// click moved it to.
		VNode PayPalRow() => All(render()).Last(n => n.InnerText.Contains("PayPal (online)") && All(n).Any(c => c.Click != null && c.InnerText == "◀"));

		Clickable(PayPalRow(), "◀").Click!();
		Clickable(PayPalRow(), "◀").Click!();
		Click(render, "Apply");

		store.Open();
		// Two left moves put PayPal ahead of the payment engine, which stays second.
		Assert.Equal([EnginePaymentHandlingType.OnlinePaymentPayPal, EnginePaymentHandlingType.PaymentEngine], ConfigProjection.Instance.PaymentConfig.GetEnabledEnginePaymentHandlingTypes().Take(2));
		// Splitting on the heading removes it, so the "Online payment" match that follows can only
		// come from a row.
		var online = Screen(new PaymentConfigForm(() => ConfigProjection.Instance.PaymentConfig))().InnerText.Split("Online payment types")[1];
		Assert.True(online.IndexOf("PayPal (online)") < online.IndexOf("Online payment"));
	}

	static void Check()
	{
		var config = ConfigProjection.Instance.PaymentConfig;
		Assert.Equal([ManualPaymentHandlingType.Cash], config.DisabledManualTypes);
		// The 19 typed as a percentage is stored as the fraction 0.19.
		Assert.Equal(0.19m, config.TipTax);
	}

	[Fact]
	public void NegativeTipTax_IsNotApplied()
	{
		using var store = new TestStore();
		var render = Screen(new PaymentConfigForm(() => ConfigProjection.Instance.PaymentConfig));

		Type(render, "Tip tax %", "-5");
		// A negative tip tax leaves Apply disabled, so TipTax keeps its initial 0.
		Assert.True(All(render()).Single(n => n.Tag == "button" && n.InnerText.Contains("Apply")).Attributes.ContainsKey("disabled"));
		Assert.Equal(0m, ConfigProjection.Instance.PaymentConfig.TipTax);
	}
}
