/*
 * Opens a ground school class for today, sets its course type, instructor and two students,
 * finishes it, and reads it back after a restart, all through GroundSchoolClassProjection. The
 * second test shows that info with no course type and a student listed twice is refused, that
 * finishing that class is refused, and that removing it is allowed.
 */
using ACL.ES;
using BC.Manifest.Config;
using BC.Manifest.GroundSchoolClass;
using BC.Manifest.GroundSchoolClass.Command;
using BC.Person;

namespace MainApp.Tests;

/// <summary>
/// Ground school classes through their commands, as Check-in › Ground school (GroundSchoolController) sends them: the screen still
/// waits for the tickets (BC.Manifest.Ticket.Command, TicketProjection) and MainApp.Styles.
/// </summary>
public class GroundSchoolTests
{
	[Fact]
	public void OpenSetFinish_SurvivesRestart()
	{
		using var store = new TestStore();
		var id = AggregateID<GroundSchoolClass>.Create();
		var (instructor, anna, bert) = (AggregateID<Person>.Create(), AggregateID<Person>.Create(), AggregateID<Person>.Create());
		var today = ACL.Sys.Time.Today;

		store.Bus.Send(new OpenGroundSchoolClass(id, today));
		store.Bus.Send(new SetGroundSchoolClassInfo(id, new(new CourseTypeDefinition("AFF", "A"), instructor, [anna, bert])));
		var entry = Assert.Single(GroundSchoolClassProjection.Instance.GetClassesForDay(today));
		Assert.Equal((id, false, 2), (entry.GroundSchoolClassID, entry.IsFinished, entry.Info.Students.Length));

		store.Bus.Send(new FinishGroundSchoolClass(id));
		Assert.True(GroundSchoolClassProjection.Instance[id]!.IsFinished);
		// The class is listed only for its own day.
		Assert.Empty(GroundSchoolClassProjection.Instance.GetClassesForDay(today.AddDays(1)));

		store.Open();
		entry = GroundSchoolClassProjection.Instance[id]!;
		Assert.Equal((today, true, instructor, "AFF"), (entry.Date, entry.IsFinished, entry.Info.Instructor, entry.Info.CourseType!.FullName));
		Assert.Equal([anna, bert], entry.Info.Students);
		// A finished class can no longer be removed.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new RemoveGroundSchoolClass(id, "by mistake")));
	}

	[Fact]
	public void WrongInput_IsRefused()
	{
		using var store = new TestStore();
		var id = AggregateID<GroundSchoolClass>.Create();
		var anna = AggregateID<Person>.Create();
		store.Bus.Send(new OpenGroundSchoolClass(id, ACL.Sys.Time.Today));

		// No course type, no instructor and the same student twice.
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new SetGroundSchoolClassInfo(id, new(null, default, [anna, anna]))));
		Assert.Throws<CommandRejectedException>(() => store.Bus.Send(new FinishGroundSchoolClass(id)));
		// The refused finish left the class open.
		Assert.False(GroundSchoolClassProjection.Instance[id]!.IsFinished);

		store.Bus.Send(new RemoveGroundSchoolClass(id, "no students"));
		// After removal the class is no longer found.
		Assert.Null(GroundSchoolClassProjection.Instance[id]);
	}
}
