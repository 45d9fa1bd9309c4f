/*
 * Tests the schedule screens through their forms. In the first test a tandem day is planned with
 * two slots and copied to the next week. In the second, a tunnel day's first-timer and proflyer
 * times become slots. Invalid input throws on Apply and stores no plan. Results are read from
 * LocationProjection, after store.Open() in the first test.
 */
using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using BC.Location;
using BC.Location.Command;
using MainApp.Webshop.Controller.Backend.Planning;
using MainApp.Webshop.Controller.Backend.Planning.Tandem;
using MainApp.Webshop.Controller.Backend.Planning.Tunnel;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class ScheduleScreenTests
{
	[Fact]
	public void PlanDayWithTwoSlots_CopyToNextWeek_SurvivesRestart()
	{
		using var store = new TestStore();
		var location = Location.DefaultLocation;
		store.Bus.Send(new OpenLocation(location, new LocationInfo("Drop zone", "DZ"), ScheduleType.Main));
		var monday = new DateOnly(2027, 5, 3);
		var form = new TandemDayForm(location, monday);
		// The callbacks do nothing; the test reads the form's result only through the projection.
		Func<VNode> render = () => form.Render(() => { }, null, _ => { });

		Type(render, "Day start", "09:00");
		Type(render, "Day end", "17:00");
		Type(render, "Slot duration (hh:mm)", "01:00");
		Type(render, "Start", "10:00");
		Type(render, "Capacity", "2");
		Click(render, "Add slot");
		// The last argument picks the second field with this label, the one in the new slot row.
		Type(render, "Start", "12:00", 1);
		Type(render, "Capacity", "3", 1);
		Click(render, "Add slot");
		Type(render, "Capacity", "0");
		// A zero capacity makes Apply throw, and no day is stored for the date.
		Assert.Throws<InvalidOperationException>(() => Click(render, "Apply"));
		Assert.Null(LocationProjection.Instance[location]![monday]);

		Type(render, "Capacity", "2");
		Click(render, "Apply");
		var copy = new WeekCopyForm(monday, location);
		// Pastes the planned week seven days later.
		Click(() => copy.RenderPaste(7, monday.AddDays(7)), "p");

		store.Open();
		foreach (var date in new[] { monday, monday.AddDays(7) })
			Assert.Equal([(10, 2), (12, 3)], LocationProjection.Instance[location]!.GetSlotsByDate(date).Select(s => (s.StartTime.Hour, s.Capacity)));
	}

	[Fact]
	public void TunnelPlanning_PlannedDay_OpensWithItsPlan()
	{
		using var store = new TestStore();
		var tunnel = AggregateID<Location>.Create();
		store.Bus.Send(new OpenLocation(tunnel, new LocationInfo("Tunnel", "WT"), ScheduleType.Tunnel));
		// This is the 15th of the current month, the day label clicked below.
		var day = new DateOnly(Time.Today.Year, Time.Today.Month, 15);
		var planning = new TunnelController();

		Click(planning.Render, "15");
		foreach (var (label, time) in new[] { ("Day start", "10:00"), ("Day end", "18:00"), ("First timers from", "10:00"), ("First timers until", "12:00"), ("Proflyers from", "12:00"), ("Proflyers until", "11:00") })
			Type(planning.Render, label, time);
		Assert.Throws<InvalidOperationException>(() => Click(planning.Render, "Apply")); // the proflyers end before they start
		Type(planning.Render, "Proflyers until", "14:00");
		Click(planning.Render, "Apply"); // the slot duration as configured (30 minutes)
		// First timers run 10:00–12:00 and proflyers 12:00–14:00, giving two slots of two hours
		// each.
		Assert.Equal([(10, 2.0), (12, 2.0)], LocationProjection.Instance[tunnel]![day]!.Info.Slots.Select(s => (s.StartTime.Hour, s.Duration.TotalHours)));
		Assert.True(Shows(planning.Render(), "10:00 - 18:00"));

		Click(planning.Render, "15");
		// Clicking the planned day again fills the form from the stored plan.
		Assert.Equal("12:00", Field(planning.Render(), "Proflyers from").Attributes.GetValueOrDefault("value"));
	}
}
