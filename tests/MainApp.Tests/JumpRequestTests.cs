/*
 * Checks jump requests sent as commands and made through the jumper's screen. The tests set
 * UserProjection.CurrentUser, under which the requests are recorded, and clear it at the end.
 * Requests are looked up by user, by request ID and among today's active requests, before and
 * after the store is reopened. Invalid groups are refused and leave the projection empty.
 */
using ACL.ContextComponents.UserManagement.BC.User;
using ACL.ES;
using BC.Manifest.JumpRequest;
using BC.Manifest.JumpRequest.Command;
using BC.Manifest.LoadSheet;
using BC.Person;
using BC.Manifest;
using BC.Manifest.Gear;
using ACL.Units;
using ACL.UI.React;
using BC.Manifest.Config;
using BC.Permit;
using BC.Permit.Command;
using BC.Person.Command;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>
/// Jump requests through their commands, as the jumper's Jump requests screen (JumpRequestController) sends them: the screen and the
/// manifest's RequestViewer still wait for the load sheets (SportJumpInfo, AffJumpInfo, LoadSheetProjection, ManifestController).
/// </summary>
public class JumpRequestTests
{
	/// <summary>A sport jump of one person, as the request screen makes it.</summary>
	static SportJumpInfo TestJump(AggregateID<IJump> id, AggregateID<Person>[] persons) =>
		new(id, new JumperInfo(persons[0], GearRentalPaymentType.Undefined, JumpRideDownType.None), new Altitude(4000), SportjumperDiscountType.None, null, null, default, null);

	[Fact]
	public void RequestAndChange_SurvivesRestart()
	{
		using var store = new TestStore();
		var user = AggregateID<User>.Create();
		UserProjection.CurrentUser = new UserProjection.UserEntry(user, "anna", []);
		var (anna, bert) = (AggregateID<Person>.Create(), AggregateID<Person>.Create());
		var id = AggregateID<JumpRequest>.Create();
		var annasJump = TestJump(AggregateID<IJump>.Create(), [anna]);

		// RequestGroup carries the jumps, a take-off offset of 20 minutes and a comment.
		store.Bus.Send(new RequestGroup(id, AggregateID<JumpGroup>.Create(), new([annasJump], TimeSpan.FromMinutes(20), default, "first load")));
		var entry = Assert.Single(JumpRequestProjection.Instance[user].OfToday());
		Assert.Equal((id, 1, "first load"), (entry.JumpRequestID, entry.Request.Jumps.Length, entry.Request.Comment));
		// The requested take-off is the request's timestamp plus the 20-minute offset.
		Assert.Equal(entry.Timestamp.Add(TimeSpan.FromMinutes(20)), entry.RequestedTakeOff);

		// The change replaces the jump list with two jumps, the offset with 40 minutes, and the
		// comment.
		store.Bus.Send(new ChangeRequestedGroup(id, new([annasJump, TestJump(AggregateID<IJump>.Create(), [bert])], TimeSpan.FromMinutes(40), default, "as a group")));
		Assert.Equal(2, JumpRequestProjection.Instance[id]!.Request.Jumps.Length);

		store.Open();
		entry = Assert.Single(JumpRequestProjection.Instance.GetActiveRequests().OfToday());
		Assert.Equal((id, user, "as a group"), (entry.JumpRequestID, entry.RequestedBy, entry.Request.Comment));
		// The persons come back in the order of the jumps.
		Assert.Equal([anna, bert], entry.Request.Jumps.SelectMany(j => j.GetPersons()));
		// An unknown user has no requests.
		Assert.Empty(JumpRequestProjection.Instance[AggregateID<User>.Create()]);
		UserProjection.CurrentUser = null;
	}

	[Fact]
	public void WrongInput_IsRefused()
	{
		using var store = new TestStore();
		var anna = AggregateID<Person>.Create();
		var id = AggregateID<JumpRequest>.Create();

		// An empty jump list is refused.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RequestGroup(id, default, new([], default, default, null))));
		var twice = TestJump(AggregateID<IJump>.Create(), [anna]);
		// The same jump twice in one group is refused.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RequestGroup(id, default, new([twice, twice], default, default, null))));
		// Changing a request that was never created is refused.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new ChangeRequestedGroup(id, new([twice], default, default, null))));
		Assert.Empty(JumpRequestProjection.Instance);
	}

	/// <summary>Anna (an AFF student with a login) requests an AFF jump on her Jump requests screen: level, instructor and herself as student.</summary>
	[Fact]
	public void AffJumpRequested_OnTheScreen()
	{
		using var store = new TestStore();
		var (user, anna, ian) = (AggregateID<User>.Create(), AggregateID<Person>.Create(), AggregateID<Person>.Create());
		// anna gets the AFF student permit and ian the AFF instructor permit, so both appear in
		// the screen's person pickers.
		foreach (var (id, first, permit) in new[] { (anna, "Anna", PermitType.JumpAff), (ian, "Ian", PermitType.AFFInstructor) })
		{
			store.Bus.Send(new RegisterPerson(id, new PersonInfo(null, null, first, null, "Sky", null, null, Gender.Unknown, default, null, null), false));
			store.Bus.Send(new GivePermit(AggregateID<Permit>.Create(), id, new PermitInfo(permit, default, null)));
		}
		// The login links anna to the user whose screen is rendered.
		store.Bus.Send(new AssignLogin(anna, user));
		UserProjection.CurrentUser = new UserProjection.UserEntry(user, "anna", []);
		var screen = new MainApp.Manifest.Controller.Frontend.JumpRequestController();
		Func<VNode> render = () => screen.Render(user);
		Click(render, "New request");
		Click(render, "Add AFF jump");
		// The first configured AFF level is picked by its full name.
		var level = ConfigProjection.Instance.CustomJumpTypesConfig.AffDefinitions[0];
		Click(render, level.FullName);
		foreach (var (label, name) in new[] { ("AFF instructor", "Ian Sky"), ("AFF student", "Anna Sky") })
		{
			// Each picker is found by its placeholder; typing the first three letters of the name
			// brings up the match to click.
			All(render()).First(n => n.Attributes.GetValueOrDefault("placeholder") as string == label).Change!(name[..3]);
			Click(render, name);
		}
		Click(render, "Apply");
		var jump = Assert.IsType<AffJumpInfo>(Assert.Single(Assert.Single(JumpRequestProjection.Instance[user]).Request.Jumps));
		// The request holds exactly this level, ian as the only instructor and anna as the only
		// student.
		Assert.Equal((level, ian, anna), (jump.GetDefinition(), jump.InstructorInfo.Instructors.Single().PersonID, jump.StudentInfo.Students.Single().PersonID));
		UserProjection.CurrentUser = null;
	}
}
