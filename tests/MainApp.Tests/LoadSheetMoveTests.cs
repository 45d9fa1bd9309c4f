/*
 * Drives load sheets only through commands on the store's bus and reads the results back from the
 * projections. Refused commands surface as CommandRejectedException carrying the expected
 * translated message. The first two tests call store.Open and repeat their checks, so the state
 * must come back from the store.
 */
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Manifest;
using BC.Manifest.Gear;
using BC.Manifest.HalfSheet;
using BC.Manifest.HalfSheet.Command;
using BC.Manifest.JumpRequest;
using BC.Manifest.JumpRequest.Command;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Command;
using BC.Person;
using LoadSheet = BC.Manifest.LoadSheet.LoadSheet;

namespace MainApp.Tests;

/// <summary>
/// Moving jumps on the manifest board through the commands its selections send (ManifestControllerState; the board waits for
/// MainApp.Styles): a group moves from one load to another and stays a group, a jump moves to another slot of its load, a jump is copied,
/// a jumper's request goes onto a load as a group and leaves the queue; a move into a full load and the copy of a booked tandem are refused.
/// </summary>
public class LoadSheetMoveTests
{
	static readonly LoadSheetSettings Settings = new(-1, false);

	/// <summary>
	/// Each call gets a new jump ID, so every call yields a distinct jump.
	/// </summary>
	static SportJumpInfo Sport(AggregateID<Person> person) =>
		new(AggregateID<IJump>.Create(), new JumperInfo(person, GearRentalPaymentType.Undefined), new Altitude(4000), SportjumperDiscountType.None, null, null, default, null);

	static AggregateID<LoadSheet> Open(TestStore store, string code, int capacity)
	{
		var id = AggregateID<LoadSheet>.Create();
		store.Bus.Send(new OpenLoadSheet(id, new LoadSheetInfo(AggregateID<BC.Location.Location>.Create(), code, capacity, false, 1, default, default,
			Time.Today, new AbsoluteStart(new TimeOnly(10, 0)), TimeSpan.FromMinutes(20), new AircraftIDLink(default))));
		return id;
	}

	[Fact]
	public void MoveCopyAndScheduleRequest_SurvivesRestart()
	{
		using var store = new TestStore();
		var (anna, bert, carl, dora) = (AggregateID<Person>.Create(), AggregateID<Person>.Create(), AggregateID<Person>.Create(), AggregateID<Person>.Create());
		var (first, second) = (Open(store, "L1", 4), Open(store, "L2", 3));
		var (a, b, c) = (Sport(anna), Sport(bert), Sport(carl));
		store.Bus.Send(new ScheduleJump(first, 0, a, Settings));
		store.Bus.Send(new ScheduleJump(first, 1, b, Settings));
		store.Bus.Send(new ScheduleJump(first, 2, c, Settings));
		store.Bus.Send(new GroupJumps(first, [a.JumpID, b.JumpID], true));
		var group = LoadSheetProjection.Instance[first]!.ScheduledJumps.First().GroupID;

		// The group lands on the second load from slot 1, so Anna and Bert take slots 1 and 2
		// there.
		store.Bus.Send(new MoveJumps(second, 1, first, [new JumpGroup(group, [a, b])], Settings));
		// Carl moves from slot 2 to slot 3 of the first load, leaving slots 0 to 2 free.
		store.Bus.Send(new MoveJumpsInSameLoad(first, 3, c.JumpID));
		// The copy fills slot 0 of the second load with a new jump for Carl, making that load full
		// at three of three.
		store.Bus.Send(new CopyJumps(second, 0, first, [new JumpGroup(default, [c])], Settings));

		var user = AggregateID<User>.Create();
		// The request is made with Dora as current user, and the user is cleared right after so
		// later commands run without one.
		UserProjection.CurrentUser = new UserProjection.UserEntry(user, "dora", []);
		var request = AggregateID<JumpRequest>.Create();
		var doras = Sport(dora);
		store.Bus.Send(new RequestGroup(request, AggregateID<JumpGroup>.Create(), new([doras], TimeSpan.Zero, default, null)));
		UserProjection.CurrentUser = null;
		Assert.Single(JumpRequestProjection.Instance.GetActiveRequests());
		// Scheduling the requested group puts Dora on slot 0 of the first load and is expected to
		// close the request.
		store.Bus.Send(new ScheduleRequestedGroup(first, 0, request, default, [doras]));

		// The second load holds three jumps at a capacity of three, so even one more jumper is
		// refused.
		var full = Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new MoveJumps(second, 0, first, [new JumpGroup(default, [doras])], Settings)));
		Assert.Equal(BC.Tr.LoadSheetFull, full.Message);
		var tandem = TandemJumpInfo.Default with { JumpID = AggregateID<IJump>.Create(), TandemJumpLink = new WebshopOrderLink(default, default) };
		store.Bus.Send(new ScheduleJump(first, 1, tandem, Settings));
		// The second load is full here too, yet the expected message is the booked-tandem one; the
		// tandem counts as booked through its WebshopOrderLink.
		var booked = Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new CopyJumps(second, 0, first, [new JumpGroup(default, [tandem])], Settings)));
		Assert.Equal(BC.Tr.BookedTandemCannotBeCopied, booked.Message);

		void Check()
		{
			var one = LoadSheetProjection.Instance[first]!;
			var two = LoadSheetProjection.Instance[second]!;
			// Only sport jumps are compared, since the tandem scheduled at slot 1 also sits on the
			// first load.
			Assert.Equal(new[] { (dora, 0), (carl, 3) }, one.ScheduledJumps.Where(j => j.Jump is SportJumpInfo).OrderBy(j => j.Slot).Select(j => (j.Jump.GetPersons().Single(), j.Slot)));
			Assert.Equal(new[] { carl, anna, bert }, two.ScheduledJumps.OrderBy(j => j.Slot).SelectMany(j => j.Jump.GetPersons()));
			// Both moved jumps still carry the group ID read before the move.
			Assert.Equal(2, two[group].Count());
			Assert.NotEqual(c.JumpID, two.Jumps.First().JumpID);
			Assert.Equal(first, LoadSheetProjection.Instance[request]?.LoadSheetID);
			Assert.Empty(JumpRequestProjection.Instance.GetActiveRequests());
		}

		Check();
		store.Open();
		Check();
	}

	/// <summary>A companion's half-sheet counts as manifested while its jump (linked to it) is on a load.</summary>
	[Fact]
	public void HalfSheetJumpOnLoad_MarksHalfSheetManifested()
	{
		using var store = new TestStore();
		var (anna, load, halfSheet) = (AggregateID<Person>.Create(), Open(store, "L1", 4), AggregateID<HalfSheet>.Create());
		store.Bus.Send(new OpenHalfSheet(halfSheet, new SportJumpingCompanionHalfsheetInfo(anna, AggregateID<HalfsheetInfo>.Create(), new Altitude(4000))));
		var jump = Sport(anna) with { HalfsheetLink = new HalfsheetLink(halfSheet) };
		store.Bus.Send(new ScheduleJump(load, 0, jump, Settings));
		// Scheduling a jump whose HalfsheetLink points at the half-sheet marks it manifested;
		// removing the jump clears the mark again.
		Assert.True(HalfSheetProjection.Instance[halfSheet]!.IsManifested);
		store.Open();
		Assert.True(HalfSheetProjection.Instance[halfSheet]!.IsManifested);
		store.Bus.Send(new RemoveJumps(load, [jump.JumpID]));
		Assert.False(HalfSheetProjection.Instance[halfSheet]!.IsManifested);
	}

	/// <summary>A jump moved onto a slot that an earlier tandem covers goes behind the tandem; jumps from another load go only where they fit.</summary>
	[Fact]
	public void MovedJumps_ShareNoSlot_AndStayWithinTheLoad()
	{
		using var store = new TestStore();
		var (first, second) = (Open(store, "L1", 6), Open(store, "L2", 6));
		var tandem = TandemJumpInfo.Default with { JumpID = AggregateID<IJump>.Create() };
		var anna = Sport(AggregateID<Person>.Create());
		store.Bus.Send(new ScheduleJump(first, 0, tandem, Settings));
		store.Bus.Send(new ScheduleJump(first, 2, anna, Settings));

		// Asking for slot 1 leaves Anna at slot 2, because the tandem at slot 0 covers slots 0 and
		// 1.
		store.Bus.Send(new MoveJumpsInSameLoad(first, 1, anna.JumpID));
		Assert.Equal([(tandem.JumpID, 0), (anna.JumpID, 2)], LoadSheetProjection.Instance[first]!.ScheduledJumps.OrderBy(j => j.Slot).Select(j => (j.Jump.JumpID, j.Slot)));

		var other = TandemJumpInfo.Default with { JumpID = AggregateID<IJump>.Create() };
		store.Bus.Send(new ScheduleJump(second, 0, other, Settings));
		// The first load has slots 0 to 5 and a tandem takes two slots, so one placed at slot 5
		// would reach past the last slot.
		var beyond = Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new MoveJumps(first, 5, second, [new JumpGroup(default, [other])], Settings)));
		Assert.Equal(BC.Tr.JumpSlotInvalid, beyond.Message);
	}
}
