using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using BC.Manifest.LoadSheet;
using BC.Person;
using BC.Person.Command;
using MainApp.Manifest.Controller.Backend.ManifestView;
using static MainApp.Tests.Ui;
using Person = BC.Person.Person;

namespace MainApp.Tests;

/// <summary>
/// The manifest board (ManifestController): a load sheet added through its window (the only aircraft preset), a sport jumper with rental
/// gear picked into an empty slot, the load put on call, taken off and its landing confirmed from its menu, its printed sheet.
/// </summary>
public class ManifestBoardTests
{
	/// <summary>
	/// Registers the person and also gives them a Skydiver permit with default dates; returns the
	/// new person's ID for the asserts.
	/// </summary>
	static AggregateID<Person> Register(TestStore store, string first, string last)
	{
		var id = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(id, new PersonInfo(null, null, first, null, last, null, null, Gender.Unknown, default, null, null), false));
		store.Bus.Send(new BC.Permit.Command.GivePermit(AggregateID<BC.Permit.Permit>.Create(), id, new BC.Permit.PermitInfo(BC.Permit.PermitType.Skydiver, default, null)));
		return id;
	}

	/// <summary>Opens the search field labelled <paramref name="label"/>, types <paramref name="text"/> and picks the result showing <paramref name="pick"/>.</summary>
	static void Pick(Func<VNode> render, string label, string text, string pick)
	{
		bool IsSearch(VNode n) => n.Attributes.GetValueOrDefault("placeholder") == label;
		// Focuses the first focusable node that holds the search field before typing into it, as a
		// user would.
		All(render()).First(n => n.FocusIn != null && All(n).Any(IsSearch)).FocusIn!();
		All(render()).First(IsSearch).Change!(text);
		// The persons here are only registered, never marked present, so the list has to include
		// those not present for the pick to find them.
		Type(render, "Show persons not present", "true");
		Click(render, pick);
	}

	/// <summary>The default location with one aircraft (4 slots), and the board with the window to add a load sheet open.</summary>
	static Func<VNode> OpenBoard(TestStore store)
	{
		store.Bus.Send(new BC.Location.Command.OpenLocation(BC.Location.Location.DefaultLocation, new BC.Location.LocationInfo("Field", "FD"), BC.Location.ScheduleType.Main));
		// The capacity of 4 here is the capacity the new load sheet gets, as the first test
		// asserts.
		store.Bus.Send(new BC.Manifest.Aircraft.Command.RegisterAircraft(AggregateID<BC.Manifest.Aircraft.Aircraft>.Create(), new("Caravan", "C", "N123", "C208", "#000000", "#FFFFFF", 4, 1,
			new ACL.Units.Weight(1000), new ACL.Units.Weight(2000), TimeSpan.FromMinutes(-20), TimeSpan.FromMinutes(-10), TimeSpan.FromMinutes(25), null)));
		var board = new ManifestController();
		Func<VNode> render = () => ACL.MUI.DOM.Div(board.RenderHeader(), board.Render());
		// Only opens the window; callers click "Add Load sheet" a second time to submit it.
		Click(render, "Add Load sheet");
		return render;
	}

	[Fact]
	public void LoadSheetAddedJumperPutOnCalledFlownAndLanded_SurvivesRestart()
	{
		using var store = new TestStore();
		var anna = Register(store, "Anna", "Adler");
		store.Bus.Send(new BC.Manifest.Gear.Command.RegisterGear(AggregateID<BC.Manifest.Gear.Gear>.Create(), new BC.Manifest.Gear.RentalInfo(BC.Manifest.Gear.GearRentalPaymentType.PerJump), anna));
		var render = OpenBoard(store);
		// A cycle time of 0 makes the load count as landing as soon as it takes off.
		Type(render, "Cycle time (min)", "0");
		// The second click submits the window that OpenBoard opened.
		Click(render, "Add Load sheet");
		var load = Assert.Single(LoadSheetProjection.Instance.GetLoadSheetsForDay(Time.Today));
		Assert.Equal((4, TimeSpan.Zero), (load.Info.Capacity, load.Info.CycleTime));

		// Opens the picker for an empty slot.
		Click(render, "+");
		Pick(render, "Skydiver", "adler", "Adler");
		Click(render, "Apply");
		// GetSortedJumpers lists every slot, and exactly one of them holds a jumper.
		Assert.Equal(anna, LoadSheetProjection.Instance[load.LoadSheetID]!.GetSortedJumpers().Single(w => w.Jumper != null).Jumper.PersonID);
		// One of the four slots is taken.
		Assert.Contains("1 / 4", render().InnerText);
		Click(render, "Put on call");
		Assert.Equal(LoadSheetState.FirstCall, LoadSheetProjection.Instance[load.LoadSheetID]!.ManualState);
		Click(render, "Take off");
		// a cycle time of 0: the load is landing at once, and its landing can be confirmed
		Assert.Equal((LoadSheetState.Takeoff, LoadSheetState.Landing), (LoadSheetProjection.Instance[load.LoadSheetID]!.ManualState, LoadSheetProjection.Instance[load.LoadSheetID]!.EffectiveState));
		Click(render, "Confirm landing");
		Assert.Equal(LoadSheetState.Landed, LoadSheetProjection.Instance[load.LoadSheetID]!.ManualState);

		// the exit order the program picks when it runs (OnRun), which the test's program object does not
		typeof(Application).GetProperty(nameof(Application.CustomerExitOrder))!.SetValue(Application.Instance, new SpacelandExitOrderCalculation());
		using var printed = new MemoryStream();
		((global::IMimeContent)new MainApp.Manifest.Export.Printers.LoadSheetPrinter().GetMimeContent(LoadSheetProjection.Instance[load.LoadSheetID]!)).WriteTo(printed);
		// The printed sheet, read as UTF-8 text, names the jumper.
		Assert.Contains("Adler", System.Text.Encoding.UTF8.GetString(printed.ToArray()));

		// Reopening rebuilds the projections from the stored events, so the asserts below check
		// what was persisted.
		store.Open();
		var again = LoadSheetProjection.Instance[load.LoadSheetID]!;
		Assert.Equal((LoadSheetState.Landed, anna), (again.ManualState, again.GetJumpers().Single()));
		// The landed load sets the jumper's last jump date to today.
		Assert.Equal(Time.Today, LoadSheetProjection.Instance.GetLastJumpDate(anna));
	}

	/// <summary>A load found by the board's search; two jumpers selected are grouped, then one is removed with a reason; the timeline shows the load.</summary>
	[Fact]
	public void SearchGroupAndRemove_OnTheBoard()
	{
		using var store = new TestStore();
		var (anna, bert) = (Register(store, "Anna", "Adler"), Register(store, "Bert", "Berg"));
		var load = AggregateID<LoadSheet>.Create();
		// A location ID that is never opened; the load starts 30 minutes from now.
		store.Bus.Send(new BC.Manifest.LoadSheet.Command.OpenLoadSheet(load, new LoadSheetInfo(AggregateID<BC.Location.Location>.Create(), "9", 4, false, 1, default, default,
			Time.Today, new AbsoluteStart(Time.NowTime.Add(TimeSpan.FromMinutes(30))), TimeSpan.FromMinutes(20), new AircraftIDLink(default))));
		foreach (var (person, slot) in new[] { (anna, 0), (bert, 1) })
			store.Bus.Send(new BC.Manifest.LoadSheet.Command.ScheduleJump(load, slot, new SportJumpInfo(AggregateID<IJump>.Create(), new JumperInfo(person, BC.Manifest.Gear.GearRentalPaymentType.Undefined),
				new ACL.Units.Altitude(4000), SportjumperDiscountType.None, null, null, default, null), new LoadSheetSettings(-1, false)));
		var board = new ManifestController();
		Func<VNode> render = () => ACL.MUI.DOM.Div(board.RenderHeader(), board.Render());
		// Before any search, the board does not show this load's jumpers.
		Assert.DoesNotContain("Adler", render().InnerText);
		All(render()).First(n => n.Attributes.GetValueOrDefault("placeholder") == "Search").Change!("berg");
		// Searching for Bert's surname finds the load, and the board then shows every jumper on
		// it, Anna included.
		Assert.Contains("Adler", render().InnerText);
		Assert.Contains("9", board.RenderLoadTimeline().InnerText);

		// Clicks the first child of the last, most deeply nested node that names the person and
		// whose first child is clickable. That child is the row's selection control.
		void Select(string name) => All(render()).Last(n => n.InnerText.Contains(name) && n.Children.Count > 0 && n.Children[0].Click != null).Children[0].Click!();
		Select("Anna");
		Select("Bert");
		Click(render, "Group");
		// Both jumpers now share one group ID that is not the default.
		Assert.Single(LoadSheetProjection.Instance[load]!.ScheduledJumps.Select(j => j.GroupID).Distinct().Where(g => g != default));

		Select("Anna");
		// The first "Remove" asks for a reason, and the second one confirms.
		Click(render, "Remove");
		All(render()).First(n => n.Attributes.GetValueOrDefault("placeholder") == "Reason").Change!("sick");
		Click(render, "Remove");
		store.Open();
		// After reopening, only Bert is left on the load.
		Assert.Equal(new[] { bert }, LoadSheetProjection.Instance[load]!.GetJumpers());
	}

	/// <summary>"Another jump" twice: three jumpers added one after the other form one group.</summary>
	[Fact]
	public void AnotherJumpTwice_ThreeJumpersInOneGroup()
	{
		using var store = new TestStore();
		foreach (var name in new[] { "Vera", "Jan", "Iris" }) Register(store, name, "Sky");
		var render = OpenBoard(store);
		// Submits the window that OpenBoard opened.
		Click(render, "Add Load sheet");
		Click(render, "+");
		Pick(render, "Skydiver", "vera", "Vera");
		Click(render, "Another jump");
		Pick(render, "Skydiver", "jan", "Jan");
		Click(render, "Another jump");
		Pick(render, "Skydiver", "iris", "Iris");
		Click(render, "Apply");
		var jumps = LoadSheetProjection.Instance.GetLoadSheetsForDay(Time.Today).Single().ScheduledJumps;
		Assert.Equal(3, jumps.Length);
		// All three jumps share a single group ID that is not the default.
		Assert.NotEqual(default, Assert.Single(jumps.Select(j => j.GroupID).Distinct()));
	}
}
