/*
 * Plans courses through CourseForm and CourseController's rendered screens and checks
 * CourseProjection, keyed by day. Each test first sets a course type definition in the config. One
 * test saves a two-day course and reopens the store, one copies a day's courses onto another day,
 * and one checks that a capacity of 0 keeps Apply disabled.
 */
using ACL.ES;
using ACL.Sys;
using BC.Config.Command;
using BC.Manifest.Config;
using BC.Webshop.Course;
using BC.Webshop.Course.Command;
using MainApp.Webshop.Controller.Backend.Planning.Course;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

/// <summary>A course planned through the course form of the Schedule screen (CourseForm, with its CourseDateForm rows).</summary>
public class CourseScreenTests
{
	[Fact]
	public void CourseWithTwoDaysAndSeats_PlannedThroughTheForm_SurvivesRestart()
	{
		using var store = new TestStore();
		store.Bus.Send(new SetConfig(ConfigProjection.Instance.CustomJumpTypesConfig with { CourseTypeDefinitions = new[] { new CourseTypeDefinition("AFF course", "AFF") } }));
		var start = new DateOnly(2027, 5, 1);
		var closed = false;
		// The form starts on this day, which becomes the first row's date and the key the course
		// is stored under.
		var form = new CourseForm(start);
		// The close callback only sets a flag, so the test can see that a successful Apply closed
		// the form.
		var render = () => form.Render(() => closed = true);

		Type(render, "Title", "AFF weekend");
		Type(render, "Capacity", "6");
		Type(render, "Time", "09:00");
		// Index 1 targets the second date row; the first row keeps the start day with 09:00.
		Type(render, "Date", "2027-05-02", 1);
		Type(render, "Time", "10:30", 1);
		render();
		Click(render, "Apply");

		Assert.True(closed);
		var entry = Assert.Single(CourseProjection.Instance[start]);
		Assert.Equal(("AFF weekend", 6, "AFF course"), (entry.CourseInfo.Title, entry.CourseInfo.Capacity, entry.CourseInfo.CourseType.FullName));
		// Rows become LocalDateTimes in row order: May 1 at 09:00, May 2 at 10:30.
		Assert.Equal([new LocalDateTime(start, new TimeOnly(9, 0)), new LocalDateTime(start.AddDays(1), new TimeOnly(10, 30))], entry.CourseInfo.DateTimes);

		store.Open();
		entry = Assert.Single(CourseProjection.Instance[start]);
		// The course keeps the ID the form was created with.
		Assert.Equal((form.ID, 2, 6), (entry.CourseID, entry.CourseInfo.DateTimes.Length, entry.CourseInfo.Capacity));
	}

	/// <summary>Planung › C: a day with two courses copied and pasted onto another day saves both there (the pasted courses are a change of the day).</summary>
	[Fact]
	public void CourseDay_CopiedAndPasted_SavesItsCoursesOnTheOtherDay()
	{
		using var store = new TestStore();
		var type = new CourseTypeDefinition("AFF course", "AFF");
		store.Bus.Send(new SetConfig(ConfigProjection.Instance.CustomJumpTypesConfig with { CourseTypeDefinitions = new[] { type } }));
		// The 15th and 17th of the current month, which the clicks on "15" and "17" select below.
		var (day, other) = (new DateOnly(Time.Today.Year, Time.Today.Month, 15), new DateOnly(Time.Today.Year, Time.Today.Month, 17));
		foreach (var (title, hour) in new[] { ("Morning", 9), ("Afternoon", 13) })
			store.Bus.Send(new OpenCourse(AggregateID<Course>.Create(), new CourseInfo(title, day, [new LocalDateTime(day, new TimeOnly(hour, 0))], 4, 0, type)));
		var planning = new CourseController();

		Click(planning.Render, "15");
		Click(planning.Render, "Copy");
		Click(planning.Render, "17");
		Click(planning.Render, "Paste");
		Click(planning.Render, "Apply");
		// Pasted courses keep their titles and hours; ordering the tuples makes the check
		// independent of storage order.
		Assert.Equal([("Afternoon", 13), ("Morning", 9)], CourseProjection.Instance[other].Select(c => (c.CourseInfo.Title, c.CourseInfo.DateTimes.Single().Time.Hour)).Order());
	}

	[Fact]
	public void CourseWithoutSeats_CannotBeApplied()
	{
		using var store = new TestStore();
		store.Bus.Send(new SetConfig(ConfigProjection.Instance.CustomJumpTypesConfig with { CourseTypeDefinitions = new[] { new CourseTypeDefinition("AFF course", "AFF") } }));
		var form = new CourseForm(new DateOnly(2027, 5, 1));
		var render = () => form.Render(() => { });

		Type(render, "Title", "AFF weekend");
		Type(render, "Capacity", "0");
		// A capacity of 0 disables Apply and 4 enables it; since Apply is never clicked, nothing
		// is stored.
		Assert.True(All(render()).Single(n => n.Tag == "button" && n.InnerText.Contains("Apply")).Attributes.ContainsKey("disabled"));
		Type(render, "Capacity", "4");
		Assert.False(All(render()).Single(n => n.Tag == "button" && n.InnerText.Contains("Apply")).Attributes.ContainsKey("disabled"));
		Assert.Empty(CourseProjection.Instance);
	}
}
