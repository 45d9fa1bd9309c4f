/*
 * Builds one load in a test store through bus commands and renders LoadViewController in each of
 * its four modes, matching text in the rendered InnerText. Check runs before and after store.Open,
 * and then the load is flown and landed to see it leave the default board.
 */
using ACL.ES;
using ACL.Sys;
using ACL.Units;
using BC.Manifest;
using BC.Manifest.Gear;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Command;
using BC.Person;
using BC.Person.Command;
using MainApp.Manifest.Controller;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>
/// The load boards (LoadViewController): a load with a sport jumper renting gear and a tandem; the public board shows names, the pilot's
/// only weights, the staff's names and the tandem guest's weight, the tandem board only tandems; a landed load leaves the board.
/// </summary>
public class LoadViewTests
{
	[Fact]
	public void FourModes_ShowTheirPartOfTheLoad_LandedLoadGone()
	{
		using var store = new TestStore();
		var anna = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(anna, new PersonInfo(null, null, "Anna", null, "Adler", null, null, Gender.Unknown, default, null, null), false));
		var load = AggregateID<LoadSheet>.Create();
		// The load starts 30 minutes from now and has four slots.
		store.Bus.Send(new OpenLoadSheet(load, new LoadSheetInfo(AggregateID<BC.Location.Location>.Create(), "7", 4, false, 1, default, default,
			Time.Today, new AbsoluteStart(Time.NowTime.Add(TimeSpan.FromMinutes(30))), TimeSpan.FromMinutes(20), new AircraftIDLink(default))));
		// Anna rents gear per jump, and the default board is expected to show an R directly after
		// her name.
		store.Bus.Send(new ScheduleJump(load, 0, new SportJumpInfo(AggregateID<IJump>.Create(), new JumperInfo(anna, GearRentalPaymentType.PerJump), new Altitude(4000),
			SportjumperDiscountType.None, null, null, default, null), new LoadSheetSettings(-1, false)));
		store.Bus.Send(new ScheduleJump(load, 1, TandemJumpInfo.Default with { JumpID = AggregateID<IJump>.Create(), Student = new(new Weight(90), "Emil", "Guest", null, null, default, null) },
			new LoadSheetSettings(-1, false)));

		void Check()
		{
			// A new controller is rendered for each lookup; texts run together in InnerText, hence
			// expected strings such as AnnaAdler.
			string Board(LoadViewControllerMode mode) => new LoadViewController(mode).Render().InnerText;
			Assert.Equal((true, true, false), (Board(LoadViewControllerMode.Default).Contains("AnnaAdlerR"), Board(LoadViewControllerMode.Default).Contains("EmilGuest"), Board(LoadViewControllerMode.Default).Contains("90 kg")));
			// The pilot board shows the tandem guest's 90 kg but not Anna's name.
			Assert.Equal((true, false), (Board(LoadViewControllerMode.Pilot).Contains("90 kg"), Board(LoadViewControllerMode.Pilot).Contains("Anna")));
			Assert.Equal((true, true), (Board(LoadViewControllerMode.Staff).Contains("AnnaAdler"), Board(LoadViewControllerMode.Staff).Contains("EmilGuest90 kg")));
			Assert.Equal((true, false), (Board(LoadViewControllerMode.Tandem).Contains("EmilGuest"), Board(LoadViewControllerMode.Tandem).Contains("Anna")));
			// Three of four slots are used, one for Anna and two for the tandem.
			Assert.Contains("3 / 4", Board(LoadViewControllerMode.Default));
		}
		Check();
		store.Open();
		Check();
		// Takeoff comes before Landed, and once the load has landed the default board no longer
		// shows Anna.
		store.Bus.Send(new SetLoadSheetState(load, LoadSheetState.Takeoff, Time.NowTime));
		store.Bus.Send(new SetLoadSheetState(load, LoadSheetState.Landed, null));
		Assert.DoesNotContain("Anna", new LoadViewController(LoadViewControllerMode.Default).Render().InnerText);
	}
}
