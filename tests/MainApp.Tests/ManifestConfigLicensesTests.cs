// The manifest config's tabs for auto permits, licenses and permits, payment and tickets, driven through their forms.
// Compiled only with MANIFEST_CONFIG_TABS until the forms leave src/Pending.props: their base ConfigForm<TInfo> lives in
// ConfigController.cs, which needs all nine tabs. Passed in a scratch build with stand-ins for the types still missing.
#if MANIFEST_CONFIG_TABS
using ACL.UI.React;
using BC;
using BC.Billing.Payment;
using BC.License;
using BC.Manifest.Config;
using BC.Permit;
using MainApp.Manifest.Controller.Backend.ConfigView;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class ManifestConfigLicensesTests
{
	static ConfigProjection Config => ConfigProjection.Instance;

	static Func<VNode> Screen<TInfo>(ConfigForm<TInfo> form) where TInfo : BC.Config.IConfigInfo =>
		() => DOM.Div(form.Render(), form.RenderButtons());

	static bool ApplyRefused(VNode root) =>
		All(root).Any(n => n.Tag == "button" && n.InnerText.Contains("Apply") && n.Attributes.ContainsKey("disabled"));

	static VNode Select(VNode root, int index = 0) => All(root).Where(n => n.Tag == "select").ElementAt(index);

	[Fact]
	public void AutoPermits_SetThroughTheTab_SurviveRestart()
	{
		using var store = new TestStore();
		var render = Screen(new PermitForm(() => Config.PermitConfig));
		Assert.Null(Config.PermitConfig.AutoPermits);

		Click(render, "Add another auto permit");
		Assert.True(Shows(render(), "Permit type cannot be 'none'."));
		Assert.True(ApplyRefused(render()));

		Select(render()).Change!(nameof(PermitType.TandemInstructor));
		Select(render(), 1).Change!(nameof(AutoPermitExpirationDefinition.EndOfYear));
		Type(render, "Tandem", "true", 1); // 0 is the permit picker's option "Tandem"
		Click(render, "Apply");

		var permit = Assert.Single(Config.PermitConfig.AutoPermits!);
		Assert.Equal((PermitType.TandemInstructor, AutoPermitExpirationDefinition.EndOfYear), (permit.Type, permit.ExpirationDefinition));
		Assert.Equal([LicenseType.Tandem], permit.RequiredLicenses);
		store.Open();
		Assert.Equal([LicenseType.Tandem], Assert.Single(Config.PermitConfig.AutoPermits!).RequiredLicenses);
	}

	[Fact]
	public void LicensesAndPermits_SetThroughTheTab_SurviveRestart()
	{
		using var store = new TestStore();
		var render = Screen(new LicensesAndPermitsForm(() => Config.LicensesAndPermitsConfig));

		Type(render, "Waiver", "true");
		Type(render, "Tandem master", "-1");
		Assert.True(ApplyRefused(render()));
		Type(render, "Tandem master", "30");
		Click(render, "Apply");
		Assert.Equal(30, Config.LicensesAndPermitsConfig.GetJumpPermissionCurrency(JumpCurrencyType.TandemMaster));
		Assert.Contains(LicenseType.Waiver, Config.LicensesAndPermitsConfig.EnabledLicenseTypes!);

		store.Open();
		Assert.Equal(30, Config.LicensesAndPermitsConfig.GetJumpPermissionCurrency(JumpCurrencyType.TandemMaster));
		Assert.Equal([LicenseType.Waiver], Config.LicensesAndPermitsConfig.EnabledLicenseTypes);
		Assert.Equal((default, true), Config.LicensesAndPermitsConfig.GetDefaultExpirationDate(LicenseType.Waiver));
	}

	[Fact]
	public void Payment_SetThroughTheTab_SurvivesRestart()
	{
		using var store = new TestStore();
		var render = Screen(new PaymentForm(() => Config.PaymentConfig));

		Click(render, "Add Fee");
		Type(render, "Flat fee", "1.5");
		Type(render, "Fee %", "2");
		Type(render, "Tip tax %", "-3");
		Assert.True(ApplyRefused(render()));
		Type(render, "Tip tax %", "7");
		Click(render, "Apply");

		var fee = Assert.Single(Config.PaymentConfig.PaymentFees);
		Assert.Equal(new CashPayment(), fee.PaymentType);
		Assert.Equal(3.5m, fee.GetFeeAmount(100));
		Assert.Equal(0.07m, Config.PaymentConfig.TipTax);
		store.Open();
		Assert.Equal(fee, Assert.Single(Config.PaymentConfig.PaymentFees));
		Assert.Equal(0.07m, Config.PaymentConfig.TipTax);
	}

	[Fact]
	public void Tickets_SetThroughTheTab_SurviveRestart()
	{
		using var store = new TestStore();
		var render = Screen(new TicketConfigForm(() => Config.TicketConfig));
		Assert.Equal(-1, Config.TicketConfig.MaximumFreeRideDowns);

		Type(render, Tr.RestrictTotalRideDownCount, "true");
		Type(render, "Maximum", "-2");
		Assert.True(ApplyRefused(render()));
		Type(render, "Maximum", "4");
		Click(render, "Apply");
		Assert.Equal(4, Config.TicketConfig.MaximumFreeRideDowns);

		store.Open();
		Assert.Equal(4, Config.TicketConfig.MaximumFreeRideDowns);
	}
}
#endif
