/*
 * Creates, renames and removes cash registers through CashRegisterController and checks
 * CashRegisterProjection before and after store.Open(). The second test checks that a blank name,
 * or a card reader row left unselected, saves nothing until it is put right.
 */
using BC.Billing.CashRegister;
using MainApp.Manifest.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class CashRegisterTests
{
	[Fact]
	public void CreateChangeRemove_SurvivesRestart()
	{
		using var store = new TestStore();
		var controller = new CashRegisterController();
		var render = controller.Render;

		Click(render, "Add Cash register");
		Type(render, "Name", "Front desk");
		Click(render, "Apply");
		var entry = Assert.Single(CashRegisterProjection.Instance);
		Assert.Equal(("Front desk", 0), (entry.Info.Name, entry.Info.CardReaderIDs.Length));
		// Applying closes the form, so its Apply button is gone.
		Assert.False(Shows(render(), "Apply"));

		Click(render, "✎");
		Type(render, "Name", "Hangar desk");
		Click(render, "Apply");
		Click(render, "Add Cash register");
		Type(render, "Name", "Bar");
		Click(render, "Apply");
		Assert.Equal(["Hangar desk", "Bar"], CashRegisterProjection.Instance.Select(e => e.Info.Name));

		// Hangar desk is what remains after Remove, so this edit opened Bar.
		Click(render, "✎");
		Click(render, "Remove");
		Assert.Equal(entry.CashRegisterID, Assert.Single(CashRegisterProjection.Instance).CashRegisterID);
		Assert.False(Shows(render(), "Bar"));

		store.Open();
		var after = Assert.Single(CashRegisterProjection.Instance);
		Assert.Equal((entry.CashRegisterID, "Hangar desk"), (after.CashRegisterID, after.Info.Name));
		Assert.True(Shows(new CashRegisterController().Render(), "Hangar desk"));
	}

	[Fact]
	public void WrongInput_IsNotSaved()
	{
		using var store = new TestStore();
		var controller = new CashRegisterController();
		var render = controller.Render;

		Click(render, "Add Cash register");
		Type(render, "Name", " ");
		Click(render, "Apply");
		Assert.Empty(CashRegisterProjection.Instance);

		Type(render, "Name", "Front desk");
		Click(render, "Add Card reader");
		Assert.True(Shows(render(), "Select Card reader"));
		Click(render, "Apply");
		Assert.Empty(CashRegisterProjection.Instance);

		// Removing the empty card-reader row lets the same form save.
		Click(render, "🗑");
		Click(render, "Apply");
		Assert.Equal("Front desk", Assert.Single(CashRegisterProjection.Instance).Info.Name);
	}
}
