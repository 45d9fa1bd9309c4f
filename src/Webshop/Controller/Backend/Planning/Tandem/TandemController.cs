/*
 * Renders the tandem (skydiving) planning calendar, its colour legend, and the form for one day.
 * For each date it collects the selected locations' day entries that have planned slots, and the
 * matching booking-view days. From these it draws the combined opening hours, a utilization bar
 * and one pill per location. The day form is built from the single selected location's day info
 * when that info exists.
 */
using System.Linq;
using ACL.ES;
using ACL.MUI;
using ACL.Sys;
using ACL.UI.React;
using BC.Location;
using BC.Webshop;
using MainApp.Webshop.Controller.Backend.Planning.Tandem;
using Course = BC.Webshop.Course;

namespace MainApp.Webshop.Controller.Backend.Planning.Tandem;

public class TandemController : PlanningController<TandemDayForm>
{
	/// <summary>
	/// Both the default-location provider and the predicate are null here, unlike the course
	/// controller.
	/// </summary>
	public override LocationSelectionModule Locations { get; } = new(ScheduleType.Skydiving, null, null);

	protected override TandemDayForm CreateDayForm(DateOnly date)
	{
		// When no single location resolves, day is null and the form starts empty for the date.
		DayEntry day = Locations.SingleLocationOrDefault?[date];
		return day?.Info == null ? new TandemDayForm(Locations.SingleLocationIDOrDefault, date) : new TandemDayForm(Locations.SingleLocationIDOrDefault, day.Info);
	}

	protected override VNode RenderCalendarDayContent(DateOnly date)
	{
		// Keeps only locations that have an entry for this date with at least one planned slot.
		var days = Locations.SelectedTandemLocations.WhereNotNull()
						   .Select(entry => (TandemDayEntry?)entry[date])
						   .WhereNotNull()
						   .Where(day => day.PlannedTimeSlots.Any())
						   .ToArray();
		// With one selected location, booking data comes from that location alone, even when days
		// is empty; otherwise there is one booking day per collected day.
		var bookingDays = Locations.SingleLocationOrDefault != null ? new[] { TandemBookingView.Instance[date, Locations.SingleLocationIDOrDefault] } : days.Select(day => TandemBookingView.Instance[day.Date, day.LocationID]).ToArray();
		// The second check also returns an empty cell in the single-location case when that day
		// has no planned slots.
		if (bookingDays.Length == 0 || !days.SelectMany(sm => sm.PlannedTimeSlots).Any())
			return null;

		// Red when any location's day is over its maximum capacity, orange otherwise; this style
		// applies only when some slot is overbooked.
		Style style = bookingDays.Any(td => td.DayIsFilledOverMaxCapacity) ? TandemStyles.RedBar : TandemStyles.OrangeBar;
		var usedCapacity = bookingDays.Sum(s => s.UsedCapacity);
		var enabledCapacity = bookingDays.Sum(s => s.EnabledCapacity);
		var text = DOM.Text($"{usedCapacity} / {enabledCapacity}", TandemStyles.TextInBar);
		var slotOpeningTimes = days.Select(day => GetSlotOpeningTimes(day)).WhereNotNull().ToArray();

		// The shown range runs from the earliest start to the latest end; for example, 09:00–17:00
		// and 08:30–16:00 give 08:30–17:00. With no opening times, both ends are
		// TimeOnly.MinValue.
		var start = slotOpeningTimes is { Length: > 0 } ? slotOpeningTimes.Min(t => t.start) : TimeOnly.MinValue;
		var end = slotOpeningTimes is { Length: > 0 } ? slotOpeningTimes.Max(t => t.end) : TimeOnly.MinValue;

		// Average of the per-location percentages, so 50 and 100 give 75; the earlier guard keeps
		// the divisor above zero.
		var fillStatus = bookingDays.Sum(td => td.PercentFull) / bookingDays.Length;

		return DOM.Fragment(
			DOM.Text(FormatOpeningTimes(start.ToTimeSpan(), end.ToTimeSpan())),
			bookingDays.Any(td => td.AnyOverbookedSlots)
				? DOM.Div(style & TandemStyles.Bar, text)
				: DOM.Row(TandemStyles.Bar,
						  DOM.Div(TandemStyles.GreenBar).WithCustomStyle(FormattableString.Invariant($"width: {fillStatus}%")),
						  DOM.Div(TandemStyles.GrayBar).WithCustomStyle(FormattableString.Invariant($"width: {100.0 - fillStatus}%")),
						  text
						  )
			, DOM.Row(TandemStyles.ScheduledLocationRow,
					  DOM.Fragment(days.Select(day => day.LocationID.RenderLocationPill(Locations)))
					 )
		);
	}

	public VNode RenderLegend()
	{
		return DOM.Row(ACL.NUI.Styles.ItemsCenter & ACL.NUI.Styles.GapX4 & ACL.NUI.Styles.P2,
					   LegendRow(TandemStyles.GrayBar, InternationalString.T("Empty", "Leer")),
					   LegendRow(TandemStyles.GreenBar, InternationalString.T("Occupied", "Belegt")),
					   LegendRow(TandemStyles.OrangeBar, InternationalString.T("Some slots overbooked", "Einige Slots überbucht")),
					   LegendRow(TandemStyles.RedBar, InternationalString.T("Day capacity exceeded", "Tagesmaximalbelegung überschritten")));
	}

	/// <summary>
	/// One legend entry: a swatch in the given bar style, W6 wide, followed by its label.
	/// </summary>
	internal static VNode LegendRow(Style style, string text)
	{
		return DOM.Row(ACL.NUI.Styles.ItemsCenter & ACL.NUI.Styles.GapX2, DOM.Div(style & ACL.NUI.Styles.W6), DOM.Text(text));
	}
}
