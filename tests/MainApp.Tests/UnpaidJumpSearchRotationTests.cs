using ACL.UI.React;
using MainApp.Manifest.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>
/// Reports on flown loads: Carl's unpaid sport jump and gear rental (Reports › Unpaid), the jump search by name and by person
/// (Reports › Jump search), the day's work rotation (Work › Rotation) counting Anna's tandem.
/// </summary>
public class UnpaidJumpSearchRotationTests
{
	[Fact]
	public void UnpaidJumpsSearchAndRotation_FromFlownLoad()
	{
		using var store = new TestStore();
		// Uses the load flown in JumperSelfServiceTests, whose jumpers are Anna, Carl and Emil.
		JumperSelfServiceTests.FlyLoad(store);

		// Checked on the live projections and again after Open rebuilds them.
		void Check()
		{
			var unpaid = new PersonUnpaidJumpsController();
			var text = ACL.MUI.DOM.Div(unpaid.RenderHeader(), unpaid.Render()).InnerText;
			Assert.Contains("Carl Cole", text);
			Assert.Contains("1xSport4000 m1xGear rental per jump", text);
			// Only unpaid items are listed, so Anna, who has none, must not appear.
			Assert.DoesNotContain("Anna", text);

			var rotation = new WorkRotationOverviewController();
			Assert.Contains("Anna AdlerTI 00100000001", ACL.MUI.DOM.Div(rotation.RenderHeader(), rotation.Render()).InnerText);
		}
		Check();

		var search = new JumpSearchController();
		Func<VNode> render = () => ACL.MUI.DOM.Div(search.RenderHeader(), search.Render());
		Assert.Contains("7Emil Guest4000mTandem student", render().InnerText);
		// The filter "cole" finds "Carl Cole", so matching ignores case.
		All(render()).First(n => n.Attributes.GetValueOrDefault("placeholder") == "Filter").Change!("cole");
		Assert.Equal((true, false), (Shows(render(), "Carl Cole"), Shows(render(), "Anna Adler")));
		// Once the filter is cleared, clicking Anna's name narrows the list to her jumps.
		All(render()).First(n => n.Attributes.GetValueOrDefault("placeholder") == "Filter").Change!("");
		Click(render, "Anna Adler");
		Assert.Equal((false, true), (Shows(render(), "Carl Cole"), Shows(render(), "Anna Adler")));

		store.Open();
		Check();
	}

	/// <summary>The jump search's type filters name every jump type and jumper type (none reads as a missing translation).</summary>
	[Fact]
	public void TypeFilters_NameEveryType()
	{
		using var store = new TestStore();
		Func<VNode> render = new JumpSearchController().RenderHeader;
		// The second picker is found by an option it lists, "Team jump"; which options it lists
		// depends on the first picker.
		VNode Picker(string option) => All(render()).First(n => n.Tag == "select" && n.InnerText.Contains(option));
		Picker("No type filter").Change!("JumpType");
		Assert.Contains("Without rental", Picker("Team jump").InnerText);
		Picker("No type filter").Change!("JumperType");
		Assert.Contains("Exit planning", Picker("Team jump").InnerText);
		Assert.Contains("IPage", Picker("Team jump").InnerText);
	}
}
