using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Manifest;
using BC.Manifest.Gear;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Command;
using BC.Person;
using BC.Person.Command;

namespace MainApp.Tests;

/// <summary>
/// Load sheets through their commands (the manifest screen waits for other areas): two jumpers on a load of two slots, called,
/// taken off and landed; a third jumper is refused, and so is a change after the landing.
/// </summary>
public class LoadSheetTests
{
	static AggregateID<Person> Register(TestStore store, string firstName)
	{
		var id = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(id, new PersonInfo(null, null, firstName, null, "Jumper", null, null, Gender.Unknown, default, null, null), false));
		return id;
	}

	static ScheduleJump Sport(AggregateID<BC.Manifest.LoadSheet.LoadSheet> load, int slot, AggregateID<Person> person) =>
		new(load, slot, new SportJumpInfo(AggregateID<IJump>.Create(), new JumperInfo(person, GearRentalPaymentType.Undefined, JumpRideDownType.None),
			new Altitude(4000), SportjumperDiscountType.None, null, null, default, null), new LoadSheetSettings(-1, false));

	[Fact]
	public void LoadIsFilledCalledFlownAndLanded_SurvivesRestart()
	{
		using var store = new TestStore();
		var (anna, bert, carl) = (Register(store, "Anna"), Register(store, "Bert"), Register(store, "Carl"));
		var load = AggregateID<BC.Manifest.LoadSheet.LoadSheet>.Create();
		var today = Time.Today;
		store.Bus.Send(new OpenLoadSheet(load, new LoadSheetInfo(AggregateID<BC.Location.Location>.Create(), "L1", 2, false, 1, default, default,
			today, new AbsoluteStart(new TimeOnly(10, 0)), TimeSpan.FromMinutes(20), new AircraftIDLink(default))));
		store.Bus.Send(Sport(load, 0, anna));
		store.Bus.Send(Sport(load, 1, bert));

		var full = Assert.Throws<CommandRejectedException>(() => store.Bus.Send(Sport(load, 2, carl)));
		Assert.Equal(BC.Tr.LoadSheetFull, full.Message);

		store.Bus.Send(new SetLoadSheetState(load, LoadSheetState.FirstCall, new TimeOnly(9, 50)));
		Assert.Equal((LoadSheetState.FirstCall, new TimeOnly(9, 50)), (LoadSheetProjection.Instance[load]!.EffectiveState, LoadSheetProjection.Instance[load]!.ProjectedStartTime));
		store.Bus.Send(new SetLoadSheetState(load, LoadSheetState.Takeoff, new TimeOnly(10, 5)));
		store.Bus.Send(new SetLoadSheetState(load, LoadSheetState.Landed, null));
		var landed = Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RemoveJumps(load, [LoadSheetProjection.Instance[load]!.Jumps.First().JumpID], "late")));
		Assert.Equal(BC.Tr.LoadSheetLanded, landed.Message);

		void Check()
		{
			var entry = Assert.Single(LoadSheetProjection.Instance.GetLoadSheetsForDay(today));
			Assert.Equal((LoadSheetState.Landed, new TimeOnly(10, 5), 2, 0), (entry.EffectiveState, entry.ProjectedStartTime, entry.UsedSlots, entry.RemainingSlots));
			Assert.Equal(new[] { ("Anna", 0), ("Bert", 1) }, entry.GetSortedJumpers().Select(w => (w.Jumper.Person.Info.FirstName, w.Slot)));
			Assert.Equal(today, LoadSheetProjection.Instance.GetLastJumpDate(anna));
			Assert.Null(LoadSheetProjection.Instance.GetLastJumpDate(carl));
		}
		Check();
		store.Open();
		Check();
	}
}
