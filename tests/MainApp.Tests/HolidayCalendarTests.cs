/*
 * Drives the holiday calendar screen with simulated clicks and typing, then checks the holiday
 * projection before and after the store is reopened. The render closure builds header and body
 * again on every call, so each Click or Type sees the current state of the screen. Holidays come
 * both from manual entry and from an uploaded iCalendar file.
 */
using System.Text;
using ACL.UI.React;
using BC.Billing.HolidayCalendar;
using MainApp.Controller.Backend;
using static MainApp.Tests.Ui;

namespace MainApp.Tests;

public class HolidayCalendarTests
{
	[Fact]
	public void CalendarAndHolidays_ImportEditRemove_SurviveRestart()
	{
		using var store = new TestStore();
		var controller = new HolidayCalendarController();
		// Header and body sit in one Div so Click and Type can find labels in either part.
		VNode render() => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());
		var year = ACL.Sys.Time.Today.Year;
		var projection = HolidayCalendarProjection.Instance;

		Click(render, "Add Holiday calendar");
		Type(render, "Name", "Bavaria");
		Click(render, "Apply");
		Click(render, "Bavaria");
		// Exactly one calendar must exist after Apply; its ID keys every later holiday query.
		var calendar = Assert.Single(projection.GetCalendars());

		Click(render, "Add Holiday");
		Type(render, "Date", $"{year}-12-25");
		Type(render, "Name", "Christmas");
		Click(render, "Apply");
		// The upload handler is the first node with an Upload callback; it gets the iCalendar
		// bytes and a file name.
		All(render()).First(n => n.Upload != null).Upload!(Encoding.UTF8.GetBytes(Ics(year)), "holidays.ics");
		// Christmas was entered first but is listed last, so the holidays come back in date order,
		// not in the order they were added.
		Assert.Equal(["New Year", "Labour Day", "Christmas"], projection.GetHolidays(calendar.ID, year).Select(h => (string)h.Info.Name));

		Click(render, "✎");
		Type(render, "Name", "Christmas Day");
		Click(render, "Apply");
		Assert.Equal("Christmas Day", (string)projection.GetHolidays(calendar.ID, year).Last().Info.Name);

		Click(render, "🗑");
		Click(render, "Delete");
		var before = projection.GetHolidays(calendar.ID, year).ToArray();
		Assert.Equal(["New Year", "Labour Day"], before.Select(h => (string)h.Info.Name));
		// None of the holidays carries over into the next year.
		Assert.Empty(projection.GetHolidays(calendar.ID, year + 1));

		// Reopens the test store; the comparison then checks that the ID, date and name of each
		// holiday come back unchanged.
		store.Open();
		var after = HolidayCalendarProjection.Instance.GetHolidays(calendar.ID, year).ToArray();
		Assert.Equal(before.Select(h => (h.ID, h.Info.Date, (string)h.Info.Name)), after.Select(h => (h.ID, h.Info.Date, (string)h.Info.Name)));
		Assert.Equal(calendar, HolidayCalendarProjection.Instance[calendar.ID]);
	}

	[Fact]
	public void HolidayWithoutName_IsRefused()
	{
		using var store = new TestStore();
		var controller = new HolidayCalendarController();
		VNode render() => ACL.MUI.DOM.Div(controller.RenderHeader(), controller.Render());

		Click(render, "Add Holiday calendar");
		Type(render, "Name", "Bavaria");
		Click(render, "Apply");
		Click(render, "Bavaria");
		Click(render, "Add Holiday");
		Type(render, "Date", $"{ACL.Sys.Time.Today.Year}-10-03");
		Click(render, "Apply");
		// A holiday with a date but no name is refused, so the calendar has no holidays for the
		// year.
		Assert.Empty(HolidayCalendarProjection.Instance.GetHolidays(Assert.Single(HolidayCalendarProjection.Instance.GetCalendars()).ID, ACL.Sys.Time.Today.Year));
	}

	/// <summary>
	/// Two all-day events in the given year; line endings become CRLF, as the iCalendar format
	/// uses.
	/// </summary>
	private static string Ics(int year) => $"""
		BEGIN:VCALENDAR
		VERSION:2.0
		PRODID:-//test//EN
		BEGIN:VEVENT
		UID:1
		DTSTART;VALUE=DATE:{year}0101
		SUMMARY:New Year
		END:VEVENT
		BEGIN:VEVENT
		UID:2
		DTSTART;VALUE=DATE:{year}0501
		SUMMARY:Labour Day
		END:VEVENT
		END:VCALENDAR
		""".Replace("\n", "\r\n");
}
