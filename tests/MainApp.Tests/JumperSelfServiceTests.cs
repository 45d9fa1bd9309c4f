/*
 * Checks the jumper's own sidebar by clicking its entries and reading the rendered text. FlyLoad
 * builds a load that took off today, and other tests can reuse it since it is internal. Open
 * clicks an entry and returns the page text. The sidebar is checked again after the store is
 * reopened and for a second user without a work permit.
 */
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ES;
using ACL.MUI.Components.SidebarModule;
using ACL.Sys;
using ACL.UI.React;
using ACL.Units;
using BC.Manifest;
using BC.Manifest.Gear;
using BC.Manifest.LoadSheet;
using BC.Manifest.LoadSheet.Command;
using BC.Permit;
using BC.Permit.Command;
using BC.Person;
using BC.Person.Command;
using MainApp.Manifest.Controller;
using MainApp.Manifest.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class JumperSelfServiceTests
{
	/// <summary>Anna (a tandem instructor, with a login) flew a tandem on load 7 today, Carl a sport jump without paying.</summary>
	internal static (AggregateID<Person> Anna, AggregateID<Person> Carl, AggregateID<User> User) FlyLoad(TestStore store)
	{
		// Registers two persons, links anna to a new login with a tandem instructor permit, puts
		// carl's sport jump in slot 0 and anna's tandem in slot 1 of load 7, and sets take-off at
		// 9:05.
		var (anna, carl, user) = (AggregateID<Person>.Create(), AggregateID<Person>.Create(), AggregateID<User>.Create());
		store.Bus.Send(new RegisterPerson(anna, new PersonInfo(null, null, "Anna", null, "Adler", null, null, Gender.Unknown, default, null, null), false));
		store.Bus.Send(new RegisterPerson(carl, new PersonInfo(null, null, "Carl", null, "Cole", null, null, Gender.Unknown, default, null, null), false));
		store.Bus.Send(new AssignLogin(anna, user));
		store.Bus.Send(new GivePermit(AggregateID<Permit>.Create(), anna, new PermitInfo(PermitType.TandemInstructor, default, null)));
		var load = AggregateID<LoadSheet>.Create();
		store.Bus.Send(new OpenLoadSheet(load, new LoadSheetInfo(AggregateID<BC.Location.Location>.Create(), "7", 4, false, 1, default, default,
			Time.Today, new AbsoluteStart(new TimeOnly(9, 0)), TimeSpan.FromMinutes(20), new AircraftIDLink(default))));
		store.Bus.Send(new ScheduleJump(load, 0, new SportJumpInfo(AggregateID<IJump>.Create(), new JumperInfo(carl, GearRentalPaymentType.PerJump), new Altitude(4000),
			SportjumperDiscountType.None, null, null, default, null), new LoadSheetSettings(-1, false)));
		store.Bus.Send(new ScheduleJump(load, 1, TandemJumpInfo.Default with { JumpID = AggregateID<IJump>.Create(), Student = new(new Weight(90), "Emil", "Guest", null, null, default, null),
			Instructor = new(anna, GearRentalPaymentType.Undefined, false) }, new LoadSheetSettings(-1, false)));
		store.Bus.Send(new SetLoadSheetState(load, LoadSheetState.Takeoff, new TimeOnly(9, 5)));
		return (anna, carl, user);
	}

	static string Open(Func<VNode> render, string entry)
	{
		// Takes the last clickable node whose text is exactly the entry, then reads the text from
		// a fresh render made after the click.
		All(render()).Last(n => n.Click != null && n.InnerText == entry).Click!();
		return render().InnerText;
	}

	/// <summary>
	/// The jumper's own sidebar (FrontendController): Anna's jump log lists her tandem on load 7, her work and the day's rotation count it,
	/// tickets, transfers and jump requests open; a jumper without a work permit gets no work entries. (Account balance: AccountBalanceTests.)
	/// </summary>
	[Fact]
	public void Sidebar_ShowsOwnJumpsWorkAndRotation()
	{
		using var store = new TestStore();
		var (anna, carl, user) = FlyLoad(store);
		var carls = AggregateID<User>.Create();
		store.Bus.Send(new AssignLogin(carl, carls));
		// The try block makes sure CurrentUser is cleared even when an assert fails.
		try
		{
			UserProjection.CurrentUser = new UserProjection.UserEntry(user, "anna", []);
			var front = new FrontendController(new UserAndLogoutEntry(() => "anna", "", () => null, () => { }));
			Func<VNode> render = front.RenderFullHeightSidebar;
			// InnerText joins the cell texts, so load name, person, altitude and role run
			// together.
			Assert.Contains("7Anna Adler4000mTandem instructor", Open(render, "Jump log"));
			Assert.Contains("Tandem", Open(render, "Work"));
			Assert.Contains("Anna AdlerTI 001", Open(render, "Work rotation"));
			// The balance is zero, since no money was moved.
			Assert.Contains("Account balance: 0.00 EUR", Open(render, "Transfers"));
			Assert.Contains("New request", Open(render, "Jump requests"));
			Assert.Contains("Unpaid", Open(render, "Tickets"));

			store.Open();
			Assert.Contains("7Anna Adler4000mTandem instructor", Open(render, "Jump log"));

			// A new current user and a new controller show carl's own log.
			UserProjection.CurrentUser = new UserProjection.UserEntry(carls, "carl", []);
			render = new FrontendController(new UserAndLogoutEntry(() => "carl", "", () => null, () => { })).RenderFullHeightSidebar;
			Assert.Contains("7Carl Cole4000mSport jump", Open(render, "Jump log"));
			// carl holds no work permit, so the sidebar has no Work entry.
			Assert.DoesNotContain("Work", render().InnerText);
		}
		finally { UserProjection.CurrentUser = null; }
	}
}
