/*
 * Drives the tax-rate screen through the Ui helpers against a fresh TestStore and reads the
 * results from TaxRateProjection.Instance. The first test creates, edits, searches, disables and
 * re-enables a rate. It then reopens the store and compares the projection before and after. The
 * second test shows that a zero or non-numeric percentage, or a partial tax with no name, leaves
 * the projection empty. render is called again after each action so that every assertion sees the
 * current view.
 */
using BC.Billing.TaxRate;
using MainApp.Billing.Controller;
using static MainApp.Tests.Ui;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MainApp.Tests;

public class TaxRateTests
{
	[Fact]
	public void CreateEditDisable_SurvivesRestart()
	{
		using var store = new TestStore();
		var controller = new TaxRateController();
		var render = controller.Render;

		Click(render, "New");
		Type(render, "Name", "VAT");
		// The percentage is typed as 19 and stored as the fraction 0.19m, while the list shows it
		// as "19.00".
		Type(render, "Tax %", "19");
		Click(render, "Save");
		var entry = Assert.Single(TaxRateProjection.Instance);
		Assert.Equal(("VAT", 0.19m, false), (entry.TaxRateInfo.Name, entry.TaxRateInfo.TaxRate, entry.IsDisabled));
		Assert.True(Shows(render(), "19.00"));

		Click(render, "VAT");
		// Ticking Partial taxes adds rows, and the index argument picks a later field with the
		// same label. The expected 0.21 with two taxes matches the 19 % already entered plus the
		// new 2 % row.
		Type(render, "Partial taxes", "true");
		Type(render, "Name", "Sales tax");
		Type(render, "Tax %", "2", 1);
		Type(render, "Name", "City", 2);
		Click(render, "Save");
		entry = Assert.Single(TaxRateProjection.Instance);
		Assert.Equal(("Sales tax", 0.21m, 2), (entry.TaxRateInfo.Name, entry.TaxRateInfo.TaxRate, entry.TaxRateInfo.Taxes.Length));

		// The search box is found by its placeholder. Matching uses the current name, so the old
		// name "vat" no longer finds the entry, and the lower-case "sales" still does.
		var search = All(render()).First(n => n.Attributes.GetValueOrDefault("placeholder") == "Search");
		search.Change!("vat");
		Assert.False(Shows(render(), "Sales tax"));
		search.Change!("sales");
		Assert.True(Shows(render(), "Sales tax"));

		Click(render, "Sales tax");
		Click(render, "Disable");
		Assert.True(Assert.Single(TaxRateProjection.Instance).IsDisabled);
		// Disabling, enabling and disabling again leaves a history whose last state is disabled,
		// so the reopened store must apply these changes in order.
		Click(render, "Sales tax");
		Click(render, "Enable");
		Click(render, "Sales tax");
		Click(render, "Disable");
		var before = TaxRateProjection.Instance.ToArray();

		store.Open();
		var after = TaxRateProjection.Instance.ToArray();
		// The Taxes array is left out of these tuples because tuple equality compares arrays by
		// reference. It is compared on its own below with Assert.Equal, which compares the
		// elements.
		Assert.Equal(before.Select(e => (e.TaxRateID, e.TaxRateInfo.Name, e.TaxRateInfo.TaxRate, e.IsDisabled)),
			after.Select(e => (e.TaxRateID, e.TaxRateInfo.Name, e.TaxRateInfo.TaxRate, e.IsDisabled)));
		Assert.Equal(before[0].TaxRateInfo.Taxes, after[0].TaxRateInfo.Taxes);
	}

	[Fact]
	public void WrongInput_ShowsErrorAndIsNotSaved()
	{
		using var store = new TestStore();
		var controller = new TaxRateController();
		var render = controller.Render;

		Click(render, "New");
		Type(render, "Name", "VAT");
		Type(render, "Tax %", "0");
		Assert.True(Shows(render(), "Must be greater than 0"));
		// evenDisabled finds the Save button even though it carries the disabled attribute, and
		// clicking it anyway must still store nothing.
		var save = Clickable(render(), "Save", evenDisabled: true);
		Assert.True(save.Attributes.ContainsKey("disabled"));
		save.Click!();
		Assert.Empty(TaxRateProjection.Instance);

		Type(render, "Tax %", "abc");
		Assert.True(Shows(render(), "Invalid value"));

		Type(render, "Tax %", "5");
		Type(render, "Partial taxes", "true");
		Type(render, "Tax %", "3", 1);
		// The second partial row has a rate but no name, so saving is refused with the empty-name
		// message.
		Clickable(render(), "Save", evenDisabled: true).Click!();
		Assert.Empty(TaxRateProjection.Instance);
		Assert.True(Shows(render(), "Must not be empty"));
	}
}
