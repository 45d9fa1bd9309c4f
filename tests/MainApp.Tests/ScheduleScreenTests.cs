using ACL.ES;
using ACL.Sys;
using ACL.UI.React;
using BC.Location;
using BC.Location.Command;
using MainApp.Webshop.Controller.Backend.Planning;
using MainApp.Webshop.Controller.Backend.Planning.Tandem;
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
		Func<VNode> render = () => form.Render(() => { }, null, _ => { });

		Type(render, "Day start", "09:00");
		Type(render, "Day end", "17:00");
		Type(render, "Slot duration (hh:mm)", "01:00");
		Type(render, "Start", "10:00");
		Type(render, "Capacity", "2");
		Click(render, "Add slot");
		Type(render, "Start", "12:00", 1);
		Type(render, "Capacity", "3", 1);
		Click(render, "Add slot");
		Type(render, "Capacity", "0");
		Assert.Throws<InvalidOperationException>(() => Click(render, "Apply"));
		Assert.Null(LocationProjection.Instance[location]![monday]);

		Type(render, "Capacity", "2");
		Click(render, "Apply");
		var copy = new WeekCopyForm(monday, location);
		Click(() => copy.RenderPaste(7, monday.AddDays(7)), "p");

		store.Open();
		foreach (var date in new[] { monday, monday.AddDays(7) })
			Assert.Equal([(10, 2), (12, 3)], LocationProjection.Instance[location]!.GetSlotsByDate(date).Select(s => (s.StartTime.Hour, s.Capacity)));
	}
}
