// Stand-in for the maker's UI framework (ACL.MUI.Components): a month calendar to pick a day; the month shown is kept between renders.
using ACL.CSS;
using ACL.Sys;
using ACL.UI.React;
using static ACL.MUI.DOM;

namespace ACL.MUI
{
	/// <summary>The classes of the calendar's parts, for callers' CSS.</summary>
	public class CalendarMarkerStyles
	{
		public static Style Calendar, CalendarHead, CalendarHeadIcon, CalendarHeadIconDisabled, CalendarHeadText, CalendarBody, CalendarWeekDayRow, CalendarFirstRow,
			CalendarWeek, CalendarDay, CalendarCurrentDay, CalendarSelectable, CalendarSelected, CalendarDisabled, CalendarOtherMonth;

		static CalendarMarkerStyles() => RegisterStyles<CalendarMarkerStyles>();

		public Rule[] Rules => RuleSet(
			Def(Calendar, Css("display", "inline-block")),
			Def(CalendarHead, Css("display", "flex"), Css("justify-content", "space-between"), Css("align-items", "center"), Css("gap", "0.5rem")),
			Def(CalendarHeadIcon, Css("cursor", "pointer"), Css("padding", "0 0.5rem")),
			Def(CalendarHeadIconDisabled, Css("opacity", "0.3"), Css("cursor", "default")),
			Def(CalendarWeekDayRow, Css("display", "grid"), Css("grid-template-columns", "repeat(7, 2.5rem)"), Css("font-weight", "bold"), Css("text-align", "center")),
			Def(CalendarWeek, Css("display", "grid"), Css("grid-template-columns", "repeat(7, 2.5rem)"), Css("text-align", "center")),
			Def(CalendarDay, Css("padding", "0.4rem 0"), Css("border-radius", "4px")),
			Def(CalendarSelectable, Css("cursor", "pointer"), Css("background", "#e7f1ff")),
			Def(CalendarSelected, Css("background", "#0d6efd"), Css("color", "#fff")),
			Def(CalendarDisabled, Css("color", "#aaa")),
			Def(CalendarOtherMonth, Css("visibility", "hidden")),
			Def(CalendarCurrentDay, Css("font-weight", "bold"), Css("text-decoration", "underline")));
	}
}

namespace ACL.MUI.Components
{
	public static class CalendarComponent
	{
		/// <summary>Draws the calendar's head and days; a caller's subclass changes the look.</summary>
		public abstract class CalendarPartRenderer
		{
			public virtual Style CalendarStyle => CalendarMarkerStyles.Calendar;

			/// <summary>The month's name with buttons to the previous month (not before this month) and the next one.</summary>
			public virtual VNode RenderHeader(DateOnly someDayInCurrentMonth, Action<int> addMonths) => Row(CalendarMarkerStyles.CalendarHead,
				Text("<", CalendarMarkerStyles.CalendarHeadIcon & GetDisabledStyle(someDayInCurrentMonth)).WithOnClick(() => OnClickBackwardsInTime(someDayInCurrentMonth, addMonths)),
				Text(someDayInCurrentMonth.ToString("MMMM yyyy"), CalendarMarkerStyles.CalendarHeadText),
				Text(">", CalendarMarkerStyles.CalendarHeadIcon).WithOnClick(() => addMonths(1)));

			public virtual VNode RenderDay(DateOnly date, Style appliedMarkerStyles, Action<DateOnly>? onclick) =>
				Div(appliedMarkerStyles, date.Day.ToString()).WithOnClick(onclick == null ? null : () => onclick(date));

			/// <summary>The disabled look of the back button when the month shown is this month or earlier.</summary>
			protected Style GetDisabledStyle(DateOnly someDayInCurrentMonth) => IsPastOrThisMonth(someDayInCurrentMonth) ? CalendarMarkerStyles.CalendarHeadIconDisabled : null!;

			/// <summary>Goes back a month unless the month shown is this month or earlier.</summary>
			protected void OnClickBackwardsInTime(DateOnly someDayInCurrentMonth, Action<int> addMonths)
			{
				if (!IsPastOrThisMonth(someDayInCurrentMonth)) addMonths(-1);
			}

			static bool IsPastOrThisMonth(DateOnly day) => day.Year * 12 + day.Month <= Time.Today.Year * 12 + Time.Today.Month;
		}

		class DefaultRenderer : CalendarPartRenderer;

		class State { public DateOnly? Month; }

		/// <summary>A month with its days (weeks from Monday); a click on a day that <paramref name="isSelectable"/> allows goes to <paramref name="selected"/>.
		/// It opens at the month of <paramref name="firstDateWithSlots"/> (else today).</summary>
		public static VNode Use(Func<DateOnly, bool> isSelectable, Func<DateOnly, bool> isSelected, Action<DateOnly> selected,
			CalendarPartRenderer? calendarPartRenderer = null, DateOnly? firstDateWithSlots = null)
		{
			var state = ComponentStore.Get<State>(ComponentStore.Site(selected, "calendar"));
			var month = state.Month ??= First(firstDateWithSlots ?? Time.Today);
			var r = calendarPartRenderer ?? new DefaultRenderer();
			var start = month.AddDays(-(((int)month.DayOfWeek + 6) % 7));
			var weeks = (month.AddMonths(1).DayNumber - start.DayNumber + 6) / 7;
			VNode Day(DateOnly d)
			{
				var selectable = d.Month == month.Month && isSelectable(d);
				var style = CalendarMarkerStyles.CalendarDay & (selectable ? CalendarMarkerStyles.CalendarSelectable : CalendarMarkerStyles.CalendarDisabled)
					& (isSelected(d) ? CalendarMarkerStyles.CalendarSelected : null) & (d == Time.Today ? CalendarMarkerStyles.CalendarCurrentDay : null)
					& (d.Month != month.Month ? CalendarMarkerStyles.CalendarOtherMonth : null);
				return r.RenderDay(d, style, selectable ? selected : null);
			}
			return Div(r.CalendarStyle,
				r.RenderHeader(month, n => state.Month = month.AddMonths(n)),
				Div(CalendarMarkerStyles.CalendarBody,
					Div(CalendarMarkerStyles.CalendarWeekDayRow, Enumerable.Range(0, 7).Select(i => Text(start.AddDays(i).ToString("ddd")))),
					Enumerable.Range(0, weeks).Select(w => Div(CalendarMarkerStyles.CalendarWeek, w == 0 ? CalendarMarkerStyles.CalendarFirstRow : null,
						Enumerable.Range(0, 7).Select(i => Day(start.AddDays(w * 7 + i)))))));
		}

		/// <summary>As the other overload, for callers that name the renderer partRenderer and the first month's day defaultDate.</summary>
		public static VNode Use(Func<DateOnly, bool> isSelectable, Func<DateOnly, bool> isSelected, Action<DateOnly> selected, CalendarPartRenderer? partRenderer, DateOnly defaultDate) =>
			Use(isSelectable, isSelected, selected, partRenderer, (DateOnly?)defaultDate);

		static DateOnly First(DateOnly d) => new(d.Year, d.Month, 1);
	}
}
