/*
 * Drives the backend transfer-system list. "+" adds an entry, "✎" edits it, and Apply confirms
 * each change. The results are checked in TransferSystemProjection, including after reopening the
 * store. A name of only spaces is refused, and nothing is stored.
 */
using BC.TransferSystem;
using MainApp.Controller.Backend.TransferSystem;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class TransferSystemTests
{
	[Fact]
	public void AddRename_SurvivesRestart()
	{
		using var store = new TestStore();
		var render = new TransferSystemController().Render;

		Click(render, "+");
		Type(render, "Name", "Skydive North");
		Click(render, "Apply");
		Assert.Equal("Skydive North", Assert.Single(TransferSystemProjection.Instance).Info.Name);

		// The edit button renames the single existing entry rather than adding a second one.
		Click(render, "✎");
		Type(render, "Name", "Skydive South");
		Click(render, "Apply");
		var entry = Assert.Single(TransferSystemProjection.Instance);
		Assert.Equal("Skydive South", entry.Info.Name);
		Assert.True(Shows(render(), "Skydive South"));

		store.Open();
		Assert.Equal(entry, Assert.Single(TransferSystemProjection.Instance));
	}

	[Fact]
	public void EmptyName_IsRefused()
	{
		using var store = new TestStore();
		var render = new TransferSystemController().Render;

		Click(render, "+");
		// A name of only spaces counts as empty.
		Type(render, "Name", "  ");
		Click(render, "Apply");
		Assert.True(Shows(render(), "Must not be empty"));
		Assert.Empty(TransferSystemProjection.Instance);
	}
}
