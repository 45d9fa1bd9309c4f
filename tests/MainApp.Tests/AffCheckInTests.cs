/*
 * Drives AffCheckInController through its rendered top bar and body to check an AFF student in
 * with a level and multiple jumps. The result is read from PersonAttendanceProjection before and
 * after store.Open(). A second test sets the AFF check-in config and checks that the instructor
 * field offers the holder of an AffInstructor permit.
 */
using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using BC.Permit;
using BC.Permit.Command;
using BC.Person;
using BC.Person.Command;
using BC.PersonAttendance;
using BC.PersonAttendance.Command;
using MainApp.Manifest.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>Check-in › AFF: a student is checked in with his next level and multiple jumps, and checked out.</summary>
public class AffCheckInTests
{
	[Fact]
	public void CheckInStudentWithLevel_SurvivesRestart()
	{
		using var store = new TestStore();
		var student = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(student, new PersonInfo(null, null, "Stu", null, "Dent", null, null, Gender.Unknown, default, null, null), false));
		store.Bus.Send(new GivePermit(AggregateID<Permit>.Create(), student, new PermitInfo(PermitType.Student, default, null)));
		var controller = new AffCheckInController();
		Func<VNode> render = () => DOM.Div(controller.RenderTopBar(), controller.Render());

		Click(render, "Check in");
		Click(render, "Check in");
		// The level typed is stored as NextAffJumpIndex 2 and shown one higher, as "AFF Level 3".
		Type(render, "AFF level", "2");
		Type(render, "Multiple jumps", "true");
		Click(render, "Apply changes");
		var day = Assert.Single(PersonAttendanceProjection.Instance.GetCheckedInAFFs(Time.Today));
		Assert.Equal((student, 2, true), (day.Entry.PersonID, day.AffStudentCheckInInfo.NextAffJumpIndex, day.AffStudentCheckInInfo.WantsMultipleJumps));
		Assert.True(Shows(render(), "AFF Level 3"));

		store.Open();
		day = Assert.Single(PersonAttendanceProjection.Instance.GetCheckedInAFFs(Time.Today));
		Assert.Equal((2, true), (day.AffStudentCheckInInfo.NextAffJumpIndex, day.AffStudentCheckInInfo.WantsMultipleJumps));

		// The Check out node comes from one render; clicking it again once the student is out
		// throws nothing, whereas setting AFF info for a student not checked in is refused with
		// NotCheckedIn.
		var checkOut = Clickable(render(), "Check out");
		checkOut.Click!();
		Assert.Empty(PersonAttendanceProjection.Instance.GetCheckedInAFFs(Time.Today));
		checkOut.Click!();
		var refused = Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new SetAffCheckInInfo(
			PersonAttendanceProjection.Instance[student].PersonAttendanceID, new AffStudentCheckInInfo(0, false, default))));
		Assert.Equal(BC.Tr.NotCheckedIn, refused.Message);
	}

	[Fact]
	public void AffInstructorPermitHolder_IsOfferedAsRequestedInstructor()
	{
		using var store = new TestStore();
		// The three AffCheckIn flags become (true, true, false) before the controller is built;
		// the rest of the program-functions config keeps its defaults.
		store.Bus.Send(new BC.Config.Command.SetConfig(BC.Manifest.Config.ProgramFunctionsConfigInfo.Default with { AffCheckIn = new(true, true, false) }));
		var (student, instructor) = (AggregateID<Person>.Create(), AggregateID<Person>.Create());
		store.Bus.Send(new RegisterPerson(student, new PersonInfo(null, null, "Stu", null, "Dent", null, null, Gender.Unknown, default, null, null), false));
		store.Bus.Send(new RegisterPerson(instructor, new PersonInfo(null, null, "Ida", null, "Lehr", null, null, Gender.Unknown, default, null, null), false));
		store.Bus.Send(new GivePermit(AggregateID<Permit>.Create(), student, new PermitInfo(PermitType.Student, default, null)));
		store.Bus.Send(new GivePermit(AggregateID<Permit>.Create(), instructor, new PermitInfo(PermitType.AffInstructor, default, new AffInstructorInfo(default, default))));
		var controller = new AffCheckInController();
		Func<VNode> render = () => DOM.Div(controller.RenderTopBar(), controller.Render());

		Click(render, "Check in");
		Click(render, "Check in");
		// Focus goes to the focusable node holding the input with the "AFF instructor"
		// placeholder, after which Ida, the only AffInstructor permit holder, is listed.
		All(render()).First(n => n.FocusIn != null && All(n).Any(c => c.Attributes.GetValueOrDefault("placeholder") == "AFF instructor")).FocusIn!();
		Assert.True(Shows(render(), "Ida Lehr"));
	}
}
