/*
 * Restrictions decide whether a product may be booked on a date or at a date and time. They cover
 * a week-day and holiday mask, a daily time window, or a date range, and each also gives a display
 * text. DayRestriction looks up holidays in the location's calendar through the holiday calendar
 * projection. Its display text names each allowed single day through the translation extension at
 * the end.
 */
using ACL.Sys;
using BC.Billing.HolidayCalendar;
using BC.Billing.Order;

namespace BC.OrderItems
{
	/// <summary>Week days (Monday first) and holidays on which a product may be booked.</summary>
	[Flags]
	public enum DayRestrictionDays
	{
		/// <summary>
		/// Monday takes bit 0 so that the shift in ToDay lines up with the week; reordering the
		/// bits breaks that mapping.
		/// </summary>
		Monday = 1 << 0,
		Tuesday = 1 << 1,
		Wednesday = 1 << 2,
		Thursday = 1 << 3,
		Friday = 1 << 4,
		Saturday = 1 << 5,
		Sunday = 1 << 6,
		Holiday = 1 << 7,
		Work = Monday | Tuesday | Wednesday | Thursday | Friday,
		Weekend = Saturday | Sunday,
		Every = Work | Weekend | Holiday,
		All = Every
	}

	/// <summary>Bookable only on <see cref="AllowedDays"/>: a holiday of the location's calendar counts as <see cref="DayRestrictionDays.Holiday"/>, any other day as its week day.</summary>
	public record DayRestriction(DayRestrictionDays AllowedDays) : IRestriction
	{
		/// <summary>
		/// A holiday overrides the week day: a holiday Saturday passes only with the Holiday flag,
		/// and Saturday's flag alone does not let it through. Without a calendar no day is a
		/// holiday.
		/// </summary>
		public bool IsValid(DateOnly date, HolidayCalendarEntry? calendar = null) =>
			IsHoliday(date, calendar) ? AllowedDays.HasFlag(DayRestrictionDays.Holiday) : AllowedDays.HasFlag(ToDay(date.DayOfWeek));

		public bool IsValid(LocalDateTime dateTime, HolidayCalendarEntry? calendar = null) => IsValid(dateTime.Date, calendar);

		/// <summary>
		/// Only single-bit values up to Holiday are listed. The power-of-two test drops Work (31)
		/// and Weekend (96), and the range drops Every and All (255). AllowedDays = Work therefore
		/// shows Mon, Tue, Wed, Thu, Fri.
		/// </summary>
		public string GetDisplayText() =>
			$"{Webshop.Translation.AllowedDays}: {string.Join(", ", Enum.GetValues<DayRestrictionDays>().Where(d => d is > 0 and <= DayRestrictionDays.Holiday && ((int)d & ((int)d - 1)) == 0 && AllowedDays.HasFlag(d)).Select(DayRestrictionDayTranslation.T))}";

		/// <summary>
		/// DayOfWeek counts from Sunday = 0. Adding 6 and taking the result mod 7 makes Monday 0
		/// and Sunday 6, so Wednesday (3) gives bit 2.
		/// </summary>
		static DayRestrictionDays ToDay(DayOfWeek day) => (DayRestrictionDays)(1 << (((int)day + 6) % 7));

		static bool IsHoliday(DateOnly date, HolidayCalendarEntry? calendar) =>
			calendar != null && HolidayCalendarProjection.Instance.GetHolidays(calendar.ID, date.Year).Any(h => h.Info.Date == date);
	}

	/// <summary>Bookable only from <see cref="Start"/> to <see cref="End"/> o'clock.</summary>
	public record TimeRestriction(TimeOnly Start, TimeOnly End) : IRestriction
	{
		/// <summary>A day alone has a time in the range.</summary>
		public bool IsValid(DateOnly date, HolidayCalendarEntry? calendar = null) => true;

		/// <summary>
		/// Start is inclusive, and an End of 00:00 (the default) puts no upper limit on the time.
		/// </summary>
		public bool IsValid(LocalDateTime dateTime, HolidayCalendarEntry? calendar = null) => dateTime.Time >= Start && (End == default || dateTime.Time <= End);

		public string GetDisplayText() => $"{Webshop.Translation.TimeRestriction}: {Start:t} - {End:t}";
	}

	/// <summary>Bookable only from <see cref="Start"/> to <see cref="End"/> (a default end: open).</summary>
	public record DateRangeRestriction(LocalDateTime Start, LocalDateTime End) : IRestriction
	{
		/// <summary>
		/// Only the dates are compared, so a range that starts at noon still accepts the whole of
		/// its first day.
		/// </summary>
		public bool IsValid(DateOnly date, HolidayCalendarEntry? calendar = null) => date >= Start.Date && (End == default || date <= End.Date);

		public bool IsValid(LocalDateTime dateTime, HolidayCalendarEntry? calendar = null) => dateTime >= Start && (End == default || dateTime <= End);

		public string GetDisplayText() => $"{Start} - {End}";
	}

	public static class DayRestrictionDayTranslation
	{
		public static string T(this DayRestrictionDays days) => days switch
		{
			DayRestrictionDays.Monday => InternationalString.T("Mon", "Mo"),
			DayRestrictionDays.Tuesday => InternationalString.T("Tue", "Di"),
			DayRestrictionDays.Wednesday => InternationalString.T("Wed", "Mi"),
			DayRestrictionDays.Thursday => InternationalString.T("Thu", "Do"),
			DayRestrictionDays.Friday => InternationalString.T("Fri", "Fr"),
			DayRestrictionDays.Saturday => InternationalString.T("Sat", "Sa"),
			DayRestrictionDays.Sunday => InternationalString.T("Sun", "So"),
			DayRestrictionDays.Holiday => Tr.Holiday,
			DayRestrictionDays.Work => InternationalString.T("Workdays", "Werktage"),
			DayRestrictionDays.Weekend => InternationalString.T("Weekend", "Wochenende"),
			_ => Log.MissingTranslation()
		};
	}
}
