/*
 * Fills AircraftController's form as a user would to create, edit, disable, enable and delete
 * aircraft, checking each step in AircraftProjection and, after store.Open(), that the entries
 * read back unchanged. The second test checks that a capacity of 0, or an MTOM below the empty
 * weight, saves nothing and shows its message.
 */
using ACL.ES;
using ACL.UI.React;
using ACL.Units;
using BC.Manifest.Aircraft;
using BC.Manifest.LoadSheet;
using MainApp.Manifest.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class AircraftTests
{
	/// <summary>Types into the first input of the field labelled <paramref name="label"/> (weights and colours have a second control beside it).</summary>
	static void Enter(Func<VNode> render, string label, string text) =>
		All(render()).Last(n => n.Children.Any(c => c.InnerText.Trim() == label) && All(n).Any(c => c.Tag == "input" && c.Change != null))
			.Children.SelectMany(All).First(c => c.Tag == "input" && c.Change != null).Change!(text);

	/// <summary>
	/// Finds the first node whose placeholder attribute equals the text.
	/// </summary>
	static VNode Placeholder(VNode root, string text) => All(root).First(n => n.Attributes.GetValueOrDefault("placeholder") == text);

	[Fact]
	public void RegisterChangeDisableRemove_SurvivesRestart()
	{
		using var store = new TestStore();
		var render = new AircraftController().Render;

		Click(render, "New");
		Type(render, "Name", "Caravan");
		Type(render, "Registration", "D-FAST");
		Type(render, "Type", "Cessna 208");
		Enter(render, "Background colour", "#ff0000");
		Type(render, "Capacity", "15");
		Type(render, "Columns", "3");
		Enter(render, "Empty weight", "2100");
		Enter(render, "MTOM", "3600");
		Type(render, "First call before start (min)", "15");
		Type(render, "Cycle time (min)", "20");
		Click(render, "Save");
		var entry = Assert.Single(AircraftProjection.Instance);
		// Columns land in LoadsheetColumnCount and MTOM in MaximumTotalWeight; the minutes typed
		// become TimeSpans.
		Assert.Equal(("Caravan", "D-FAST", 15, 3, new Weight(3600), TimeSpan.FromMinutes(20), "#ff0000"),
			(entry.Info.Name, entry.Info.Registration, entry.Info.Capacity, entry.Info.LoadsheetColumnCount, entry.Info.MaximumTotalWeight, entry.Info.CycleTime, entry.Info.BackColor));
		Assert.Equal(TimeSpan.FromMinutes(15), entry.Info.FirstcallOffset);
		Assert.True(Shows(render(), "Cessna 208"));
		Assert.Contains("background-color: #ff0000;", new AircraftIDLink(entry.AircraftID).GetColorStyle());

		// Clicking the registration opens that aircraft's form again.
		Click(render, "D-FAST");
		Type(render, "Capacity", "16");
		Click(render, "Save");
		Assert.Equal(16, AircraftProjection.Instance[entry.AircraftID]!.Info.Capacity);

		Click(render, "D-FAST");
		Click(render, "Disable");
		Assert.True(AircraftProjection.Instance[entry.AircraftID]!.IsDisabled);
		// A disabled aircraft drops out of search; once it is enabled, the lowercase term finds
		// "Caravan" again.
		Assert.Empty(AircraftProjection.Instance.Search("caravan"));
		Click(render, "D-FAST");
		Click(render, "Enable");
		Assert.Equal(entry.AircraftID, Assert.Single(AircraftProjection.Instance.Search("caravan")).AircraftID);

		Click(render, "New");
		Type(render, "Name", "Porter");
		Type(render, "Registration", "D-FPOR");
		Type(render, "Capacity", "10");
		Type(render, "Columns", "2");
		Type(render, "Cycle time (min)", "15");
		Click(render, "Save");
		Assert.Equal(2, AircraftProjection.Instance.Count);
		Click(render, "D-FPOR");
		// Delete takes a reason, typed into the field with that placeholder before the click.
		Placeholder(render(), "Reason").Change!("sold");
		Click(render, "Delete");
		Assert.Equal(entry.AircraftID, Assert.Single(AircraftProjection.Instance).AircraftID);
		Assert.False(Shows(render(), "D-FPOR"));

		Click(render, "D-FAST");
		Click(render, "Disable");
		// The snapshot is compared element by element after the restart, so the rebuilt entries
		// must equal the current ones.
		var before = AircraftProjection.Instance.ToArray();

		store.Open();
		Assert.Equal(before, AircraftProjection.Instance.ToArray());
		Assert.True(Assert.Single(AircraftProjection.Instance).IsDisabled);
	}

	[Fact]
	public void WrongInput_IsNotSaved()
	{
		using var store = new TestStore();
		var render = new AircraftController().Render;

		Click(render, "New");
		Type(render, "Name", "Caravan");
		Type(render, "Registration", "D-FAST");
		Type(render, "Capacity", "0");
		Type(render, "Columns", "3");
		Type(render, "Cycle time (min)", "20");
		Assert.True(Shows(render(), "Must be greater than 0"));
		// Save is still rendered but carries the disabled attribute; evenDisabled lets Clickable
		// find it.
		Assert.True(Clickable(render(), "Save", evenDisabled: true).Attributes.ContainsKey("disabled"));

		Type(render, "Capacity", "15");
		Enter(render, "Empty weight", "2100");
		// An MTOM of 1500 against an empty weight of 2100 passes the field checks so Save can be
		// clicked, but nothing is stored and the message shows.
		Enter(render, "MTOM", "1500");
		Click(render, "Save");
		Assert.Empty(AircraftProjection.Instance);
		Assert.True(Shows(render(), "The MTOM must not be below the empty weight"));
	}
}
