/*
 * Exercises a single load from booking to landing through bus commands, reading results from
 * LoadSheetProjection, PersonProjection and WorkProjection. Register sends a RegisterPerson
 * command, and Sport builds a ScheduleJump at 4000 for a given slot. Check runs once before and
 * once after store.Open, so the state, times, jumpers, last jump dates and work rotation must all
 * come back from the store.
 */
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Manifest;
using BC.Manifest.Gear;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Command;
using BC.Manifest.Person;
using BC.Manifest.Work;
using BC.Manifest.Work.Command;
using BC.Person;
using BC.Person.Command;

namespace MainApp.Tests;

/// <summary>
/// Load sheets through their commands (the manifest screen waits for other areas): two sport jumpers and a tandem on a load of four slots, called,
/// taken off and landed with a tandem; a fifth jumper is refused, and so is a change after the landing; the day's work rotation puts who worked or skipped last at the end.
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
		var (anna, bert, carl, dora) = (Register(store, "Anna"), Register(store, "Bert"), Register(store, "Carl"), Register(store, "Dora"));
		var load = AggregateID<BC.Manifest.LoadSheet.LoadSheet>.Create();
		var today = Time.Today;
		store.Bus.Send(new OpenLoadSheet(load, new LoadSheetInfo(AggregateID<BC.Location.Location>.Create(), "L1", 4, false, 1, default, default,
			today, new AbsoluteStart(new TimeOnly(10, 0)), TimeSpan.FromMinutes(20), new AircraftIDLink(default))));
		store.Bus.Send(Sport(load, 0, anna));
		store.Bus.Send(Sport(load, 1, bert));
		// The tandem takes slots 2 and 3, guest Emil first and instructor Carl second, which fills
		// all four slots.
		store.Bus.Send(new ScheduleJump(load, 2, TandemJumpInfo.Default with
		{
			JumpID = AggregateID<IJump>.Create(),
			Student = new(new Weight(80), "Emil", "Guest", null, null, default, null),
			Instructor = new(carl, GearRentalPaymentType.Undefined, false),
		}, new LoadSheetSettings(-1, false)));

		// With slots 0 to 3 taken, Dora at slot 4 is refused as a full load.
		var full = Assert.Throws<CommandRejectedException>(() => store.Bus.Send(Sport(load, 4, dora)));
		Assert.Equal(BC.Tr.LoadSheetFull, full.Message);

		store.Bus.Send(new SetLoadSheetState(load, LoadSheetState.FirstCall, new TimeOnly(9, 50)));
		// The time sent with a state change becomes the projected start: 9:50 here, then 10:05 on
		// takeoff; the landing sends none and keeps 10:05.
		Assert.Equal((LoadSheetState.FirstCall, new TimeOnly(9, 50)), (LoadSheetProjection.Instance[load]!.EffectiveState, LoadSheetProjection.Instance[load]!.ProjectedStartTime));
		store.Bus.Send(new SetLoadSheetState(load, LoadSheetState.Takeoff, new TimeOnly(10, 5)));
		store.Bus.Send(new SetLoadSheetState(load, LoadSheetState.Landed, null));
		// After the landing any change is refused, here removing the first jump with a reason.
		var landed = Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RemoveJumps(load, [LoadSheetProjection.Instance[load]!.Jumps.First().JumpID], "late")));
		Assert.Equal(BC.Tr.LoadSheetLanded, landed.Message);

		void Check()
		{
			var entry = Assert.Single(LoadSheetProjection.Instance.GetLoadSheetsForDay(today));
			// Used slots 4 and remaining 0 come from the two sport jumpers plus the two tandem
			// slots.
			Assert.Equal((LoadSheetState.Landed, new TimeOnly(10, 5), 4, 0), (entry.EffectiveState, entry.ProjectedStartTime, entry.UsedSlots, entry.RemainingSlots));
			Assert.Equal(new[] { ("Anna", 0), ("Bert", 1), ("Emil", 2), ("Carl", 3) }, entry.GetSortedJumpers().Select(w => (w.Jumper.Person.Info.FirstName, w.Slot)));
			Assert.Equal(today, LoadSheetProjection.Instance.GetLastJumpDate(anna));
			Assert.Equal(today, LoadSheetProjection.Instance.GetLastJumpDate(carl));
			Assert.Null(LoadSheetProjection.Instance.GetLastJumpDate(dora));
			// Carl, on today's load as instructor, is expected after Dora.
			Assert.Equal(new[] { "Dora", "Carl" }, Rotation());
		}
		string[] Rotation() => WorkProjection.Instance[today].SortRotation(new[] { carl, dora }.Select(p => PersonProjection.Instance[p]!))
			.Select(p => p.Info.FirstName).ToArray();

		Check();
		// Each skip sends that person to the end: skipping Dora gives Carl, Dora, and then
		// skipping Carl gives Dora, Carl again, which is what Check expects after the restart.
		store.Bus.Send(new SkipStaffMember(dora));
		Assert.Equal(new[] { "Carl", "Dora" }, Rotation());
		store.Bus.Send(new SkipStaffMember(carl));
		Assert.Equal(new[] { "Dora", "Carl" }, Rotation());
		store.Open();
		Check();
	}
}
