/*
 * Drives AttendanceController to check a jumper in and out and to clock a staff member in, as
 * needed, and out. Each state is read from PersonAttendanceProjection for today, with store.Open()
 * in between to check that it persists. Further tests cover a repeated clock-out and a clock-in by
 * a Camera permit holder.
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

/// <summary>Check-in › Attendance: a jumper is checked in and out, a staff member clocked in (as needed) and out.</summary>
public class AttendanceTests
{
	/// <summary>
	/// Registers a person with one permit: the tests use a Skydiver for check-in and a Pilot or
	/// Camera holder for clock-in.
	/// </summary>
	static AggregateID<Person> Register(TestStore store, string firstName, string lastName, PermitType permit)
	{
		var id = AggregateID<Person>.Create();
		store.Bus.Send(new RegisterPerson(id, new PersonInfo(null, null, firstName, null, lastName, null, null, Gender.Unknown, default, null, null), false));
		store.Bus.Send(new GivePermit(AggregateID<Permit>.Create(), id, new PermitInfo(permit, default, null)));
		return id;
	}

	/// <summary>
	/// Null when the person has no attendance record at all.
	/// </summary>
	static PersonAttendanceProjection.PersonAttendanceDay Today(AggregateID<Person> id) => PersonAttendanceProjection.Instance[id]?[Time.Today];

	[Fact]
	public void CheckInAndClockIn_SurvivesRestart()
	{
		using var store = new TestStore();
		var jumper = Register(store, "Jim", "Jumper", PermitType.Skydiver);
		var staff = Register(store, "Sam", "Staff", PermitType.Pilot);
		var controller = new AttendanceController();
		Func<VNode> render = controller.Render;

		Click(render, "Check in");
		// As needed is set before clocking in and read back from the staff member's day.
		Type(render, "As needed", "true");
		Click(render, "Clock in");
		Assert.Equal(new[] { jumper }, PersonAttendanceProjection.Instance.GetCheckedIns(Time.Today));
		Assert.Equal(new[] { staff }, PersonAttendanceProjection.Instance.GetClockedIns(Time.Today));
		Assert.True(Today(staff).IsAsNeeded);

		Click(render, "Check out");
		Assert.False(Today(jumper).IsCheckedIn);
		Assert.True(Shows(render(), "Check in"));

		store.Open();
		Assert.Equal((false, false), (Today(jumper).IsCheckedIn, Today(jumper).IsClockedIn));
		Assert.Equal((true, true), (Today(staff).IsClockedIn, Today(staff).IsAsNeeded));
		// A new controller is built after the restart, so its screen comes only from the reopened
		// store.
		render = new AttendanceController().Render;
		Click(render, "Clock out");
		Assert.False(Today(staff).IsClockedIn);
		Assert.Empty(PersonAttendanceProjection.Instance.GetClockedAndCheckedIns(Time.Today));
	}

	[Fact]
	public void ClockOutWhenNotClockedIn_IsRefused()
	{
		using var store = new TestStore();
		var staff = Register(store, "Sam", "Staff", PermitType.Pilot);
		var controller = new AttendanceController();
		Click(controller.Render, "Clock in");
		// The node from one render is clicked twice; the second click changes and throws nothing,
		// whereas the same clock-out sent to the bus is rejected with NotClockedIn.
		var clockOut = Clickable(controller.Render(), "Clock out");
		clockOut.Click!();
		Assert.False(Today(staff).IsClockedIn);

		clockOut.Click!();
		Assert.False(Today(staff).IsClockedIn);
		var refused = Assert.Throws<CommandRejectedException>(() => store.Bus.Send(
			new ChangeAttendanceStatus(PersonAttendanceProjection.Instance[staff].PersonAttendanceID, AttendanceChange.ClockedOut)));
		Assert.Equal(BC.Tr.NotClockedIn, refused.Message);
	}

	[Fact]
	public void CameraPermitHolder_ClocksIn()
	{
		using var store = new TestStore();
		var camera = Register(store, "Cara", "Camera", PermitType.Camera);
		Click(new AttendanceController().Render, "Clock in");
		Assert.True(Today(camera).IsClockedIn);
	}
}
