/*
 * Creates, edits and disables expiration dates on the controller's screen, then checks
 * ExpirationDateProjection before and after a restart, including which entry is the ticket or
 * voucher default. The second test presses Save on a disabled button to show that a zero number or
 * a missing rule saves nothing.
 */
using BC.Billing.ExpirationDate;
using MainApp.Billing.Controller;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class ExpirationDateTests
{
	[Fact]
	public void CreateChangeDefaults_SurvivesRestart()
	{
		using var store = new TestStore();
		var controller = new ExpirationDateController();
		var render = controller.Render;

		Click(render, "New");
		Type(render, "Title", "Two years");
		Type(render, "Number", "2");
		Click(render, "Add rule");
		// The index picks the second Type field, the one belonging to the rule just added.
		Type(render, "Type", "EndOfYear", 1);
		Type(render, "Default for tickets", "true");
		Click(render, "Save");
		var entry = Assert.Single(ExpirationDateProjection.Instance);
		// 2026-03-05 plus two years is 2028-03-05, and end of year gives 2028-12-31.
		Assert.Equal(new DateOnly(2028, 12, 31), entry.Info.GetExpiration(new DateOnly(2026, 3, 5)));
		Assert.Equal(entry, ExpirationDateProjection.Instance.TicketDefault);
		Assert.True(Shows(render(), "Add years 2, End of year"));

		Click(render, "New");
		Type(render, "Title", "One month");
		Type(render, "Type", "AddMonths");
		Type(render, "Default for tickets", "true");
		Type(render, "Default for vouchers", "true");
		Click(render, "Save");
		Assert.Equal("One month", ExpirationDateProjection.Instance.TicketDefault?.Info.Title);
		// Making the new entry the ticket default takes that flag away from the first one.
		Assert.False(ExpirationDateProjection.Instance[entry.ExpirationDateID]!.Info.IsTicketDefault);

		Click(render, "Two years");
		Type(render, "Title", "Two years, end of year");
		Click(render, "Save");
		Click(render, "One month");
		Click(render, "Disable");
		Assert.Null(ExpirationDateProjection.Instance.VoucherDefault);
		var before = ExpirationDateProjection.Instance.Select(e => (e.ExpirationDateID, e.Info.Title, e.Info.IsTicketDefault, e.IsDisabled, e.Info.GetExpiration(new DateOnly(2026, 3, 5)))).ToArray();

		store.Open();
		Assert.Equal(before, ExpirationDateProjection.Instance.Select(e => (e.ExpirationDateID, e.Info.Title, e.Info.IsTicketDefault, e.IsDisabled, e.Info.GetExpiration(new DateOnly(2026, 3, 5)))));
		// The only ticket default was disabled, so none is left.
		Assert.Null(ExpirationDateProjection.Instance.TicketDefault);
	}

	[Fact]
	public void WrongInput_IsNotSaved()
	{
		using var store = new TestStore();
		var controller = new ExpirationDateController();
		var render = controller.Render;

		Click(render, "New");
		Type(render, "Title", "Never");
		Type(render, "Number", "0");
		// Save is pressed even though it is disabled, to show that the number 0 is not saved.
		Clickable(render(), "Save", evenDisabled: true).Click!();
		Assert.Empty(ExpirationDateProjection.Instance);

		Click(render, "🗑");
		Clickable(render(), "Save", evenDisabled: true).Click!();
		Assert.Empty(ExpirationDateProjection.Instance);
		Assert.True(Shows(render(), "An expiration date needs at least one rule"));
	}
}
